using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rennodex.GCEmulator.DumpForwarding.Properties;
using Microsoft.Win32;

namespace Rennodex.GCEmulator.DumpForwarding.UI
{
    /// <summary>
    /// Interaction logic for DumpForwardingControl.xaml
    /// </summary>
    public partial class DumpForwardingControl
    {
        #region Конструктор

        public DumpForwardingControl()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Обработчик перерисовки компонента
        /// </summary>
        private void DumpForwardingControlLoaded(object sender, RoutedEventArgs e)
        {
            // Application.Current is null when the control is hosted without a WPF application,
            // for example in a designer.
            if (Application.Current == null) return;
            // Loaded can fire more than once; removing first keeps a single SaveSettings
            // subscription.
            Application.Current.MainWindow.Closing -= SaveSettings;
            Application.Current.MainWindow.Closing += SaveSettings;
        }
        #region Служебные методы

        /// <summary>
        /// Обработчик закрытия приложения для сохранения состояния
        /// </summary>
        private static void SaveSettings(object sender, CancelEventArgs cancelEventArgs)
        {
            // The state is serialized into settings before Save so the latest values reach disk.
            DumpForwarding.Instance.Serialize();
            Settings.Default.Save();
        }
        #endregion

        #region Обработчики команд
        /// <summary>
        /// Обработчик события проверки выполнения команды открытия файла
        /// </summary>
        private void CommandOpenCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Обработчик события, происходящего при вызове команды открытия файла
        /// </summary>
        private void CommandOpenExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { DefaultExt = ".rx" };
            // ShowDialog returns a nullable bool; Value is false when the dialog is cancelled.
            if (dialog.ShowDialog(Application.Current == null ? null : Application.Current.MainWindow).Value)
                DumpForwarding.Instance.FileName = dialog.FileName;
        }

        /// <summary>  
        /// Обработчик события проверки выполнения команды пуска работы
        /// </summary>
        private void CommandStartCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Start is allowed only when the server is not running and the chosen log file exists.
            e.CanExecute = !DumpForwarding.Instance.IsConnectionWorking &&
                File.Exists(DumpForwarding.Instance.FileName);
        }

        /// <summary>
        /// Обработчик события, происходящего при вызове команды пуска работы
        /// </summary>
        private void CommandStartExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DumpForwarding.Instance.Start();
            // Forces WPF to re-query CanExecute so the Start and Stop buttons update immediately.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Обработчик события проверки выполнения команды остановки работы
        /// </summary>
        private void CommandStopCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DumpForwarding.Instance.IsConnectionWorking;
        }

        /// <summary>
        /// Обработчик события, происходящего при вызове команды остановки работы
        /// </summary>
        private void CommandStopExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DumpForwarding.Instance.Stop();
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion
    }
}
