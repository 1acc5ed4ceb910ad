/*
 * Helpers for raising property-change events. A null or empty property name follows the
 * INotifyPropertyChanged convention of meaning every property.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Rennodex.DataManager.Helpers;

public static class PropertyExtension
{
    public static bool IsAllProperties(this PropertyChangedEventArgs args)
    {
        return string.IsNullOrEmpty(args.PropertyName);
    }

    [Conditional("DEBUG"), DebuggerStepThrough]
    private static void CheckProperty(this object obj, string property)
    {
        if (string.IsNullOrEmpty(property) || property == "Item[]")
            return;

        if (TypeDescriptor.GetProperties(obj)[property] == null)
            throw new ArgumentException(string.Format("Invalid property name {0} of {1}", property, obj));
    }

    /// <summary>
    /// Sends one event carrying the old and new values, and allocates nothing when there are no
    /// subscribers.
    /// </summary>
    internal static void RaiseEx(this PropertyChangedEventHandler handler, INotifyPropertyChanged sender, object oldValue, object newValue, string property = null)
    {
        if (handler == null)
            return;

        handler(sender, new PropertyChangedEventArgsEx(property, oldValue, newValue));
    }

    public static void Raise(this PropertyChangedEventHandler handler, INotifyPropertyChanged sender, params string[] properties)
    {
        if (handler == null)
            return;

        // With no names given, a one-element array holding null is used, so exactly one
        // all-properties event is sent.
        if (properties == null || properties.Length == 0)
            properties = new string[1];

        foreach (var p in properties)
            handler(sender, new PropertyChangedEventArgs(p));
    }
}
