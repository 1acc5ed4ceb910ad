/*
 * Helpers that raise property-change events and read them. Raising on a null handler does nothing,
 * and a null or empty property name means every property changed.
 */
using System.ComponentModel;

namespace Rennodex.Panel.Common.Helpers
{
    public static class PropertyExtension
    {
        public static bool IsAllProperties(this PropertyChangedEventArgs args)
        {
            // WPF is using null, Winforms - Empty 
            return string.IsNullOrEmpty(args.PropertyName);
        }

        internal static void RaiseEx(this PropertyChangedEventHandler handler, INotifyPropertyChanged sender, object oldValue, object newValue, string property = null)
        {
            if (handler == null)
            {
                return;
            }
            // The arguments are PropertyChangedEventArgsEx, so a handler can cast them to read the
            // old and new values.
            handler(sender, new PropertyChangedEventArgsEx(property, oldValue, newValue));
        }

        public static void Raise(this PropertyChangedEventHandler handler, INotifyPropertyChanged sender, params string[] properties)
        {
            if (handler == null)
            {
                return;
            }

            if (properties == null || properties.Length == 0)
            {
                // With no names given, one event with a null name is raised, which IsAllProperties
                // reads as a change of every property.
                properties = new string[] { null };
            }

            foreach (var property in properties)
            {
                handler(sender, new PropertyChangedEventArgs(property));
            }
        }
    }
}
