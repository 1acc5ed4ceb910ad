/*
 * Holds a retention-time window started from one component: its time plus or minus half the
 * absolute window width, with the lower end clipped at zero. Time 1.0 with width 0.4 gives 0.8 to
 * 1.2. Min and Max stay fixed after construction, while Scans can be added to from outside.
 */
using System;
using System.Collections.Generic;

namespace Rennodex.Panel.MSD.Model.Mode
{
    class MrmComponentRange<T> where T: MrmComponentEx
    {
        public MrmComponentRange(T scan)
        {
            Scans = new List<T> { scan };

            Double windowWidth = Math.Abs(scan.WindowWidth / 2);
            Min = scan.RetentionTime - windowWidth;
            if (Min < 0)
                Min = 0;

            Max = scan.RetentionTime + windowWidth;
        }

        public double Min { get; private set; }
        public double Max { get; private set; }
        public List<T> Scans { get; private set; }

        /// <summary>
        /// Overlap must exceed 0.01 on both sides: against 0.8 to 1.2, the range 1.195 to 1.5
        /// fails, because Max - min is 0.005.
        /// </summary>
        public bool IsIn(double min, double max)
        {
            if (min > Max)
                return false;
            if (max < Min)
                return false;

            var onLeftSideOfRange = Max - min;
            const double epsilon =  0.01;
            if (onLeftSideOfRange <= epsilon)
                return false;

            var onRightSideOfRange = max - Min;
            if (onRightSideOfRange <= epsilon)
                return false;

            return true;
        }

        /// <summary>
        /// Both bounds are excluded, so a value equal to min or max is not inside.
        /// </summary>
        public static bool In(double value, double min, double max)
        {
            return min < value && value < max;
        }
    }
}
