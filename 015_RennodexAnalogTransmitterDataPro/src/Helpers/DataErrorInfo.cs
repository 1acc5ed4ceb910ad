using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rennodex.AnalogTransmitter.DataProvider.Helpers
{
    /// <summary>
    /// Предоставляет пользовательские сообщения об ошибках для прикладного уровня в привязке данных и других сценариях, которые требуют информации об ошибках.
    /// </summary>
    [Serializable]
    public abstract class DataErrorInfo : NotifyPropertyChanged, IDataErrorInfo
    {
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        private const string Separator = ".";

        /// <summary>
        ///  Возвращает или способствует возвращению сообщения об ошибке для указанного свойства или set <see cref="IDataErrorInfo.Error"/> для себя.
        /// </summary>
        /// <param name="condition">Добавить ошибку (false - убрать).</param>
        /// <param name="property">Имя свойства.</param>
        /// <param name="message">Текст ошибки.</param>
        /// <param name="args">Аргументы для форматирования.</param>
        /// <returns>True если ошибка добавлена.</returns>
        internal bool SetError(bool condition, string property, string message, params object [] args)
        {
            // The key combines the property with the unformatted message, so each message template
            // is tracked separately per property.
            var key = property + Separator + message;
            message = message == null ? null : string.Format(message, args);
            var result = true;
            if (condition && !string.IsNullOrEmpty(message))
            {
                if (_errors.TryGetValue(key, out var err))
                {
                    // Re-adding an identical message reports no change and raises no events.
                    result = (err != message);
                }

                _errors[key] = message;
            }
            else if (!string.IsNullOrEmpty(property))
            {
                result = _errors.Remove(key);
            }
            else
            {
                result = _errors.Count > 0;
                _errors.Clear();
            }
            
            if (result)
            {
                RaisePropertyChanged(nameof(IsValid), nameof(Error));
            }

            return result;
        }

        /// <summary>
        /// Возвращает значение <c>true</c> если нет ошибки.
        /// </summary>
        public bool IsValid => _errors.Count == 0;

        /// <summary>
        /// Keys are matched by the "property." prefix, so for the property "A" the key "A.x"
        /// matches and "AB.x" does not.
        /// </summary>
        string IDataErrorInfo.this[string property] => string.Join(Environment.NewLine, _errors.Where(e=>e.Key.StartsWith(property + Separator)).Select(e=>e.Value));

        /// <summary>Возвращает сообщение об ошибке, указывающее на то, каковы ошибки объекта.</summary>
        public string Error => string.Join(Environment.NewLine, _errors.Select(e => e.Value));
    }
}
