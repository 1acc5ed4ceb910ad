/*
 * Two shared routed command instances, AddSegment and RemoveSegment, of an empty RoutedUICommand
 * subclass.
 */
using System.Windows.Input;

namespace Rennodex.MSD.Settings.UI.Classes
{
    public static class MSCommands
    {
        public static MSCommad AddSegment = new MSCommad();
        public static MSCommad RemoveSegment = new MSCommad();
    }

    public class MSCommad: RoutedUICommand
    {
    }
}
