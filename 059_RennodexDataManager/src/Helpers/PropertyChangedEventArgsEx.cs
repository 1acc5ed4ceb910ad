/*
 * Property-change arguments that also carry the old and new values; PropertyExtension.RaiseEx
 * creates them.
 */
using System.ComponentModel;

namespace Rennodex.DataManager.Helpers;

public class PropertyChangedEventArgsEx : PropertyChangedEventArgs
{
    public object OldValue { get; private set; }
    public object NewValue { get; private set; }

    public PropertyChangedEventArgsEx(string property, object oldValue, object newValue) : base(property)
    {
        OldValue = oldValue;
        NewValue = newValue;
    }
}
