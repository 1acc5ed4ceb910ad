/*
 * Defines five routed commands (About, Help, ExecuteCalc, ChooseZeroChromEx and UnlockAll), each
 * with a CommandBinding, all created once in the static constructor. Outside the designer, that
 * constructor attaches the bindings to Application.Current.MainWindow and adds the F9 and
 * Ctrl+Shift+Alt+M gestures. The first use of this class must therefore come after the main window
 * exists. Most handlers forward to the MainWindow property, which must be set before those
 * commands run. IsBackground disables About, ExecuteCalc and ChooseZeroChromEx while it is true.
 */
using System.Windows;
using System.Windows.Input;
using Rennodex.Analytic3.UserControls;

namespace Rennodex.CommonEngine.Classes
{
    public static class LGCommands
    {
        private static readonly ProjectEx _project;

        static LGCommands()
        {
            // Each command is created before its binding, because the binding reads it back
            // through the property. Built in the reverse order, the binding would receive a null
            // command.
            _about = new LGCommand(global::CommonEngine.Properties.Resources.LGCommands__about_О_программе, "About", typeof(LGCommand));
            _aboutCommandBinding = new CommandBinding(About, AboutExecuted, AboutCanExecute);

            _help = new LGCommand(global::CommonEngine.Properties.Resources.LGCommands__help_Руководство_пользователя, "Help", typeof(LGCommand));
            _helpCommandBinding = new CommandBinding(Help, HelpExecuted, HelpCanExecute);

            _executeCalc = new LGCommand("Выполнить расчет", "ExecuteCalc", typeof(LGCommand));
            _executeCalcCommandBinding = new CommandBinding(ExecuteCalc, ExecuteCalcExecuted, ExecuteCalcCanExecute);

            _chooseZeroChromEx = new LGCommand(global::CommonEngine.Properties.Resources.LGCommands__chooseZeroChromEx_Обзор, "ChooseZeroChromEx", typeof(LGCommand));
            _chooseZeroChromExCommandBinding = new CommandBinding(ChooseZeroChromEx, ChooseZeroChromExExecuted, ChooseZeroChromExCanExecute);

            _unlockAll = new LGCommand("Администраторские полномочия", "Unlock", typeof(LGCommand));
            _unlockAllCommandBinding = new CommandBinding(UnlockAll, UnlockAllExecuted, UnlockAllCanExecute);

            _project = Common.Project;
            // The designer has no running application window, so the window bindings are added
            // only at run time.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                Application.Current.MainWindow.CommandBindings.Add(AboutCommandBinding);
                Application.Current.MainWindow.CommandBindings.Add(ExecuteCalcCommandBinding);
                Application.Current.MainWindow.CommandBindings.Add(ChooseZeroChromExCommandBinding);
                Application.Current.MainWindow.CommandBindings.Add(HelpCommandBinding);
                Application.Current.MainWindow.CommandBindings.Add(UnlockAllCommandBinding);

                // F9 runs the calculation and Ctrl+Shift+Alt+M runs UnlockAll from anywhere in the
                // main window.
                Application.Current.MainWindow.InputBindings.Add(new InputBinding(ExecuteCalc, new KeyGesture(Key.F9)));
                Application.Current.MainWindow.InputBindings.Add(new InputBinding(UnlockAll, new KeyGesture(Key.M, ModifierKeys.Control|ModifierKeys.Shift|ModifierKeys.Alt)));
            }
        }

        /// <summary>
        /// The window the handlers call into. The handlers use it without a null check.
        /// </summary>
        public static MainWindow MainWindow { get; set; }

        /// <summary>
        /// When true, the About, ExecuteCalc and ChooseZeroChromEx commands report that they cannot
        /// execute.
        /// </summary>
        public static bool IsBackground { get; set; }

        #region "О программе"

        private static readonly LGCommand _about;
        private static readonly CommandBinding _aboutCommandBinding;

        public static LGCommand About
        {
            get { return _about; }
        }

        public static CommandBinding AboutCommandBinding
        {
            get { return _aboutCommandBinding; }
        }

        private static void AboutExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Gasoline passes null as the first argument. Any other type passes its enum name,
            // e.g. "DHA".
            if (Common.TypeOfProject == TypeOfProject.Gasoline)
            {
                AboutDialog.Show(null, null, null);
            }
            else
            {
                AboutDialog.Show(Common.TypeOfProject.ToString(), null, null);
            }
        }

        private static void AboutCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsBackground;
        }

        #endregion "О программе"

        #region "Помощь"

        private static readonly LGCommand _help;
        private static readonly CommandBinding _helpCommandBinding;

        public static LGCommand Help
        {
            get { return _help; }
        }

        public static CommandBinding HelpCommandBinding
        {
            get { return _helpCommandBinding; }
        }

        private static void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The browser-based help is preferred when the browser executable exists. Otherwise
            // the help file is opened through the shell.
            if (System.IO.File.Exists(AboutDialog.BrowserPath))
            {
                AboutDialog.RunBrowser(Common.BrowserHelp);
            }
            else if(System.IO.File.Exists(Common.HelpFile))
            {
                System.Diagnostics.Process.Start(Common.HelpFile);
                return;
            }
        }

        private static void HelpCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when either of the two sources used by HelpExecuted is present.
            e.CanExecute = System.IO.File.Exists(Common.HelpFile) || System.IO.File.Exists(AboutDialog.BrowserPath);
        }

        #endregion "Помощь"

        #region "Выполнить расчет"

        private static readonly LGCommand _executeCalc;
        private static readonly CommandBinding _executeCalcCommandBinding;

        public static LGCommand ExecuteCalc
        {
            get { return _executeCalc; }
        }

        public static CommandBinding ExecuteCalcCommandBinding
        {
            get { return _executeCalcCommandBinding; }
        }

        private static void ExecuteCalcExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow.StartExecuteCalc();
        }

        private static void ExecuteCalcCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Also requires both a project path and an injection in the current settings.
            e.CanExecute = !IsBackground && Common.Settings.ChromatogramInfo.HaveChromatogram;
        }

        #endregion "Выполнить расчет"

        #region "Обзор"

        private static readonly LGCommand _chooseZeroChromEx;
        private static readonly CommandBinding _chooseZeroChromExCommandBinding;

        public static LGCommand ChooseZeroChromEx
        {
            get { return _chooseZeroChromEx; }
        }

        public static CommandBinding ChooseZeroChromExCommandBinding
        {
            get { return _chooseZeroChromExCommandBinding; }
        }

        private static void ChooseZeroChromExExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow.ChooseZeroChromEx();
        }

        private static void ChooseZeroChromExCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsBackground;
        }

        #endregion "Обзор"

        #region "Администраторские права"

        private static readonly LGCommand _unlockAll;
        private static readonly CommandBinding _unlockAllCommandBinding;

        public static LGCommand UnlockAll
        {
            get { return _unlockAll; }
        }

        public static CommandBinding UnlockAllCommandBinding
        {
            get { return _unlockAllCommandBinding; }
        }

        private static void UnlockAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow.UnLock();
        }

        private static void UnlockAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled, even while IsBackground is true.
            e.CanExecute = true;
        }

        #endregion "Администраторские права"
    }

    /// <summary>
    /// Adds nothing to RoutedUICommand and serves as the owner type of the commands above.
    /// </summary>
    public class LGCommand : RoutedUICommand
    {
        public LGCommand(string text, string name, System.Type ownerType) : base(text, name, ownerType)
        {
        }
    }
}
