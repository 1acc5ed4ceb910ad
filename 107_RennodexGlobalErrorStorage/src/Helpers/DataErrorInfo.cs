/*
 * Base class that keeps validation messages in a dictionary keyed by property and message template
 * and exposes them through IDataErrorInfo, raising IsValid and Error notifications whenever the
 * set of messages changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rennodex.GlobalError.Storage.Helpers
{
    [Serializable]
    public abstract class DataErrorInfo : NotifyPropertyChanged, IDataErrorInfo
    {
        private const string Separator = ".";

        /// <param name="condition">если выполняется, то ошибка есть</param>
        /// <returns>true, если изменилось состояние ошибки</returns>
        protected bool SetError(bool condition, string property, string message, params object[] args)
        {
            // The key uses the unformatted template, so the same template with different args
            // replaces one entry: SetError(true, "Age", "must be over {0}", 18) stores "must be
            // over 18" under key "Age.must be over {0}".
            string key = property + Separator + message;
            message = message == null ? null : string.Format(message, args);
            bool r = true;
            if (condition && !string.IsNullOrEmpty(message))
            {
                string oldMessage;
                if (_errors.TryGetValue(key, out oldMessage))
                {
                    // An existing entry counts as a change only if its formatted text differs.
                    r = oldMessage != message;
                }
                _errors[key] = message;
            }
            else if (!string.IsNullOrEmpty(property))
            {
                // Removes just this entry and returns true only if it was present.
                r = _errors.Remove(key);
            }
            else
            {
                // An empty property with no error to set clears every message, reporting a change
                // only if there were any.
                r = _errors.Count > 0;
                _errors.Clear();
            }
            if (r)
            {
                RaisePropertyChanged(nameof(IsValid), nameof(Error));
            }
            return r;
        }

        public bool IsValid => 0 == _errors.Count;

        string IDataErrorInfo.this[string property]
        {
            get
            {
                // Matches on the property plus the separator, so "Age" does not pick up messages
                // stored for "AgeLimit".
                return string.Join(
                    Environment.NewLine, _errors
                        .ToArray()
                        .Where(e => e.Key.StartsWith(property + Separator))
                        .Select(e => e.Value));
            }
        }

        public string Error => string.Join(Environment.NewLine, _errors.Select(e => e.Value));

        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
    }
}
