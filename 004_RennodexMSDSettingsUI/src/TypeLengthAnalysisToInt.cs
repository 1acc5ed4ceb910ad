/*
 * Maps TypeLengthAnalysis values to selector indexes and back, with SameChrom at 0, MSDSet at 1
 * and Value at 2.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace Rennodex.MSD.Settings.UI
{
    public class TypeLengthAnalysisToInt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((TypeLengthAnalysis) value)
            {
                case TypeLengthAnalysis.SameChrom:
                    return 0;
                case TypeLengthAnalysis.MSDSet:
                    return 1;
                case TypeLengthAnalysis.Value:
                    return 2;
                default:
                    // Other values give -1, which a selector shows as no selection.
                    return -1;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((int) value)
            {
                case 0:
                    return TypeLengthAnalysis.SameChrom;
                case 1:
                    return TypeLengthAnalysis.MSDSet;
                case 2:
                    return TypeLengthAnalysis.Value;
                default:
                    // Binding.DoNothing leaves the source unchanged, so an index outside 0 to 2,
                    // such as -1 from an empty selection, cannot overwrite the stored type.
                    return Binding.DoNothing;
            }
        }
    }
}
