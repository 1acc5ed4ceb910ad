/*
 * Declares three static routed UI commands, each with display text, a name and this class as
 * owner, for deleting a scan, a segment or an isotherm.
 */
using System.Windows.Input;

namespace Rennodex.MSD.Settings.UI
{
    internal class MSDCommands
    {
        /// <summary>
        /// A RoutedUICommand carries no action; the work is done by whichever CommandBinding in the
        /// element tree handles it.
        /// </summary>
        private static readonly RoutedUICommand _deleteScan =
            new RoutedUICommand("Удалить скан", "DeleteScan", typeof(MSDCommands));

        private static readonly RoutedUICommand _deleteSegment =
            new RoutedUICommand("Удалить сегмент", "DeleteSegment", typeof(MSDCommands));

        private static readonly RoutedUICommand _deleteIsoterm =
            new RoutedUICommand("Удалить изотерму", "DeleteIsoterm", typeof(MSDCommands));

        /// <summary>
        /// Each property returns the same static instance, so XAML references and command bindings
        /// resolve to one object.
        /// </summary>
        public static RoutedUICommand DeleteScan
        {
            get { return _deleteScan; }
        }
        public static RoutedUICommand DeleteSegment
        {
            get { return _deleteSegment; }
        }
        public static RoutedUICommand DeleteIsoterm
        {
            get { return _deleteIsoterm; }
        }
    }
}
