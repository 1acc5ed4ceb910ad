/*
 * Tracks validation errors for a notifying object, keyed by property and message, and exposes them
 * through IDataErrorInfo. Derived classes call SetError to add, replace or remove an error. Any
 * change raises notifications for IsValid and Error so that bindings re-read both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rennodex.GCEmulator.Communication.Helpers
{
    [Serializable]
    public abstract class DataErrorInfo : NotifyPropertyChanged, IDataErrorInfo
    {
        private const string Separator = ".";

        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();

        internal bool SetError(bool condition, string property, string message, params object[] args)
        {
            // The key uses the message template before formatting. For example, SetError(true,
            // "Port", "Value {0} invalid", 5) stores key "Port.Value {0} invalid" with text "Value
            // 5 invalid", and a later call with 6 replaces that entry.
            string key = property + Separator + message;
            message = message == null ? null : string.Format(message, args);
            bool changed = true;
            if (condition && !string.IsNullOrEmpty(message))
            {
                string msg;
                if (_errors.TryGetValue(key, out msg))
                {
                    // Replacing an entry counts as a change only when the formatted text differs.
                    // A new key always counts as a change.
                    changed = msg != message;
                }
                _errors[key] = message;
            }
            else if(!string.IsNullOrEmpty(property))
            {
                // To clear one error, pass the same property and template with condition false.
                // This branch is also taken when condition is true but the message is null or
                // empty.
                changed = _errors.Remove(key);
            }
            else
            {
                // An empty or null property with no active error clears every error. It reports a
                // change only if something was stored.
                changed = _errors.Count > 0;
                _errors.Clear();
            }

            if(changed)
            {
                RaisePropertyChanged("IsValid", "Error");
            }
            return changed;
        }

        /// <summary>
        /// Gets validation state.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return _errors.Count == 0;
            }
        }
        #region IDataErrorInfo
        /// <summary> Gets error at column. </summary>
        string IDataErrorInfo.this[string property]
        {
            get
            {
                // The prefix includes the separator, so asking for "Port" does not pick up errors
                // stored under "PortMax".
                return string.Join(Environment.NewLine, _errors.Where(e => e.Key.StartsWith(property + Separator)).Select(e => e.Value));
            }
        }

        /// <summary> Gets error. </summary>
        public string Error
        {
            get
            {
                return string.Join(Environment.NewLine, _errors.Select(e => e.Value));
            }
        }
        #endregion
    }
}
