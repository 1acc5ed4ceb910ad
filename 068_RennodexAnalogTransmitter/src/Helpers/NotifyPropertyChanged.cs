using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Предоставляет базовый класс для реализации свойств, реагирующих на изменение, и вызывающих событие <see cref="INotifyPropertyChanged"/>.
    /// </summary>
    [Serializable]
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged, ISupportInitialize
    {
        /// <summary>
        /// While set, SetProperty stores values without raising events; EndInit then sends one
        /// notification for all properties.
        /// </summary>
        private bool _isInitInProgress;

        /// <summary>
        /// Событие, которое возникает при изменении значения свойства.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Вызывает событие <see cref="PropertyChanged"/> для одного или нескольких свойств.
        /// </summary>
        /// <param name="properties">Имена свойств, для которых будет вызвано событие <see cref="PropertyChanged"/>.</param>
        protected void RaisePropertyChanged(params string[] properties)
        {
            PropertyChanged.Raise(this, properties);
        }
        /// <summary>
        /// Устанавливает новое значение для указанного свойства и вызывает событие <see cref="PropertyChanged"/> для связанных свойств.
        /// </summary>
        /// <typeparam name="T">Тип устанавливаемого свойства.</typeparam>
        /// <param name="value">Ссылка на текущее значение устанавливаемого свойства.</param>
        /// <param name="newValue">Новое значение для устанавливаемого свойства.</param>
        /// <param name="property">(Необязательно) Имя устанавливаемого свойства.</param>
        /// <param name="properties">(Необязательно) Имена связанных свойств, для которых будет вызвано событие <see cref="PropertyChanged"/>.</param>
        /// <returns>Значение <b>true</b>, если новое значение установлено, иначе – <b>false</b>, если новое значение равно текущему.</returns>
        protected bool SetProperty<T>(ref T value, T newValue, string property = null, params string[] properties)
        {
            // Uses object.Equals, so equal boxed values and two nulls count as unchanged and raise
            // nothing.
            if (object.Equals(value, newValue)) return false;

            var oldValue = value;
            value = newValue;
            if (!_isInitInProgress)
            {
                // The named property is raised first, then any dependent names.
                PropertyChanged.RaiseEx(this, oldValue, newValue, property);
                if (properties != null && properties.Length > 0)
                    RaisePropertyChanged(properties);
            }
            return true;
        }

        /// <summary>
        /// Устанавливает флаг инициализации.
        /// </summary>
        public void BeginInit()
        {
            _isInitInProgress = true;
        }

        /// <summary>
        /// Снимает флаг инициализации и вызывает событие <see cref="PropertyChanged"/> для всех свойств класса.
        /// </summary>
        public void EndInit()
        {
            _isInitInProgress = false;
            // Raises a single all-properties notification that covers every change skipped during
            // initialization.
            RaisePropertyChanged();
        }
    }
}
