/*
 * Pair of multi-value converters that switch between two scheduler views. Both read values[0] as a
 * boxed SchedulerType and values[1] as a flag that counts only when it is boxed true. An unset
 * values[0] collapses both views. Otherwise their results are complementary, except that the new
 * view also collapses when values[2] is null.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System;
    using System.Windows;
    using System.Globalization;
    using Rennodex.Panel.Common.Helpers;
    using Rennodex.Panel.Common.Primitives;
    using Rennodex.Panel.UI.Common.Helpers;
    using Rennodex.Panel.UI.ToolbarControls;

    /// <summary>
    /// NewSchedulerVisibilityConverter
    /// </summary>
    internal class NewSchedulerVisibilityConverter : MultiConverterBase<NewSchedulerVisibilityConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null third value hides the new view before the scheduler type is examined.
            if (values[2] == null)
            {
                return Visibility.Collapsed;
            }

            if (values[0] == DependencyProperty.UnsetValue)
            {
                return Visibility.Collapsed;
            }

            var schedulerType = (SchedulerType)values[0];
            var mainFlag = object.Equals(true, values[1]);

            // Example: Old, or New with the flag true, collapses the view; New with the flag
            // false, or any other type, shows it.
            return ((schedulerType == SchedulerType.Old) || ((schedulerType == SchedulerType.New) && mainFlag))
                ? Visibility.Collapsed
                : Visibility.Visible;
        }
    }

    /// <summary>
    /// OldSchedulerVisibilityConverter
    /// </summary>
    internal class OldSchedulerVisibilityConverter : MultiConverterBase<OldSchedulerVisibilityConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var mainFlag = object.Equals(true, values[1]);

            if (values[0] == DependencyProperty.UnsetValue)
            {
                return Visibility.Collapsed;
            }

            // Mirror of the new converter: New with the flag true, or Old, is visible, and
            // anything else is collapsed. values[2] is not consulted here.
            return (((SchedulerType)values[0] == SchedulerType.New) && mainFlag)
                || ((SchedulerType)values[0] == SchedulerType.Old)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
