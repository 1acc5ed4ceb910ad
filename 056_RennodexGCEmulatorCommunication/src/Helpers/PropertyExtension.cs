namespace Rennodex.GCEmulator.Communication.Helpers
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Diagnostics;

    #endregion

    /// <summary>
    /// Расширения для раблты со свойствами.
    /// </summary>
    public static class PropertyExtension
    {
        #region Public Methods

        /// <summary>
        /// Все свойства у объекта изменились, имя = пусто.
        /// </summary>
        /// <param name="args">Параметры.</param>
        /// <returns>Да, все свойства изменились.</returns>
        public static bool IsAllProperties(this PropertyChangedEventArgs args)
        {
            // A null or empty name is the INotifyPropertyChanged convention for all properties
            // having changed.
            return string.IsNullOrEmpty(args.PropertyName);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Проверяет указанное свойство.
        /// </summary>
        /// <param name="obj">Объект</param>
        /// <param name="property">Имя свойства</param>
        [Conditional("DEBUG"), DebuggerStepThrough]
        private static void CheckProperty(this object obj, string property)
        {
            // Compiled into DEBUG builds only, and calls to it vanish in release. Item[] names
            // indexer changes and has no property descriptor, so it is skipped.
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
        /// Расширенное уведомление об изменении в свойстве.
        /// </summary>
        /// <param name="handler">Обработчик события.</param>
        /// <param name="sender">Источник события.</param>
        /// <param name="oldValue">Старое значение.</param>
        /// <param name="newValue">Новое значение.</param>
        /// <param name="property">Имя свойства.</param>
        internal static void RaiseEx(this PropertyChangedEventHandler handler, INotifyPropertyChanged sender, object oldValue, object newValue, string property = null)
        {
            if (handler == null)
            {
                return;
            }

            // The name defaults to null, which receivers read as all properties having changed.
            handler(sender, new PropertyChangedEventArgsEx(property, oldValue, newValue));
        }

        /// <summary>
        /// Уведомление об изменении в свойстве.
        /// </summary>
        /// <param name="handler">Обработчик события.</param>
        /// <param name="sender">Источник события.</param>
        /// <param name="properties">Имена свойств.</param>
        public static void Raise(this PropertyChangedEventHandler handler, INotifyPropertyChanged sender, params string[] properties)
        {
            if (handler == null)
            {
                return;
            }

            // A null or empty list raises a single event with a null name, meaning all properties
            // changed.
            string[] empty = { null };

            if (properties == null)
            {
                properties = empty;
            }
            else if (properties.Length == 0)
            {
                properties = empty;
            }

            // One event is raised per name, in the given order. Duplicate names raise duplicate
            // events.
            foreach (string item in properties)
            {
                handler(sender, new PropertyChangedEventArgs(item));
            }
        }

        #endregion
    }
}
