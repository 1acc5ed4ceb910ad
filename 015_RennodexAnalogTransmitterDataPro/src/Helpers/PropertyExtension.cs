using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace Rennodex.AnalogTransmitter.DataProvider.Helpers
{
    /// <summary>
    ///  PropertyChangedEventArgs с указанием старого и нового значения свойства.
    /// </summary>
    [UsedImplicitly]
    public class PropertyChangedEventArgsEx : PropertyChangedEventArgs
    {
        /// <summary>
        ///  Инициализирует новый экземпляр <see cref="PropertyChangedEventArgsEx"/> класса/>.
        /// </summary>
        /// <param name="property">Имя измененного свойства.</param>
        /// <param name="oldValue">Старое значение свойства.</param>
        /// <param name="newValue">Новое значение свойства.</param>
        public PropertyChangedEventArgsEx(string property, object oldValue, object newValue) : base(property)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        ///  Возвращает старое значение свойства.
        /// </summary>
        [CanBeNull]
        public object OldValue { get; private set; }

        /// <summary>
        ///  Возвращает новое значение свойства.
        /// </summary>
        [CanBeNull]
        public object NewValue { get; private set; }
    }

    /// <summary>
    ///  Методы расширения для событий изменения свойства <see cref="INotifyPropertyChanged.PropertyChanged"/>.
    /// </summary>
    public static class PropertyExtension
    {
        /// <summary>
        ///  Когда реализуется членом <see cref="INotifyPropertyChanged"/>, возвращает признак того, что указанные в аргументах события имена свойств говорят об
        /// изменении всех свойств объекта отправителя.
        /// </summary>
        /// <param name="args">Аргументы события.</param>
        public static bool IsAllProperties(this PropertyChangedEventArgs args)
        {
            return string.IsNullOrEmpty(args.PropertyName);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        private static void CheckProperty(this object obj, string property)
        {
            // "Item[]" is the conventional name for indexer changes and has no matching descriptor
            // property.
            if (string.IsNullOrEmpty(property) || property == "Item[]")
            {
                return;
            }

            if (TypeDescriptor.GetProperties(obj)[property] == null)
            {
                throw new ArgumentException(string.Format("Invalid property name {0} of {1}", property, obj));
            }
        }

        /// <summary>
        /// A null property name signals that all properties changed.
        /// </summary>
        internal static void RaiseEx(this PropertyChangedEventHandler handler, 
            INotifyPropertyChanged sender, object oldValue, object newValue, string property = null)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgsEx(property, oldValue, newValue));
        }

        /// <summary>
        ///  Вызывает событие <see cref="INotifyPropertyChanged.PropertyChanged"/>.
        /// </summary>
        /// <param name="handler">Текущий <see cref="PropertyChangedEventHandler"/>.</param>
        /// <param name="sender"> Объект, у которого изменилось свойство.</param>
        /// <param name="properties">Имена измененных свойств. "" или null (для всех свойств).</param>
        public static void Raise(this PropertyChangedEventHandler handler,
            INotifyPropertyChanged sender, params string[] properties)
        {
            if (handler == null)
            {
                return;
            }

            // A single null entry makes handlers receive one "all properties" notification.
            var emptyArray = new string[1];
            if (properties == null)
            {
                properties = emptyArray;
            }
            else if (properties.Length == 0)
            {
                properties = emptyArray;
            }

            // Raises one event per name, so duplicate names produce duplicate events.
            foreach (var property in properties)
            {
                handler(sender, new PropertyChangedEventArgs(property));
            }
        }
    }
}
