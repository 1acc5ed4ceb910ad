/*
 * Decides whether two peak wrappers name the same peak on the same channel, ignoring case.
 */
using System;
using System.Xml.Serialization;
using Analytic3Core.CheckupCalc.Helpers;
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc
{
    static class PeakExtension
    {
        public static bool IsEquals(this PeakWrapper thisPeak, PeakWrapper otherPeak)
        {
            if (otherPeak == null)
            {
                return false;
            }
            // Names are compared with the invariant culture, ignoring case, so "CH4" matches
            // "ch4".
            if (!thisPeak.Name.Equals(otherPeak.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            // Null and empty channel names count as equal to each other, but never match a
            // non-empty name.
            if (string.IsNullOrEmpty(thisPeak.Channel.Name) && string.IsNullOrEmpty(otherPeak.Channel.Name))
            {
                return true;
            }
            if (string.IsNullOrEmpty(thisPeak.Channel.Name) || string.IsNullOrEmpty(otherPeak.Channel.Name))
            {
                return false;
            }
            if (!thisPeak.Channel.Name.Equals(otherPeak.Channel.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            return true;
        }
    }
}
