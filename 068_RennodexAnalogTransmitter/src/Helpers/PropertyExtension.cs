using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Предоставляет расширения для работы с событиями изменения свойств.
    /// </summary>
    public static class PropertyExtension
    {
        /// <summary>
        /// A single null entry: one PropertyChanged with a null name means that every property
        /// changed.
        /// </summary>
        private static readonly string[] AllProperties = new string[1];

        /// <summary>
        /// Проверяет наличие свойства у объекта.
        /// </summary>
        /// <param name="obj">Объект, в котором нужно проверить наличие свойства.</param>
        /// <param name="property">Имя свойства для проверки.</param>
        [Conditional("DEBUG"), DebuggerStepThrough]
        private static void CheckProperty(this object obj, string property)
        {
            // Empty names are allowed because they denote all properties.
            if (String.IsNullOrEmpty(property)) return;
            if (TypeDescriptor.GetProperties(obj)[property] == null)
                throw new ArgumentException(
                    String.Format("Invalid property name {0} of {1}", property, obj));
        }
        /// <summary>
        /// Генерирует событие изменения свойства с расширенными аргументами.
        /// </summary>
        /// <param name="eventHandler">Обработчик события <see cref="PropertyChangedEventHandler"/>.</param>
        /// <param name="sender">Объект, вызывающий событие.</param>
        /// <param name="oldValue">Старое значение свойства.</param>
        /// <param name="newValue">Новое значение свойства.</param>
        /// <param name="property">Имя измененного свойства.</param>
        internal static void RaiseEx(this PropertyChangedEventHandler eventHandler, INotifyPropertyChanged sender, object oldValue, object newValue, string property)
        {
            // Carries both values so handlers can tell what was replaced.
            eventHandler?.Invoke(sender, new ExPropertyChangedEventArgs(property, oldValue, newValue));
        }
        /// <summary>
        /// Вызывает событие изменения всех свойств объекта.
        /// </summary>
        /// <param name="eventHandler">Обработчик события, в котором будет вызвано событие.</param>
        /// <param name="sender">Объект, из которого вызывается событие.</param>
        /// <param name="properties">Имена свойств, для которых будет вызвано событие.
        /// Если не указано, будет вызвано событие для всех свойств объекта.</param>
        public static void Raise(this PropertyChangedEventHandler eventHandler, INotifyPropertyChanged sender, params string[] properties)
        {
            if (eventHandler == null) return;
            // Null or empty properties both become one "all properties" notification.
            if (properties == null) properties = AllProperties;
            else if (properties.Length == 0) properties = AllProperties;

            foreach (var p in properties)
            {
                eventHandler(sender, new PropertyChangedEventArgs(p));
            }
        }
    }
}
