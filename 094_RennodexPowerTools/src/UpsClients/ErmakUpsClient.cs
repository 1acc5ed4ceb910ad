/*
 * Ippon-protocol client that maps the reported battery voltage to charge over the range 1.43–2.23
 * V instead of 1.68–2.48 V.
 */
namespace Rennodex.PowerTools.UpsClients
{
    public class ErmakUpsClient : IpponUpsClient
    {
        public ErmakUpsClient(string port) : base(port)
        {
        }

        public override string Id => "Ermak";

        public override string Name => "Ermak";

        protected override double MaxChargeVoltage => 2.23;

        protected override double MinChargeVoltage => 1.43;
    }
}
