using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>
    /// Предоставляет методы расширения для рабоыт с клавиатурными жестами, текстом и иконкой команды на клавишах командной панели
    /// </summary>
    public static class Analytic31CommadExtensions
    {
        #region Команды, использующие клавиатурные жесты

        /// <summary>
        /// Список команд, имеющих клавиатурные жесты
        /// </summary>
        private static readonly List<IAnalytic31Command> _commandWithGesture = new List<IAnalytic31Command>();

        /// <summary>
        /// Возвращает список команд, привязанных к клавиатурным жестам
        /// </summary>
        public static List<IAnalytic31Command> CommandWithGesture => _commandWithGesture;

        #endregion

        /// <summary>
        /// Устанавливает подпись к команде в на приборной панели
        /// </summary>
        /// <param name="command">Команда</param>
        /// <param name="text">Подпись</param>
        /// <param name="hide">Спрятать текст</param>
        public static IAnalytic31Command SetText(this IAnalytic31Command command, string text, bool hide = false)
        {
            // Passing hide as true keeps the text, for example for hints or menus, but hides the
            // caption on the button.
            command.Text = text;
            command.ShowText = !hide;
            return command;
        }

        /// <summary>
        /// Устанавливает клавиатурный жест для команды
        /// </summary>
        /// <param name="command">Команда</param>
        /// <param name="keyGesture">Клавиатурный жест</param>
        /// <param name="inputBinding">Набор InputBinding, в котором будет привязываться команда к КЖ. Может быть null. В этом случае будет использоваться GuiUtils.MainWindow.InputBindings</param>
        public static IAnalytic31Command SetKeyGesture(this IAnalytic31Command command, KeyGesture keyGesture, InputBindingCollection inputBinding = null)
        {
            // A supplied collection binds the gesture there and leaves the command off the shared
            // gesture list.
            var inputBindings = inputBinding;

            // Если набор привязок не передан в параметрах, берём его у основного окна
            if (inputBindings is null)
            {
                var mainWindow = GuiUtils.MainWindow;

                // Запоминаем, что найдена команда с КЖ, даже если нам не удалось найти основное окно программы таким способом
                _commandWithGesture.Add(command);

                // If there is no main window, the command is listed but gets neither a gesture nor
                // a binding. Its hint then shows no shortcut.
                if (mainWindow is null) return command;
                // Binding to the main window's collection makes the shortcut work wherever focus
                // is inside that window.
                inputBindings = mainWindow.InputBindings;
            }

            // Устанавливаем жест для команды
            command.Gesture = keyGesture;

            // Вешаем жест на команду
            inputBindings.Add(new InputBinding(command, keyGesture));

            // Returns the same command so it can be chained with SetText and SetupView.
            return command;
        }
    }
}
