/*
 * Helpers for raising PropertyChanged events. Raise sends one plain event per property name.
 * RaiseEx sends a single event that carries the old and new values. IsAllProperties recognises the
 * null or empty name that both helpers use to mean every property.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Rennodex.GCEmulator.Communication.Helpers
{
    public static class PropertyExtension
    {
        public static bool IsAllProperties(this PropertyChangedEventArgs args)
        {
            return string.IsNullOrEmpty(args.PropertyName);
        }

        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        private static void CheckProperty(this object obj, string property)
        {
            if(string.IsNullOrEmpty(property) || property == "Item[]")
            {
                return;
            }
            if (TypeDescriptor.GetProperties(obj)[property] == null)
            {
                throw new ArgumentException(string.Format("Invalid property name {0} of {1}", property, obj));
            }
        }

        /// <summary>
        /// The event args are a PropertyChangedEventArgsEx, so handlers can cast to read OldValue
        /// and NewValue. A null property name means all properties changed.
        /// </summary>
        internal static void RaiseEx(this PropertyChangedEventHandler handler, INotifyPropertyChanged sender, object oldValue, object newValue, string property = null)
        {
            if(handler == null)
            {
                return;
            }
            handler(sender, new PropertyChangedEventArgsEx(property, oldValue, newValue));
        }

        public static void Raise(this PropertyChangedEventHandler handler, INotifyPropertyChanged sender, params string[] properties)
        {
            if(handler == null)
            {
                return;
            }

            // When no names are given, one event with a null name is raised. Handlers see this
            // through IsAllProperties as a change to all properties.
            if (properties == null || properties.Length == 0)
            {
                properties = new string[1];
            }

            foreach (var property in properties)
            {
                // Handlers are called in order on the caller's thread, one event per name. A name
                // passed twice raises twice.
                handler(sender, new PropertyChangedEventArgs(property));
            }
        }
    }
}
