/*
 * Adds a channel and three unsigned error fields to the common parameter proxy.
 */
namespace Rennodex.ModBusServer.Model.Proxy
{
    public class GlobalErrorParamProxy : ModBusParamProxy
    {
        public int Channel { get; set; }
        public uint Panel { get; set; }
        public uint Analytic { get; set; }
        public uint AnalogTransmitter { get; set; }
    }
}
