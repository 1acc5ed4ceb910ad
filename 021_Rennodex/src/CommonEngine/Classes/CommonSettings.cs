/*
 * Stores the main window's size, position and state, the last opened chromatogram and zero
 * chromatogram, and each registered data grid's sort, and saves them to or loads them from
 * settings.ini in the project folder. Load first snapshots the current window values so
 * RestoreDefValues can return to them, then overrides each value only where the file has one. Save
 * writes the MainForm, LastSettings and Sort sections and then writes the file once. Sort keys are
 * numbered by position in SortController's list, so grids must be registered in the same order
 * before Load as before Save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Linq;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;

namespace Rennodex.CommonEngine.Classes
{
    public class CommonSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Section and key names are written to settings.ini exactly as given, so renaming one
        /// makes that value unreadable from files saved earlier.
        /// </summary>
        private const string LastSettings = "LastSettings";
        private const string STypeOfProject = "TypeOfProject";
        private const string SProjectPath = "ProjectPath";
        private const string SChroms = "Chroms";
        private const string SZeroProjectPath = "ZeroProjectPath";
        private const string SZeroChromInjectionId = "ZeroChromInjectionId";
        private const string SZeroChromInjectionNumber = "SZeroChromInjectionNumber";
        private const string SZeroTypeOfProject = "ZeroTypeOfProject";
        private const string Sort = "Sort";

        /// <summary>
        /// One IniFile instance is shared by Save and Load.
        /// </summary>
        private readonly IniFile _ini = new IniFile();

        /// <summary>
        /// Save writes both infos under LastSettings, and Load refills them in place through
        /// SetInfo rather than replacing the objects.
        /// </summary>
        public Analytic20ChromatogramInfo ChromatogramInfo { get; set; }

        public Analytic20ChromatogramInfo ZeroChromatogramInfo { get; set; }

        /// <summary>
        /// Save does not write this flag. ProjectEx.LoadSupportChrom sets it, and
        /// ProjectEx.LoadChrom reads it.
        /// </summary>
        public bool IsGradDifferent { get; set; }

        /// <summary>
        /// The constructor creates this once. The order of its list gives the numbering of the
        /// DataGrid№ keys.
        /// </summary>
        public DataGridsSortController SortController { get; private set; }


        public CommonSettings()
        {
            SortController = new DataGridsSortController();
            ChromatogramInfo = new Analytic20ChromatogramInfo();
            ZeroChromatogramInfo = new Analytic20ChromatogramInfo();
        }

        /// <summary>
        /// The file is settings.ini inside Common.ProjectPath. For a project path "Proj" this gives
        /// "Proj\settings.ini".
        /// </summary>
        [Localizable(false)]
        private string SettingsFileName
        {
            get
            {
                return Common.ProjectPath + @"\settings.ini";
            }
        }

        /// <summary>
        /// Joins the values with ';' for the Chroms key. Load splits on the same character, so the
        /// two separators must stay the same.
        /// </summary>
        [Localizable(false)]
        private string ToString(IEnumerable<string> values)
        {
            if (Common.IsNull(values))
            {
                return "";
            }

            // For ["A","B"], Aggregate gives "A;B;" and the Substring drops the trailing ';' to
            // give "A;B". An empty sequence gives "", which returns early, so Substring never sees
            // a zero length.
            var result = values.Aggregate("", (current, value) => current + value + ";");

            if (string.IsNullOrEmpty(result))
            {
                return "";
            }
            return result.Substring(0, result.Length - 1);
        }

        /// <summary>
        /// Gives the Sort key for a grid's 1-based position, for example 2 gives "DataGrid№2".
        /// </summary>
        [Localizable(false)]
        private static string MakeTextForDataGridSort(int number)
        {
            return string.Format("DataGrid№{0}", number);
        }

        #region Binding
        /// <summary>
        /// Binds dependencyProperty on dependencyObject to path on source. Mode and trigger default
        /// to WPF's Default values, which let the property's metadata decide.
        /// </summary>
        public static void AddBinding(
            DependencyObject dependencyObject,
            DependencyProperty dependencyProperty,
            object source,
            string path,
            BindingMode bindingMode = BindingMode.Default,
            UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default)
        {
            var binding = new Binding
            {
                Source = source,
                Path = new PropertyPath(path),
                Mode = bindingMode,
                UpdateSourceTrigger = updateSourceTrigger
            };
            BindingOperations.SetBinding(dependencyObject, dependencyProperty, binding);
        }
        #endregion
        #region MainMindow Setting
        public const string MainWindowHeightName = "MainWindowHeight";
        public const string MainWindowWidthName = "MainWindowWidth";
        public const string MainWindowLeftName = "MainWindowLeft";
        public const string MainWindowTopName = "MainWindowTop";
        public const string WindowStateName = "WindowState";
        private const string MainFormName = "MainForm";


        /// <summary>
        /// Backing fields for the bindable window properties.
        /// </summary>
        private double _mainWindowHeight;
        private double _mainWindowWidth;
        private double _mainWindowLeft;
        private double _mainWindowTop;
        private WindowState _windowState;

        /// <summary>
        /// Snapshot of the window values taken by FillDefValues at the start of Load.
        /// RestoreDefValues puts these back.
        /// </summary>
        private double _defMainWindowHeight;
        private double _defMainWindowWidth;
        private double _defMainWindowLeft;
        private double _defMainWindowTop;
        private System.Windows.WindowState _defWindowState;

        //высота основного окна
        public double MainWindowHeight
        {
            get { return _mainWindowHeight; }
            set
            {
                _mainWindowHeight = value;
                // Each setter raises PropertyChanged on every assignment, even when the value is
                // unchanged. Each name constant equals its property name, so bindings refresh.
                OnPropertyChanged(MainWindowHeightName);
            }
        }

        public double MainWindowWidth
        {
            get { return _mainWindowWidth; }
            set
            {
                _mainWindowWidth = value;
                OnPropertyChanged(MainWindowWidthName);
            }
        }

        public double MainWindowLeft
        {
            get { return _mainWindowLeft; }
            set
            {
                _mainWindowLeft = value;
                OnPropertyChanged(MainWindowLeftName);
            }
        }

        public double MainWindowTop
        {
            get { return _mainWindowTop; }
            set
            {
                _mainWindowTop = value;
                OnPropertyChanged(MainWindowTopName);
            }
        }

        //состояние главного окна
        public WindowState WindowState
        {
            get { return _windowState; }
            set
            {
                _windowState = value;
                OnPropertyChanged(WindowStateName);
            }
        }

        /// <summary>
        /// Writes the window geometry and state, the two chromatogram infos and every grid's sort
        /// information, then writes the file once. Any exception ends Save without notice to the
        /// caller.
        /// </summary>
        public void Save()
        {
            try
            {
                var section = _ini.AddSection(MainFormName);
                section.AddKey(MainWindowHeightName).SetValue(MainWindowHeight);
                section.AddKey(MainWindowWidthName).SetValue(MainWindowWidth);
                section.AddKey(MainWindowLeftName).SetValue(MainWindowLeft);
                section.AddKey(MainWindowTopName).SetValue(MainWindowTop);
                // WindowState is saved as its enum name, which Load parses back with
                // Enum.TryParse.
                section.AddKey(WindowStateName).SetValue(WindowState.ToString());

                section = _ini.AddSection(LastSettings);
                section.AddKey(SProjectPath).SetValue(ChromatogramInfo.ProjectPath);
                section.AddKey(STypeOfProject).SetValue(ChromatogramInfo.TypeOfProject);
                section.AddKey(SChroms).SetValue(ToString(ChromatogramInfo.AllInjections));

                section.AddKey(SZeroProjectPath).SetValue(ZeroChromatogramInfo.ProjectPath);
                section.AddKey(SZeroChromInjectionId).SetValue(ZeroChromatogramInfo.InjectionId);
                section.AddKey(SZeroChromInjectionNumber).SetValue(ZeroChromatogramInfo.Number);
                section.AddKey(SZeroTypeOfProject).SetValue(ZeroChromatogramInfo.TypeOfProject);

                section = _ini.AddSection(Sort);
                // Numbering starts at 1, as in Load. The first grid in DataGridWithStoreSorts is
                // DataGrid№1, the second DataGrid№2, and so on.
                var number = 1;
                //сохраняем порядок строк в гриде
                foreach (var item in SortController.DataGridWithStoreSorts)
                {
                    section.AddKey(MakeTextForDataGridSort(number++)).SetValue(item.SortInformation);
                }

                _ini.Save(SettingsFileName);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Puts back the values FillDefValues captured at the start of the last Load. Before any
        /// Load, those fields hold their default values.
        /// </summary>
        public void RestoreDefValues()
        {
            WindowState = _defWindowState;
            MainWindowHeight = _defMainWindowHeight;
            MainWindowWidth = _defMainWindowWidth;
            MainWindowLeft = _defMainWindowLeft;
            MainWindowTop = _defMainWindowTop;
        }

        /// <summary>
        /// Must run before the file is applied. Otherwise the snapshot would hold the loaded values
        /// and RestoreDefValues would have nothing earlier to return to.
        /// </summary>
        private void FillDefValues()
        {
            _defWindowState = WindowState;
            _defMainWindowHeight = MainWindowHeight;
            _defMainWindowWidth = MainWindowWidth;
            _defMainWindowLeft = MainWindowLeft;
            _defMainWindowTop = MainWindowTop;
        }

        /// <summary>
        /// Returns false if settings.ini does not exist or any step throws, and true otherwise,
        /// even when some sections are missing. A missing section or key leaves the current value
        /// unchanged.
        /// </summary>
        public bool Load()
        {
            try
            {
                FillDefValues();

                if (!File.Exists(SettingsFileName))
                {
                    return false;
                }

                _ini.Load(SettingsFileName);

                var section = _ini.GetSection(MainFormName);
                if (section != null)
                {
                    System.Windows.WindowState windowState;

                    // The current state's name is the fallback, and ignoreCase is true, so
                    // "maximized" parses. A value that does not parse leaves WindowState
                    // unchanged.
                    if (
                        Enum.TryParse(
                            section.GetStringValue(WindowStateName, WindowState.ToString()),
                            true,
                            out windowState))
                    {
                        WindowState = windowState;
                    }
                    // Each GetDouble falls back to the current value, so a missing key keeps what
                    // the window already had.
                    MainWindowHeight = section.GetDouble(MainWindowHeightName, MainWindowHeight);
                    MainWindowWidth = section.GetDouble(MainWindowWidthName, MainWindowWidth);
                    MainWindowLeft = section.GetDouble(MainWindowLeftName, MainWindowLeft);
                    MainWindowTop = section.GetDouble(MainWindowTopName, MainWindowTop);
                }

                section = _ini.GetSection(LastSettings);
                if (Common.IsNotNull(section))
                {
                    var projectPath = section.GetStringValue(SProjectPath, "");
                    var chroms = section.GetStringValue(SChroms, "");
                    // A stored "A;B" becomes the list ["A","B"]. An empty or missing Chroms value
                    // is passed as null rather than as an empty list.
                    ChromatogramInfo.SetInfo(projectPath, string.IsNullOrEmpty(chroms) ? null : chroms.Split(';').ToList(), null);
                    ChromatogramInfo.TypeOfProject = section.GetStringValue(STypeOfProject, "");

                    ZeroChromatogramInfo.SetInfo(
                        section.GetStringValue(SZeroProjectPath, ""),
                        section.GetStringValue(SZeroChromInjectionId, ""),
                        section.GetStringValue(SZeroChromInjectionNumber, ""),
                        section.GetStringValue(SZeroTypeOfProject, ""));
                }

                section = _ini.GetSection(Sort);
                if (Common.IsNotNull(section))
                {
                    var number = 1;
                    foreach (var item in SortController.DataGridWithStoreSorts)
                    {
                        // Grids are matched by position. If a key is missing, the grid's current
                        // SortInformation is reapplied.
                        item.SetStringSort(section.GetStringValue(MakeTextForDataGridSort(number++), item.SortInformation));
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name, if anyone has subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
