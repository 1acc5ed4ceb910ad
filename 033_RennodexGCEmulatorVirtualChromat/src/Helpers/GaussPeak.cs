using System;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public class GaussPeak
    {
        public double Retention { get; set; }
        public double Height { get; set; }
        public double WidthLeft { get; set; }
        public double? WidthRight { get; set; }

        /// <summary>
        /// Asymmetric Gaussian: the left width shapes the rising side, the right width (or the left
        /// if unset) the falling side.
        /// </summary>
        public double GetValue(double retention)
        {
            // A zero or negative left width silences the peak even when a right width is set.
            if (WidthLeft <= 0)
                return 0;

            // Width is divided by 180 to get sigma; width 0.9 gives sigma 0.005.
            var _ds = retention <= Retention ? //if retention less than peak retention
                        WidthLeft * 2 / 360 :  //use sigma, that defined from left side
                        (WidthRight ?? WidthLeft) * 2 / 360; //use sigma, that defined from right side

            var relativeRetention = retention - Retention;
            var expValue = Math.Exp(-Math.Pow(relativeRetention, 2) / (2 * _ds * _ds));

            return Height * expValue;
        }
    }
}
