/*
 * Keeps validation errors for data binding, keyed by property name plus the unformatted message.
 * It raises change notifications for IsValid and Error whenever the error set changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.DataManager.Helpers;

[Serializable]
public abstract class DataErrorInfo : NotifyPropertyChanged, System.ComponentModel.IDataErrorInfo
{
    private const string Separator = ".";

    private readonly Dictionary<string, string> _errors = new();

    internal bool SetError(bool condition, string property, string message, params object[] args)
    {
        // The key uses the template, not the formatted text. SetError(true, "Mass", "Value {0} too
        // big", 5) stores "Value 5 too big" under "Mass.Value {0} too big", and a later call with
        // other args replaces that entry.
        var key = property + Separator + message;
        message = message == null ? null : string.Format(message, args);
        var handled = true;
        if (condition && !string.IsNullOrEmpty(message))
        {
            if (_errors.TryGetValue(key, out var value))
                handled = value != message;
            _errors[key] = message;
        }
        else if (!string.IsNullOrEmpty(property))
        {
            handled = _errors.Remove(key);
        }

        else
        {
            // Reached only with an empty property; it clears every error.
            handled = _errors.Count > 0;
            _errors.Clear();
        }

        if (handled)
            RaisePropertyChanged(nameof(IsValid), nameof(Error));
        return handled;
    }

    public bool IsValid => _errors.Count == 0;

    /// <summary>
    /// Matching on name plus separator keeps "Mass" from collecting the errors of "MassFlow".
    /// </summary>
    string System.ComponentModel.IDataErrorInfo.this[string property] =>
        string.Join(Environment.NewLine, _errors.Where(e => e.Key.StartsWith(property + Separator)).Select(e => e.Value));

    public string Error => string.Join(Environment.NewLine, _errors.Select(e => e.Value));
}
