/*
 * Keeps validation messages keyed by property and message template, and reports them through
 * IDataErrorInfo. SetError adds or clears entries and raises IsValid and Error notifications only
 * when the stored set actually changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rennodex.GCEmulator.Communication.Helpers
{
    /// <summary>
    /// Класс с ошибками данных в свойствах.
    /// </summary>
    [Serializable]
    public abstract class DataErrorInfo : NotifyPropertyChanged, IDataErrorInfo
    {
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        private const string Separator = ".";
        /// <summary>
        /// The key is property + "." + the unformatted template, so one property can hold several
        /// messages. The same template with new arguments replaces its old text: ("Port", "Port {0}
        /// busy", 80) stores key "Port.Port {0} busy" with value "Port 80 busy". A false condition
        /// removes just that key, or clears every error when no property is given. The result tells
        /// whether anything changed.
        /// </summary>
        internal bool SetError(bool condition, string property, string message, params object[] args)
        {            
            bool hasProperty = !string.IsNullOrEmpty(property);
            property += Separator + message;

            message = message == null ? null : string.Format(message, args);

            bool result = true;
            if (condition && !string.IsNullOrEmpty(message))
            {
                string oldMessage;
                if (_errors.TryGetValue(property, out oldMessage))
                {
                    result = oldMessage != message;
                }

                _errors[property] = message;
            }
            else if (hasProperty)
            {
                result = _errors.Remove(property);
            }
            else
            {
                result = _errors.Count > 0;
                _errors.Clear();
            }

            if (result)
            {
                RaisePropertyChanged("IsValid", "Error");
            }

            return result;
        }

        /// <summary>
        /// Данные не содержат ошибок, значение свойства Error пустое.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return _errors.Count == 0;
            }
        }

        string IDataErrorInfo.this[string property]
        {
            get
            {
                // The separator is appended before matching, so "Port" collects "Port.x" keys but
                // not "PortName.x". No match yields an empty string.
                return string.Join(Environment.NewLine, _errors.Where(e => e.Key.StartsWith(property + Separator)).Select(e => e.Value));
            }
        }

        /// <summary>
        /// Ошибки данных.
        /// </summary>
        public string Error
        {
            get
            {
                return string.Join(Environment.NewLine, _errors.Select(e => e.Value));
            }
        }
    }
}
