namespace Rennodex.GCEmulator.Communication.Helpers
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Расширенные аргументв события изменения свойства.
    /// </summary>
    public class PropertyChangedEventArgsEx : PropertyChangedEventArgs
    {
        /// <summary>
        /// Старое значение свойства
        /// </summary>
        public Object OldValue { get; private set; }

        /// <summary>
        /// Новое значение свойства
        /// </summary>
        public Object NewValue { get; private set; }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="property">Имя свойства.</param>
        /// <param name="oldValue">Старое значение.</param>
        /// <param name="newValue">Новое значение.</param>
        public PropertyChangedEventArgsEx(string property, Object oldValue, Object newValue)
            : base(property)
        {
            // Plain PropertyChangedEventArgs carry only a name. Receivers must cast to this type
            // to read the old and new values, which are boxed.
            OldValue = oldValue;
            NewValue = newValue;
        }
    }

}
