using System;
using System.ComponentModel;
using System.Xml.Serialization;
using JetBrains.Annotations;

namespace Rennodex.AnalogTransmitter.DataProvider.Helpers
{
    /// <summary>
    ///  Базовый класс, который уведомляет об изменении своих свойств.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "TransmitterNotifyPropertyChanged")]
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged, ISupportInitialize
    {
        [NonSerialized]
        private bool _isInitInProgress;

        [NonSerialized]
        private object _initOldValue;

        /// <summary>
        ///  При необходимости, вызывает событие <see cref="INotifyPropertyChanged.PropertyChanged"/>.
        /// </summary>
        /// <param name="properties">Имена измененных свойств. "" или null (для всех свойств).</param>
        protected void RaisePropertyChanged(params string[] properties)
        {
            PropertyChanged.Raise(this, properties);
        }

        /// <summary>
        ///  Устанавливает <paramref name="value"/> значение <paramref name="newValue"/>, если оно отличается.
        /// При необходимости, вызывает события <see cref="INotifyPropertyChanged.PropertyChanged"/>.
        /// </summary>
        /// <typeparam name="T">Тип значения свойства.</typeparam>
        /// <param name="value">Свойства для установки.</param>
        /// <param name="newValue">Значение свойства для установки.</param>
        /// <param name="property">Имя измененного свойства.</param>
        /// <param name="properties">Имена дополнительных измененных свойств.</param>
        /// <returns>Признак что свойство изменилось.</returns>
        protected bool SetProperty<T>(ref T value, T newValue, string property = null,
            params string[] properties)
        {
            // Uses object.Equals, so for reference types without an override only the same
            // instance counts as equal.
            if (Equals(value, newValue))
            {
                return false;
            }

            var oldValue = value;
            value = newValue;
            // During initialization the field is still assigned but no events fire. EndInit then
            // raises one event covering all properties.
            if (!_isInitInProgress)
            {
                PropertyChanged.RaiseEx(this, oldValue, newValue, property);
                // The extra names are raised only after the main property's event.
                if (properties is { Length: > 0 })
                {
                    RaisePropertyChanged(properties);
                }
            }

            return true;
        }

        /// <summary>
        ///  Начинает групповое изменение свойств.
        /// </summary>
        /// <param name="oldValue">Старое значение для передачи в событие инициализации.</param>
        public void BeginInit([CanBeNull] object oldValue = null)
        {
            // There is no nesting count, so the first EndInit ends initialization even after
            // several BeginInit calls.
            _isInitInProgress = true;
            _initOldValue = oldValue;
        }

        /// <summary>
        ///  Вызывает событие <see cref="INotifyPropertyChanged.PropertyChanged"/> об окончании групповых изменений свойств.
        /// </summary>
        /// <param name="newValue">Новое значение для передачи в событие завершения инициализации после завершения групповых изменений свойств.</param>
        public void EndInit([CanBeNull] object newValue = null)
        {
            _isInitInProgress = false;
            // The event carries no property name, which means all properties, and passes the old
            // value captured at BeginInit.
            PropertyChanged.RaiseEx(this, _initOldValue, newValue);
        }
        /// <summary>
        ///  Начинает групповое изменение свойств.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
            BeginInit();
        }

        /// <summary>
        ///  Вызывает событие <see cref="INotifyPropertyChanged.PropertyChanged"/> об окончании групповых изменений свойств.
        /// </summary>
        void ISupportInitialize.EndInit()
        {
            EndInit();
        }

        /// <inheritdoc />
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
