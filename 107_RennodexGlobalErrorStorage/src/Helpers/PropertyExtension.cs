/*
 * Extension methods that raise PropertyChanged events for a handler and test whether an event
 * means all properties changed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Rennodex.GlobalError.Storage.Helpers
{
    public static class PropertyExtension
    {
        public static bool IsAllProperties(this PropertyChangedEventArgs args)
        {
            // WPF is using null, Winforms - Empty 
            return string.IsNullOrEmpty(args.PropertyName);
        }

        /// <summary>
        /// Compiled out, together with its calls, unless DEBUG is defined; in that case it throws
        /// for a name that is not a property of obj. Empty names and "Item[]", the indexer change
        /// name, pass.
        /// </summary>
        [DebuggerStepThrough, Conditional("DEBUG")]
        private static void CheckProperty(this object obj, string property)
        {
            if (string.IsNullOrEmpty(property) || "Item[]".Equals(property))
            {
                return;
            }
            if (TypeDescriptor.GetProperties(obj)[property] == null)
            {
                throw new ArgumentException(string.Format("Invalid property name {0} of {1}", property, obj));
            }
        }

        internal static void RaiseEx(this PropertyChangedEventHandler handler, INotifyPropertyChanged sender, object oldValue, object newValue, string property = null)
        {
            // A null handler means no subscribers, so nothing is raised.
            if (handler == null)
            {
                return;
            }
            handler(sender, new PropertyChangedEventArgsEx(property, oldValue, newValue));
        }

        public static void Raise(this PropertyChangedEventHandler handler, INotifyPropertyChanged sender, params string[] properties)
        {
            if (handler == null)
            {
                return;
            }

            // A call with no names becomes a single null name, which listeners read as all
            // properties changed; otherwise one event goes out per name, in order.
            if (properties == null)
            {
                properties = new string[] { null };
            }
            else if (properties.Length == 0)
            {
                properties = new string[] { null };
            }

            foreach (var property in properties)
            {
                handler(sender, new PropertyChangedEventArgs(property));
            }
        }
    }
}
