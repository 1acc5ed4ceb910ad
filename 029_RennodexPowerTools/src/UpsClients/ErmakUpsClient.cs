/*
 * Reuses the Ippon polling and Q1 parsing, changing only the identity strings and the battery
 * voltage span, so 1.83 V maps to 0.5.
 */
namespace Rennodex.PowerTools.UpsClients
{
	/// <summary>
	/// ИБП "Ермак"
	/// </summary>
	public class ErmakUpsClient: IpponUpsClient
	{
		public ErmakUpsClient(string port) : base(port)
		{
		}

		///<inheritdoc/>
		public override string Id => "Ermak";

		///<inheritdoc/>
		public override string Name => "Ermak";

		///<inheritdoc/>
		protected override double MaxChargeVoltage => 2.23;

		///<inheritdoc/>
		protected override double MinChargeVoltage => 1.43;
	}
}
