/*
 * Range tests and clamping helpers, plus routines that force scan, settings, gas reagent, isoterm
 * and Tik values into allowed limits in place. The generic InRange and MakeInRange compare through
 * IComparable with inclusive bounds. The MakeValid family uses MakeInRange to overwrite
 * out-of-range fields rather than reject them, and it resets any SettingsId that the configuration
 * does not list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;

namespace Rennodex.A4MSD.Model.Utils
{
    public static class Validation
    {
        #region Comparer
        /// <summary>
        /// Bounds are inclusive; a reversed range (min &gt; max) contains nothing, so 5.InRange(10,
        /// 1) is false.
        /// </summary>
        public static bool InRange<T>(this T value, T min, T max)
            where T : IComparable
        {
            if (min.CompareTo(max) > 0)
                return false;
            if (value.CompareTo(min) < 0)
                return false;
            if (value.CompareTo(max) > 0)
                return false;
            return true;
        }

        /// <summary>
        /// True for valid indexes 0..arraySize-1; always false when arraySize is 0 or less.
        /// </summary>
        public static bool InArrayRange(this int value, int arraySize)
        {
            return value >= 0 && value < arraySize;
        }

        /// <summary>
        /// Closed intervals overlap when they touch, so [0,1] and [1,2] intersect. The third test
        /// catches the second range lying wholly inside the first, e.g. [0,10] and [2,3].
        /// </summary>
        public static bool IsIntersect(double min, double max, double min2, double max2)
        {
            return InRange(min, min2, max2) || InRange(max, min2, max2) || InRange(min2, min, max);
        }
        #endregion Comparer

        #region MakeInRange
        /// <summary>
        /// Clamps to [min, max], e.g. 0.5 with 1..1200 gives 1; a reversed range leaves the value
        /// unchanged.
        /// </summary>
        public static T MakeInRange<T>(this T value, T min, T max)
            where T : IComparable
        {
            if (min.CompareTo(max) > 0)
                return value;
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }

        public static double MakeInRange(this double value, MinMax minMax)
        {
            return MakeInRange(value, minMax.Min, minMax.Max);
        }
        #endregion MakeInRange
        


        public static void MakeValid(bool isFastScan, int scanType, params ElementaryScan[] scans)
        {
            var maxLength = isFastScan ? 0.00125 : 300.0;

            foreach (var scan in scans)
            {
                // The minimum length is the SIM width (type 1) or the mass span divided by 20000,
                // e.g. a span of 50..550 gives 0.025; it uses the values as they are before the
                // clamping below. If it exceeds maxLength, MakeInRange leaves ScanLength
                // unchanged.
                var minLength = (scanType == 1 ? scan.MassOrSimWidth : Math.Abs(scan.Mass - scan.MassOrSimWidth)) / 20000.0;

                scan.ScanLength = scan.ScanLength.MakeInRange(minLength, maxLength);

                scan.Mass = scan.Mass.MakeInRange(1.0, 1200.0);
                if (scanType == 1)
                    scan.MassOrSimWidth = scan.MassOrSimWidth.MakeInRange(0.1,
                        isFastScan ? 1.0 : 10.0);
                else
                {
                    scan.MassOrSimWidth = scan.MassOrSimWidth.MakeInRange(1.0, 1200.0);
                    // The range end must stay above its start: Mass 1200 with end 500 becomes Mass
                    // 1199, end 1200.
                    if (scan.MassOrSimWidth <= scan.Mass)
                    {
                        if (scan.Mass >= 1200.0)
                            scan.Mass = 1199.0;
                        scan.MassOrSimWidth = scan.Mass + 1;
                    }
                }
            }
        }

        public static void MakeValidSettings(int ionizationType, MSConfig config, params BaseSetupScan[] scans)
        {
            foreach (var setScans in scans)
            {
                setScans.PolarityType = MSDHelper.GetPolarityType(ionizationType, setScans.PolarityType);
                // SettingsId is cleared unless some settings entry for this polarity and
                // ionization has the same FileName; an empty list from GetSettings also clears it.
                if (config.GetSettings(setScans.PolarityType, ionizationType).All(a => a.FileName != setScans.SettingsId))//какие-то ненормальные пользоватли пытались загружать файлы и из соседних папок , и из корней
                    setScans.SettingsId = null;
            }
        }

        public static void MakeValidSettings(int ionizationType, MSConfig config, Classes.Modes.TSimChinaMode tSimChinaMode)
        {
            tSimChinaMode.PolarityType = MSDHelper.GetPolarityType(ionizationType, tSimChinaMode.PolarityType);
            if (config.GetSettings(tSimChinaMode.PolarityType, ionizationType).All(a => a.FileName != tSimChinaMode.SettingsId))//какие-то ненормальные пользоватли пытались загружать файлы и из соседних папок , и из корней
                tSimChinaMode.SettingsId = null;
        }

        public static void MakeValid(IScanSettings gs, MSConfig config, params Segment[] segments)
        {
            foreach (var segment in segments)
            {
                foreach (var scan in segment.Scans)
                {
                    // Each scan's elementary scans are clamped by that scan's own Type, then its
                    // settings file is checked.
                    MakeValid(gs.IsFastScan, scan.Type, scan.ElementaryScans);
                    MakeValidSettings(gs.IonizationType, config, scan);
                }
            }
        }

        public static void MakeValidGasReagent(A4MSDSettings settings)
        {
            // Gas flow is limited only for IonizationType 2, and the lambda writes the clamped
            // flow back into settings. Type 0 forces the flow to 0, and an unknown type throws
            // MSDException.
            if (settings.IonizationType == 2)
            {
                Action<double, double> func = (min, max) => settings.GasReagentFlow = MakeInRange(settings.GasReagentFlow, min, max);

                switch (settings.GasReagentType)
                {
                    case 2://аммониак
                        func(0.05, 3.0);
                        break;
                    case 1://изобутан
                        func(0.05, 4.7);
                        break;
                    case 4://метан
                        func(0.05, 3.0);
                        break;
                    case 0:
                        func(0, 0);
                        break;
                    default:
                        throw new MSDException(string.Format("Неизвестный тип газа реагента {0}",
                            settings.GasReagentType));
                }
            }
        }

        public static void MakeValid(MSConfig config, params Isoterm[] isoterms)
        {
            // Without direct input the isoterms are left untouched; the limits come from
            // DirectInputRestrictions for each device type.
            if (config.DirectInputPresent)
            {
                var type = config.DirectInputType;
                foreach (var isoterm in isoterms)
                {
                    isoterm.Value = MakeInRange(isoterm.Value, DirectInputRestrictions.GetValue(type));
                    isoterm.Speed = MakeInRange(isoterm.Speed, DirectInputRestrictions.GetSpeed(type));
                    isoterm.Time = MakeInRange(isoterm.Time, DirectInputRestrictions.GetTime(type));
                }
            }
        }

        public static void MakeValidUseTik(BaseTikMode tikMode)
        {
            // UseTik is turned off when there is no Tik scan to use.
            if (tikMode.UseTik &&
                (tikMode.Tik == null || !tikMode.Tik.Any()))
                tikMode.UseTik = false;

            // Every Tik scan is forced to Type 2, which MSDHelper treats as a mass range rather
            // than SIM.
            if (tikMode.Tik != null)
                foreach (var scan in tikMode.Tik)
                    scan.Type = 2;
        }
    }

}
