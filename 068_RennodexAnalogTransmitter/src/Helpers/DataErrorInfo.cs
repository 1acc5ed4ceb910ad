using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Представляет класс, реализующий интерфейс <see cref="IDataErrorInfo"/>, который предоставляет средства для проверки и хранения ошибок, связанных с объектами данных.
    /// </summary>
    [Serializable]
    public abstract class DataErrorInfo : NotifyPropertyChanged, IDataErrorInfo
    {
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        /// <summary>
        /// Error keys are "property.messageTemplate", so one property can hold several distinct
        /// errors at once.
        /// </summary>
        private const string Separator = ".";
        /// <summary>
        /// Метод для проверки ошибок и добавления их в словарь <see cref="_errors"/>.
        /// </summary>
        /// <param name="condition">Условие для проверки ошибки.</param>
        /// <param name="property">Имя свойства, связанного с ошибкой.</param>
        /// <param name="message">Сообщение об ошибке.</param>
        /// <param name="args">Аргументы для форматирования сообщения об ошибке.</param>
        /// <returns>Значение <b>true</b>, если набор ошибок изменился, иначе — <b>false</b>.</returns>
        internal bool SetError(bool condition, string property, string message, params object[] args)
        {
            // The key uses the unformatted template; changing only the arguments replaces the text
            // under the same key.
            var key = property + Separator + message;
            message = message == null ? null : string.Format(message, args);
            var res = true;
            // A false condition removes only that property's error for this template.
            if (condition && !string.IsNullOrEmpty(message))
            {
                if (_errors.TryGetValue(key, out var text))
                    res = text != message;
                _errors[key] = message;
            }
            else if (!string.IsNullOrEmpty(property))
            {
                res = _errors.Remove(key);
            }
            else
            {
                res = _errors.Count > 0;
                _errors.Clear();
            }

            if (res)
            {
                // Notifies bindings of IsValid and Error only when the error set actually changed.
                RaisePropertyChanged(new[] { nameof(IsValid), nameof(Error) });
            }

            return res;
        }

        /// <summary>
        /// Возвращает значение, указывающее, что ошибок нет.
        /// </summary>
        public bool IsValid => _errors.Count == 0;
        /// <summary>
        /// Получает сообщение об ошибке для указанного свойства.
        /// </summary>
        /// <param name="property">Имя свойства.</param>
        /// <returns>Сообщение об ошибке, если есть, иначе — пустая строка.</returns>
        string IDataErrorInfo.this[string property] => 
            string.Join(Environment.NewLine, _errors.Where(e => e.Key.StartsWith(property + Separator)).Select(e => e.Value));
        /// <summary>
        /// Получает все сообщения об ошибках, объединенные в одну строку.
        /// </summary>
        public string Error =>
            string.Join(Environment.NewLine, _errors.Select(e => e.Value));
    }
}
