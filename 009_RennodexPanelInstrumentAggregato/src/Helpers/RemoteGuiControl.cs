using System;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    /// <summary>
    /// Класс по управлению гуишкой, вызывается из api
    /// Необходимо зарегистрировать действия, которые уже в агрегаторе описывают реакцию на вызов из api
    /// </summary>
    public static class RemoteGuiControl
    {
        /// <summary>
        /// действие по умолчанию, для отсутствия null-ов
        /// </summary>
        private static readonly Action DefaultAction = () => EventsLogger.Info(nameof(RemoteGuiControl), "Не проинициализированы действия.");

        /// <summary>
        /// Регистрирует действия, которые уже в агрегаторе описывают реакцию на вызов из api
        /// </summary>
        /// <param name="show">В агрегаторе показать форму</param>
        /// <param name="close">В агрегаторе закрыть форму</param>
        public static void RegisterActions(Action show, Action close)
        {
            // Null actions are replaced with the logging default, so Show and Close can always be
            // invoked without a null check.
            _show = show ?? DefaultAction;
            _close = close ?? DefaultAction;
        }

        /// <summary>
        /// Показать форму
        /// </summary>
        internal static void Show()
        {
            _show.Invoke();
        }

        /// <summary>
        /// Закрыть форму
        /// </summary>
        internal static void Close()
        {
            _close.Invoke();
        }


        private static Action _show = DefaultAction;

        private static Action _close = DefaultAction;
    }
}
