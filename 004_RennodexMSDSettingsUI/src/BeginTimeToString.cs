/*
 * Bounds an edited segment begin time by its neighbours, setting Min and Max before the base
 * conversion runs; Segment and Settings must both be set.
 */
using System;
using System.Globalization;

namespace Rennodex.MSD.Settings.UI
{
    public class BeginTimeToString : DoubleValidationConverter
    {
        public Segment Segment { get; set; }

        public MSDSettings Settings { get; set; }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var index = Settings.Segments.IndexOf(Segment);

            // Example: with begin times 0, 5, 12 and length 30, index 1 gets Min 0 and Max 12, and
            // index 2 gets Min 5 and Max 30.
            Min = index == 0 ? 0.0 : Settings.Segments[index - 1].BeginTime;

            Max = index == Settings.Segments.Count - 1 ? Settings.LengthAnalysis : Settings.Segments[index + 1].BeginTime;

            return base.ConvertBack(value, targetType, parameter, culture);
        }
    }
}
