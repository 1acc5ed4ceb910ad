/*
 * Property-change event arguments that also carry the old and new value, both set only by the
 * constructor and read-only afterward.
 */
using System.ComponentModel;

namespace Rennodex.Panel.Common.Helpers
{
    public class PropertyChangedEventArgsEx : PropertyChangedEventArgs
    {
        public PropertyChangedEventArgsEx(string property, object oldValue, object newValue) : base(property)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }
}
