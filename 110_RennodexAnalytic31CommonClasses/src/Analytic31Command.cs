using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using System.Windows.Controls;
using System.ComponentModel;

namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>
    /// Класс, представляющий обработчик команд Analytic31
    /// </summary>
    public class Analytic31Command : BasePropertyChanged, IAnalytic31Command, ICommand
    {
        #region Поля и свойства

        /// <summary>
        /// Обработчик для проверки возможности выполнения команды
        /// </summary>
        private readonly Predicate<object> _canExecuteHandler;

        /// <summary>
        /// Обработчик для выполнения команды
        /// </summary>
        private readonly Action<object> _executeHandler;

        /// <summary>
        /// Исходная подсказка, не включающая в себя клавиатурные жесты
        /// </summary>
        private string _originalHint;

        /// <summary>
        /// Подсказка
        /// </summary>
        private string _hint;

        /// <summary>
        /// Иконка команды
        /// </summary>
        private Brush _icon;

        /// <summary>
        /// Иконка для случая, когда команда недоступна
        /// </summary>
        private Brush _disabledIcon;

        /// <summary>
        /// Клавиатурный жест для команды
        /// </summary>
        private KeyGesture _gesture;

        /// <summary>
        /// Текст команды
        /// </summary>
        private string _text;

        /// <summary>
        /// Наложение, отображаемое поверх кнопки команды в ToolBar управляющей панели
        /// </summary>
        private object _overlay;

        /// <summary>
        /// Показывать ли подпись к кнопке на управляющей панели
        /// </summary>
        private bool _showText;

        /// <summary>
        /// Показывать иконку на кнопке на управляющей панели
        /// </summary>
        private bool _showIcon;

        /// <summary>
        /// Возвращает или задает подсказку для команды на русском языке
        /// </summary>
        public string Hint
        {
            // Holds the hint with the gesture text appended, so it can differ from the value last
            // assigned through the setter.
            get => _hint;

            protected set
            {
                // The plain hint is kept apart so that a later gesture change can rebuild the
                // shown hint without appending a second gesture to it.
                _originalHint = value;
                SetupHint();
            }
        }

        /// <summary>
        /// Создает подсказку, соединяя исходную подсказку с клавиатурным жестом
        /// </summary>
        [Localizable(false)]
        private void SetupHint()
        {
            // The shown hint is rebuilt from the plain hint whenever the hint or the gesture
            // changes, so the two can be set in either order.
            if (Gesture is null)
            {
                _hint = _originalHint;
            }
            else
            {
                // For example, a hint of "Save" with a Ctrl+S gesture is shown as "Save (Ctrl+S)",
                // in the gesture's display form for the current UI culture.
                _hint = $"{_originalHint} ({Gesture.GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentUICulture)})";
            }

            OnPropertyChanged(nameof(Hint));
        }

        /// <summary>
        /// Возвращает или задает иконку команды в эталонном размере
        /// </summary>
        public Brush Icon { get => _icon; set { _icon = value; OnPropertyChanged(nameof(Icon)); } }

        /// <summary>
        /// Возвращает или задает иконку команды в случае, когда команда недоступна
        /// </summary>
        public Brush DisabledIcon { get => _disabledIcon; set { _disabledIcon = value; OnPropertyChanged(nameof(DisabledIcon)); } }

        /// <summary>
        /// Возвращает или задает клавиатурный жест для команды
        /// </summary>
        public KeyGesture Gesture
        {
            get => _gesture;
            set
            {
                _gesture = value;
                // Without this step a hint set earlier would keep showing the old gesture, or
                // none.
                SetupHint(); // Обновляем подсказку
            }
        }

        /// <summary>
        /// Возвращает или задает текст команды
        /// </summary>
        public string Text
        {
            get => _text;
            set { _text = value; OnPropertyChanged(nameof(Text)); }
        }
        /// <summary>
        /// Получает или задает наложение, отображаемое поверх кнопки команды в ToolBar управляющей панели
        /// </summary>
        public object Overlay { get => _overlay; set { _overlay = value; OnPropertyChanged(nameof(Overlay)); } }

        /// <summary>
        /// Возвращает или задает имя команды. Используется при генерации таблиц контента, играет роль первичного ключа
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Показывать подписи на клавишах в ToolBar и FormBar
        /// </summary>
        public bool ShowText
        {
            get => _showText;
            set { _showText = value; OnPropertyChanged(nameof(ShowText)); }
        }

        /// <summary>
        /// Показывать иконки на клавишах в ToolBar и FormBar
        /// </summary>
        public bool ShowIcon
        {
            get => _showIcon;
            set { _showIcon = value; OnPropertyChanged(nameof(ShowIcon)); }
        }

        /// <summary>
        /// Устанавливает внешний вид команды в ToolBar и FormBar
        /// </summary>
        /// <param name="showIcon">Признак показа иконки</param>
        /// <param name="showText">Признак показа подписи</param>
        /// <returns>Команда</returns>
        public IAnalytic31Command SetupView(bool showIcon, bool showText)
        {
            // Each assignment raises its own change notice, so bound buttons update once per flag.
            ShowIcon = showIcon;
            ShowText = showText;
            // Returns the same instance so setup calls can be chained after creation.
            return this;
        }

        /// <summary>
        /// Тип команды
        /// </summary>
        public Analytic31CommandType Type { get; set; }

        #endregion Поля и свойства

        #region Методы

        /// <summary>
        /// Конструктор команды Analytic31
        /// </summary>
        public Analytic31Command() => ShowIcon = true;

        /// <summary>
        /// Конструктор команды Analytic31
        /// </summary>
        /// <param name="executed">Обработчик Execute</param>
        /// <param name="canExecute">Обработчик CanExecute</param>
        /// <param name="hint">Русская подсказка для команды</param>
        public Analytic31Command(Action<object> executed, Predicate<object> canExecute, string hint = null) : this()
        {
            // Assignment runs right to left, so Hint, Text and Name all receive the same hint
            // value. Name therefore serves as the key only if hints are distinct. A null hint
            // leaves all three null.
            Name = Text = Hint = hint;
            // Both handlers are fixed at construction. A null execute handler makes Execute do
            // nothing.
            _executeHandler = executed;
            _canExecuteHandler = canExecute;
        }

        /// <summary>
        /// Выполняет команлу
        /// </summary>
        /// <param name="parameter">Параметр команды</param>
        public void Execute(object parameter) => _executeHandler?.Invoke(parameter);

        /// <summary>
        /// Проверка на доступность команды
        /// </summary>
        /// <param name="parameter">Параметр команды</param>
        /// <returns>True - доступна. False - недоступна</returns>
        public bool CanExecute(object parameter) => (_canExecuteHandler?.Invoke(parameter)).GetValueOrDefault();

        #region Обработчик доступности команды

        /// <summary>
        /// Kept apart from RequerySuggested so that CallRefresh notifies only the handlers of this
        /// command, not every command.
        /// </summary>
        private event EventHandler _canExecuteChanged;

        /// <summary>
        /// Возникает, когда изменяется возможность выполнения команды
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                // Each subscriber is also attached to the global WPF requery, so the state is
                // rechecked on ordinary input and focus changes without any call to Refresh.
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                _canExecuteChanged -= value;
                // The remove step must undo both subscriptions, or the handler stays attached to
                // the global requery.
                CommandManager.RequerySuggested -= value;
            }
        }

        #endregion Обработчик доступности команды

        /// <summary>
        /// Вызывает обновление команды, выбрасывая событие о её доступности
        /// </summary>
        protected void CallRefresh()
        {
            // When called off the UI thread, the call is queued to the UI thread and returns at
            // once. Handlers then run later, not before this method returns.
            if (!GuiUtils.CheckAccess())
            {
                GuiUtils.BeginInvoke(new Action(CallRefresh));
            }
            else
            {
                _canExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Обновляет данные по команде
        /// </summary>
        public virtual void Refresh() => CallRefresh();

        #endregion Методы

        #region Создание команд

        /// <summary>
        /// Создает команду с указанным обработчиком Executed и подсказкой
        /// </summary>
        /// <param name="executed">Обработчик Executed</param>
        /// <param name="hint">Подсказка (на русском языке)</param>
        public static IAnalytic31Command CreateCommand(Action<object> executed, string hint = null) => new Analytic31Command(executed, a => true, hint);

        /// <summary>
        /// Создает регистрируемую в MainWindow команду с указанными обработчиками и подсказкой
        /// </summary>
        /// <param name="executed">Обработчик Executed</param>
        /// <param name="canExecute">Обработчик CanExecute</param>
        /// <param name="hint">Подсказка (на русском языке)</param>
        /// <param name="commandType">Проставляет идентификатор команды (не позволят зарегестрировать несколько команд с одинаковым  идентификатором)</param>
        /// <returns></returns>
        public static IAnalytic31Command CreateCommand(Action<object> executed, Predicate<object> canExecute, string hint = null, Analytic31CommandType commandType = Analytic31CommandType.Undefined)
        {
            // Type is set in the initializer before registration, because the registry checks it.
            // A command left as Undefined is created but not stored.
            var command = new Analytic31Command(executed, canExecute, hint) { Type = commandType };
            // Throws if a command of the same type is already registered. In that case the new
            // command is built but never returned.
            Analytic31Commands.RegisterCommand(command);

            return command;
        }

        /// <summary>
        /// Создает регистрируемую в MainWindow команду с указанными обработчиками, иконкой и подсказкой
        /// </summary>
        /// <param name="executed">Обработчик Executed</param>
        /// <param name="canExecute">Обработчик CanExecute</param>
        /// <param name="icon">Иконка команды</param>
        /// <param name="disabledIcon">Иконка недоступной команды</param>
        /// <param name="hint">Подсказка (на русском языке)</param>
        /// <returns></returns>
        public static IAnalytic31Command CreateCommand(Action<object> executed, Predicate<object> canExecute,
            [Localizable(false)] string icon, [Localizable(false)] string disabledIcon, string hint = null, Analytic31CommandType type = Analytic31CommandType.Undefined)
        {
            // The icons are loaded by resource name before the registry sees the command.
            var command = new Analytic31Command(executed, canExecute, hint)
            {
                Icon = GuiUtils.GetBrush(icon, true),
                DisabledIcon = GuiUtils.GetBrush(disabledIcon, true),
                Type = type
            };

            Analytic31Commands.RegisterCommand(command);
            return command;
        }

        /// <summary>
        /// Создает команду с указанными обработчиками, иконкой и подсказкой
        /// </summary>
        /// <param name="executed">Обработчик Executed</param>
        /// <param name="canExecute">Обработчик CanExecute</param>
        /// <param name="icon">Иконка команды</param>
        /// <param name="disabledIcon">Иконка недоступной команды</param>
        /// <param name="hint">Подсказка (на русском языке)</param>
        /// <returns></returns>
        public static IAnalytic31Command CreateCommand(Action<object> executed, Predicate<object> canExecute,
            Brush icon, Brush disabledIcon, string hint = null)
        {
            // This overload neither sets a type nor registers the command.
            return new Analytic31Command(executed, canExecute, hint) { Icon = icon, DisabledIcon = disabledIcon };
        }

        /// <summary>
        /// Создает двухфазную команду с иконкой и русской подсказкой для каждой фазы
        /// </summary>
        /// <seealso cref="Analytic31Commands"/>
        public static IAnalytic31Command CreateCommand(Action<object> executed, Predicate<object> canExecute, Func<bool> secondStage,
            [Localizable(false)] string icon, [Localizable(false)] string icon2,
            [Localizable(false)] string disabledIcon, [Localizable(false)] string disabledIcon2,
            string hint1, string hint2)
        {
            // Two-phase commands are never given a type here, so they are never put in the
            // registry.
            var command = new Analytic31Command2(executed, canExecute, hint1, hint2)
            {
                Icon = GuiUtils.GetBrush(icon, true),
                DisabledIcon = GuiUtils.GetBrush(disabledIcon, true)
            };

            // Icon and DisabledIcon must already be set, because this call copies them as the
            // first-phase icons and then applies the current phase at once.
            command.SetSecondStageParam(secondStage, icon2, disabledIcon2);

            return command;
        }

        /// <summary>
        /// Создает двухфазную команду с русской подсказкой для каждой фазы
        /// </summary>
        /// <seealso cref="Analytic31Commands"/>
        public static IAnalytic31Command CreateCommand(Action<object> executed, Predicate<object> canExecute, Func<bool> secondStage, string hint1, string hint2)
        {
            var command = new Analytic31Command2(executed, canExecute, hint1, hint2);
            // This sets only the phase function. Text, Hint and icons stay null until Refresh
            // applies a phase.
            command.SetSecondStage(secondStage);

            return command;
        }
        #endregion
    }
}
