/*
 * A plain X, Y pair; preset channels list these points to describe a baseline.
 */
namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public class BaseLinePoint
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
