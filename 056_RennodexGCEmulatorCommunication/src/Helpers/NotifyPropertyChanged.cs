#nullable disable
namespace Rennodex.GCEmulator.Communication.Helpers
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Класс, оповещающий об изменении свойств.
    /// </summary>
    [Serializable]
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged, ISupportInitialize
    {
        /// <summary>
        /// Событие изменения свойства
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Вызывает событие изменения свойства
        /// </summary>
        /// <param name="properties">Имена свойств.</param>
        protected void RaisePropertyChanged(params string[] properties)
        {
            // Calling this with no names tells listeners that all properties changed.
            PropertyChanged.Raise(this, properties);
        }

        /// <summary>
        /// Устанавливает значение св-ва и вызывает событие изменения свойства.
        /// </summary>
        /// <param name="value">Текущее значение</param>
        /// <param name="newValue">Новое значение</param>
        /// <param name="property">Имя свойства, если не указано берется из вызывающего метода</param>
        /// <param name="properties">Имена свойств для диспетчеризации уведомлений о смене.</param>
        /// <returns>Значение изменилось</returns>
        protected bool SetProperty<T>(ref T value, T newValue, [CallerMemberName] string property = null, params string[] properties)
        {
            // Uses object.Equals, so an equal value, not only the same reference, raises nothing
            // and returns false.
            if (Equals(value, newValue))
            {
                return false;
            }

            var oldValue = value;
            value = newValue;

            // During initialization the value is stored but not announced. EndInit raises one
            // event afterwards.
            if (_isInitInProgress)
            { 
                return true;
            }

            // Carries the old and new values for receivers that read PropertyChangedEventArgsEx.
            PropertyChanged.RaiseEx(this, oldValue, newValue, property);

            if (properties?.Length > 0)
            {
                // Dependent names get plain notifications after the main one.
                RaisePropertyChanged(properties);
            }

            return true;
        }

        #region ISupportInitialize Members

        private bool _isInitInProgress;
        private object _initOldValue;

        /// <summary>
        /// Начало инициализации
        /// </summary>
        /// <param name="oldValue">Старое значение.</param>
        public void BeginInit(object oldValue = null)
        {
            // Calls are not counted, so with nested BeginInit the first EndInit ends
            // initialization.
            _isInitInProgress = true;
            _initOldValue = oldValue;
        }

        /// <summary>
        /// Конец инициализации
        /// </summary>
        /// <param name="newValue">Новое значение, если установлено, то вместе с именем свойства будет вызвано событие PropertyChanged.</param>
        public void EndInit(object newValue = null)
        {
            _isInitInProgress = false;
            // Raised with a null name, meaning all properties changed, and with the value from
            // BeginInit as the old value.
            PropertyChanged.RaiseEx(this, _initOldValue, newValue);            
        }

        /// <summary>
        /// The interface versions pass null for both old and new value.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
            BeginInit();
        }

        void ISupportInitialize.EndInit()
        {
            EndInit();
        }

        #endregion
    }
}
