using System;
using System.Windows.Media;
using System.ComponentModel;

namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>
    /// Представляет двухфазную команду Rennodex Analytic 3.1
    /// </summary>
    public class Analytic31Command2 : Analytic31Command
    {
        /// <summary>
        /// Подсказка в первой фазе
        /// </summary>
        private string _hint1;

        /// <summary>
        /// Подсказка во второй фазе
        /// </summary>
        private string _hint2;

        /// <summary>
        /// Функция определения текущей фазы результата
        /// </summary>
        private Func<bool> _getIsSecondStage;

        /// <summary>
        /// Иконка в первой фазе
        /// </summary>
        private Brush _icon;

        /// <summary>
        /// Иконка во второй фазе
        /// </summary>
        private Brush _icon2;

        /// <summary>
        /// Недоступная иконка в первой фазе
        /// </summary>
        private Brush _disabledIcon;
        /// <summary>
        /// Недоступная иконка во второй фазе
        /// </summary>
        private Brush _disabledIcon2;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="executed">Обработчик Executed</param>
        /// <param name="canExecute">Обработчик CanExecute</param>
        /// <param name="hint1">Подсказка в первой фазе</param>
        /// <param name="hint2">Подсказка во второй фазе</param>
        public Analytic31Command2(Action<object> executed, Predicate<object> canExecute, string hint1, string hint2)
            : base(executed, canExecute, null) // Исходная подсказка здесь не обязательна, т.к. мы переопределяем всё необходимое для этой команды
        {
            // These hints take effect only when InitProps runs. Until then the inherited hint and
            // text stay null.
            _hint1 = hint1;
            _hint2 = hint2;
        }

        /// <summary>
        /// Подсказка в первой фазе
        /// </summary>
        public string Hint1 => _hint1;

        /// <summary>
        /// Подсказка во второй фазе
        /// </summary>
        public string Hint2 => _hint2;

        /// <summary>
        /// Устанавливает иконки для первой и второй фазы команды
        /// </summary>
        /// <param name="icon">Иконка в первой фазе (имя иконки из Embedded-ресурсов)</param>
        /// <param name="disabledIcon">Иконка в первой фазе, если команда недоступна</param>
        /// <param name="icon2">Иконка во второй фазе (имя иконки из Embedded-ресурсов)</param>
        /// <param name="disabledIcon2">Иконка во второй фазе, если команда недоступна</param>
        public void SetupIcons(string icon, string disabledIcon, string icon2, string disabledIcon2)
        {
            // The disabled icons are stored before the shared overload runs, so InitProps sees all
            // four brushes together.
            _disabledIcon = GuiUtils.GetBrush(disabledIcon, true);
            _disabledIcon2 = GuiUtils.GetBrush(disabledIcon2, true);

            // Requires the phase function to be set first, because the overload below calls
            // InitProps, which invokes it.
            SetupIcons(icon, icon2);
        }

        /// <summary>
        /// Устанавливает иконки для первой и второй фазы команды
        /// </summary>
        /// <param name="icon">Иконка в первой фазе (имя иконки из Embedded-ресурсов)</param>
        /// <param name="icon2">Иконка во второй фазе (имя иконки из Embedded-ресурсов)</param>
        [Localizable(false)]
        public void SetupIcons(string icon, string icon2)
        {
            _icon = GuiUtils.GetBrush(icon, true);
            _icon2 = GuiUtils.GetBrush(icon2, true);
            // Throws if no phase function has been set yet, since InitProps calls it with no null
            // check.
            InitProps();
        }

        /// <summary>
        /// Устанавливает параметры второй фазы команды
        /// </summary>
        /// <param name="getIsSecondStage">Функция определения текущей фазы команды</param>
        /// <param name="icon2">Иконка во второй фазе</param>
        /// <param name="disabledIcon2">Иконка во второй фазе, недоступной</param>
        /// <remarks>У первой фазы команды берутся текущие Icon и DisabledIcon. Следует их установить перед вызовом SetSecondStageParam.
        /// В таком случае, если вы хотите, чтобы в двух фазах команды были разные иконки, нужно использовать перегруженный метод SetupIcons
        /// </remarks>
        public void SetSecondStageParam(Func<bool> getIsSecondStage, string icon2, string disabledIcon2)
        {
            // The first-phase icons are taken from the current base values, which means whatever
            // was assigned before this call.
            _icon = Icon;
            _disabledIcon = DisabledIcon;
            _icon2 = GuiUtils.GetBrush(icon2, true);
            _disabledIcon2 = GuiUtils.GetBrush(disabledIcon2, true);
            // The function is stored before InitProps, which calls it on the next line.
            _getIsSecondStage = getIsSecondStage;
            InitProps();
        }

        /// <summary>
        /// Устанавливает функцию для выяснения фазы команды (её состояния)
        /// </summary>
        /// <param name="getIsSecondStage">Функция вычисления фазы команды</param>
        public void SetSecondStage(Func<bool> getIsSecondStage) => _getIsSecondStage = getIsSecondStage;

        /// <summary>
        /// Инициализирует параметры. Вызывается при установке фазы 1 или фазы 2
        /// </summary>
        private void InitProps()
        {
            // Each call runs the phase function once and overwrites Icon, DisabledIcon, Text and
            // Hint, so values set directly on these properties are lost at the next refresh.
            if (_getIsSecondStage())
            {
                Icon = _icon2;
                DisabledIcon = _disabledIcon2;
                // Setting Hint also appends any gesture set earlier, so the shortcut appears in
                // both phases.
                Text = Hint = _hint2;
            }
            else
            {
                Icon = _icon;
                DisabledIcon = _disabledIcon;
                Text = Hint = _hint1;
            }
        }

        /// <summary>
        /// Обновляет данные по команде
        /// </summary>
        public override void Refresh()
        {
            // The phase is applied before the change notice, so bound buttons show the new icon
            // and hint when they recheck availability. Unlike the notice, this step runs on the
            // calling thread.
            InitProps();
            CallRefresh();
        }
    }
}
