/*
 * Converts times counted in 10-microsecond units: 100000 units are one second, so 6000000 units
 * are 1.0 minute. Converting back to units truncates toward zero.
 */
using System;

namespace Rennodex.Panel.MSD.Helpers
{
    public static class MsdTimeHelper
    {
        const double k = 100000;
        const double secondsInMinute = 60;
        public static double ToNormalTimeMinutes(this UInt32 time10Us) => time10Us / secondsInMinute / k;
        public static double ToNormalTimeSeconds(this UInt32 time10Us) => time10Us / k;
        public static UInt32 FromMinutesTo10UsTime(this double normalTime) => (UInt32)(normalTime * k * secondsInMinute);
        public static UInt32 FromSecondsTo10UsTime(this double normalTime) => (UInt32)(normalTime * k);
    }
}
