using System;

namespace Rennodex.MSD.Settings.UI.Classes
{
    /// <summary>
    /// Элемент, значение которого хранит <see cref="UniversalStorage"/> под ключом Key
    /// </summary>
    public interface IUniversalStorageElement
    {
        string Key { get; }
        /// <summary>
        /// Значение по умолчанию
        /// </summary>
        object DefaultValue { get; }
        /// <summary>
        /// Текущее значение элемента
        /// </summary>
        object CurrentValue { get; set; }
        /// <summary>
        /// Хранимое значение элемента, его выставляет хранилище
        /// </summary>
        Func<IUniversalStorageElement, object> ValueFunc { get; set; }
        /// <summary>
        /// Установка хранимого значения в элемент
        /// </summary>
        void Refresh();
    }

    public delegate void LogEvent(object sender, LogEventArgs args);
}
