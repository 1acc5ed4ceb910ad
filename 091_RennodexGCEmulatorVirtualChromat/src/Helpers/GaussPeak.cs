/*
 * Gaussian bell curve of a given Height centered at Retention.
 */
using System;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public class GaussPeak
    {
        public double Retention { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }

        public double GetValue(double retention)
        {
            if (Width <= 0) return 0;
            retention -= Retention;
            // Width divided by 360 is the standard deviation. Width 5 gives about 0.0139, so at
            // Retention ± 0.0139 the value is Height·e^-0.5.
            var t = Width/360;
            return Height*Math.Exp(-(retention*retention)/(2*t*t));
        }
    }
}
