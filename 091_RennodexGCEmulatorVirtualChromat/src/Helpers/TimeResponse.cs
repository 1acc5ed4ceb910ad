/*
 * Plain holder that pairs a time with a response value.
 */
namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public class TimeResponse
    {
        public double Time { get; set; }
        public double Response { get; set; }
    }
}
