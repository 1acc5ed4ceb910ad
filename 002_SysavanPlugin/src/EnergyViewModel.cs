/*
 * Main WPF view model for a dissolved-gas analysis application. At start it sets the UI language,
 * resolves the SQLite database path from the registry, loads plug-in assemblies as tabs, connects,
 * and builds a tree of stations, places, equipment and sampling places. Selecting a tree node
 * loads the equipment passport and its analyses sorted by date. Selecting or checking an analysis
 * reruns the current plug-in with a fresh PluginSettings snapshot and copies its conclusion and
 * calculated rows back. Commands bound to menus edit the tree and the analyses, edit voltage-class
 * limit tables in a separate setup tree, import data, build reports and back up or restore the
 * database file. Constructor order matters: plug-ins and the first-start dialogs run before
 * Connection exists, and command-line arguments are read before Initialization connects and
 * reopens the last equipment.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rennodex.Analytic3.UserControls;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;
using SysavanPlugin.Helpers;
using PlugIn;
using PlugIn.Connections;
using PlugIn.Helpers;
using TabItem=SysavanPlugin.Helpers.TabItem;
using Process=System.Diagnostics.Process;

// ReSharper disable InconsistentNaming
// ReSharper disable UnusedParameter.Local

namespace SysavanPlugin
{
    public class EnergyViewModel : BasePropertyChanged, IPluginHost
    {
        /// <summary>
        /// Holds the process command line. Only the entry at index 1 is read, and it is parsed as
        /// the key of the equipment to reopen.
        /// </summary>
        private string[] _args;

        /// <summary>
        /// Fixed depth passed to the chromatogram deserializer. OpenChromatogram is its only user.
        /// </summary>
        private const ChromatogramPackageDepth AnalyseChromatogramDepth = (ChromatogramPackageDepth)28687;

        /// <summary>
        /// Culture used to format and parse analysis and passport date strings. Using one culture
        /// lets stored text parse back the same way whatever the thread culture is.
        /// </summary>
        private readonly IFormatProvider _culture = new System.Globalization.CultureInfo("ru-RU", true);
        /// <summary>
        /// The executable's configuration, opened once and shared. The Element* properties and the
        /// component-synonym commands read and write its appSettings and save them with
        /// ConfigurationSaveMode.Modified.
        /// </summary>
        private Configuration _config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        private System.Globalization.NumberFormatInfo _provider = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," };

        /// <summary>
        /// Builds the whole view model. Each step depends on what the earlier steps left in place,
        /// so reordering them can leave nulls behind.
        /// </summary>
        public EnergyViewModel()
        {
            // Runs first so that every resource string read later in the constructor resolves in
            // the chosen UI culture.
            GetLanguage();
            // Uses the registry value when it exists. When the lookup returns null, the fixed
            // default path under ProgramData is used.
            EnergeticDbPath = Registr.GetRegistrValue(@"\Rennodex\Energetic3", "DataBase") ?? @"C:\ProgramData\Rennodex\Energetic 3\database.db";
            // Must exist before AddPluginsList, which clears this collection and refills it.
            TabControlCollection = new ObservableCollection<TabItem>();
            // Fills PluginsList. AddPluginsList then turns the enabled entries into tabs, and
            // selecting the first tab runs that plug-in.
            LoadPlugin();
            AddPluginsList();
            // Assigned to the field, so no change notification is raised during construction.
            _titleName = GetTitle();
            IsEnabledTree = true;

            // On first start, runs the dialogs that keep, replace, import or create the database
            // file. Nothing is connected yet at this point.
            if (FirstStart)
            {
                GetEnergy2Base();
            }

            // Connection is created only here. Code above this line must not touch it.
            Connection = new EnergyConnection();
            _treeItemsList = new ObservableCollection<TreeNode>();
            _treeSetupItems = new ObservableCollection<TreeNode>();
            _transformers = new ObservableCollection<Transformer>();
            _analyses = new ObservableCollection<Analyse>();
            _voltageClassSetup = new ObservableCollection<string>();
            _calculationAnalysesCollection = new ObservableCollection<CalculationAnalyse>();
            _attitudeGas = new ObservableCollection<Attitude>();
            // Equipment filter menu, starting with "All" checked. The filter commands pass the
            // name of the checked entry to GetBase as the equipment filter.
            _equipmentsList = new List<EquipmentFilter>
            {
                new EquipmentFilter { Name = Properties.Resources.All, IsChecked = true },
                new EquipmentFilter { Name = Properties.Resources.Transformer, IsChecked = false },
                new EquipmentFilter { Name = Properties.Resources.Enter, IsChecked = false }
            };
            _reportTypes = new List<string> { "Экспорт отчета в XLSX", "FastReport" };

            // Reads the command line before Initialization, so a key passed there becomes
            // LastTransformer and is the equipment GetLastTransformer reopens.
            RunWithArguments();
            // Makes a daily dump when enabled, connects, builds both trees and reselects the last
            // equipment.
            Initialization();

            // Argument 2 loads the voltage classes for all equipment. EquipmentFiltration uses 0
            // for transformers and 1 for enters.
            _voltageClassFilterList = Connection.GetVoltageClassForFilter(2).ToList();
            Stations = Connection.GetStationsForMoving();
            // Component names as used in settings keys: SetSynonymList prefixes "Element", so
            // "CO2" reads the ElementCO2 setting.
            ComponentsDictionary = new List<string> { "H2", "CH4", "C2H2", "C2H4", "C2H6", "CO", "CO2", "O2", "N2", "H2O", "Ionol" };
            SynonymList = new ObservableCollection<string>();

            // Commands built with RelayCommand ignore their argument. Commands built with
            // SelectionCommand receive the bound parameter, usually a MenuItem, a selection list
            // or an Analyse.
            AddItemCommand = new RelayCommand(arg => AddItem());
            DeleteItemCommand = new RelayCommand(arg => DeleteItem());
            AddAnalyseCommand = new RelayCommand(arg => AddAnalyse());
            AddManualAnalyseCommand = new RelayCommand(arg => AddManualAnalyse());
            DeleteAnalyseCommand = new SelectionCommand(DeleteAnalyse);
            SaveTransformerDataCommand = new RelayCommand(arg => SaveTransformerData());
            AddVoltageClassCommand = new RelayCommand(arg => AddVoltageClass());
            DeleteVoltageClassCommand = new RelayCommand(arg => DeleteVoltageClass());
            MdbConverterCommand = new RelayCommand(arg => ConvertMdbToDb());
            TabSelectionChangedCommand = new SelectionCommand(TabSelectionChanged);
            AnalyseCheckedCommand = new RelayCommand(arg => AnalyseChecked());
            DoubleClickOnAnalyseCommand = new SelectionCommand(DoubleClickOnAnalyse);
            SaveEditableVoltageClassCommand = new RelayCommand(arg => SaveEditableVoltageClass());
            HelpCommand = new RelayCommand(arg => HelpShow());
            AboutProgramCommand = new RelayCommand(arg => AboutProgram());
            ReportCommand = new RelayCommand(arg => ViewReport());
            CollapseAllTreeNodeCommand = new RelayCommand(arg => CollapseAllTreeNode());
            ShowDefectsIdsCommand = new SelectionCommand(ShowDefectsIds);
            AddPluginsListCommand = new RelayCommand(arg => AddPluginsList());
            EquipmentFiltrationCommand = new SelectionCommand(EquipmentFiltration);
            VoltageClassFiltrationCommand = new SelectionCommand(VoltageClassFiltration);
            ChangeEquipmentColorCommand = new SelectionCommand(ChangeEquipmentColor);
            AddItemInTreeCommand = new SelectionCommand(AddItemInTree);
            MoveTransformerToCommand = new SelectionCommand(MoveTransformerTo);
            TransferAnalyseToCommand = new SelectionCommand(TransferAnalyseTo);

            // Same texts as the first two lines of HeaderChanged, set here without that method's
            // database lookups.
            HeaderTab = IsTransform ? Properties.Resources.EnergyViewModel_HeaderChanged_PassportTransformer : Properties.Resources.EnergyViewModel_HeaderChanged_PassportEnter;
            TextCapacity = IsTransform ? Properties.Resources.EnergyViewModel_EnergyViewModel_Capacity : Properties.Resources.EnergyViewModel_HeaderChanged_Phase;

            AverageAnalysisCommand = new SelectionCommand(AverageAnalysis);
            RenameItemInTreeCommand = new SelectionCommand(RenameItemInTree);
            ImportAnalysisCommand = new RelayCommand(arg => ImportAnalysis());
            ImportEquipmentsCommand = new RelayCommand(arg => ImportEquipments());
            OpenDatabaseCommand = new RelayCommand(arg => OpenDatabase());
            EnableDatabaseSelectorCommand = new RelayCommand(arg => EnableDatabaseSelector());
            // The database selector stays hidden until EnableDatabaseSelector toggles it.
            DbSelectorIsEnabled = Visibility.Collapsed;
            SaveComponentDicCommand = new RelayCommand(arg => SaveComponentDic());
            DeleteComponentDiсCommand = new RelayCommand(arg => DeleteComponentDic());
            OpenInAnalyticCommand = new SelectionCommand(OpenInAnalytic);
            SortingByColorCommand = new SelectionCommand(SortingByColor);
            GetDefectEquipmentsCommand = new SelectionCommand(GetDefectEquipments);
            GetAllEquipmentsDataCommand = new SelectionCommand(GetAllEquipmentsData);
            BackupDatabaseCommand = new RelayCommand(arg => BackupDatabase());
            RestoreDatabaseCommand = new RelayCommand(arg => RestoreDatabase());
            RestoreDbFromDumpCommand = new RelayCommand(arg => RestoreDbFromDump());
            // Bound with both an execute and a can-execute delegate that read the tree node from
            // the routed event arguments.
            ExpandCommand = new RelayCommand(ExecuteExpandCommand, CanExecuteExpandCommand);

            // Builds the report control last. It needs _extras, which is initialised with the
            // field, and it fills _pluginData, which MakeFastReport writes into later.
            GetReport();
        }

        /// <summary>
        /// Установка языка интерфейса по настройке панели
        /// </summary>
        private void GetLanguage()
        {
            // Any failure, for example a missing registry value that makes language null, falls
            // through to en-US so the thread always ends up with a culture.
            try
            {
                var language = Registr.GetRegistrValue(@"Rennodex\Panels", "Language");
                // Only the exact value "rus" selects ru-RU. Every other value selects en-US, for
                // both the UI culture and the formatting culture.
                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(language.Equals("rus") ? "ru-RU" : "en-US");
                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo(language.Equals("rus") ? "ru-RU" : "en-US");
            }
            catch (Exception)
            {
                // Built only so that Logger receives the localized message. It is never thrown.
                var exception = new Exception(Properties.Resources.EnergyViewModel_GetLanguage_Не_определен_язык_панели);
                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
                Logger.Write(exception);
            }
        }

        #region Program settings

        /// <summary>
        /// Plug-ins created by LoadPlugin, each with Host set to this view model. AddPluginsList
        /// sorts this list in place by Priority.
        /// </summary>
        public List<IPlugin> PluginsList { get; set; }

        private ObservableCollection<TabItem> _tabControlCollection;
        /// <summary>
        /// Tabs shown for the enabled plug-ins. Each tab carries the plug-in name, which is used
        /// later to find the plug-in again.
        /// </summary>
        public ObservableCollection<TabItem> TabControlCollection
        {
            get { return _tabControlCollection;}
            set { _tabControlCollection = value; OnPropertyChanged("TabControlCollection");}
        }

        #region Plugins parameters

        /// <summary>
        /// Looks for files named "*PlugIn.dll" in a "Plugins" folder next to the registered
        /// executable. For example, a Path of "C:\App\Main.exe" gives the folder "C:\App\Plugins".
        /// </summary>
        private void LoadPlugin()
        {
            var path = Registr.GetRegistrValue(@"\Rennodex\Energetic3", "Path");
            // Substring up to the last backslash removes the file name from the registry path. A
            // path without a backslash makes LastIndexOf return -1 and Substring throw.
            var plugins = Directory.GetFiles(Path.Combine(path.Substring(0, path.LastIndexOf("\\", StringComparison.Ordinal)), "Plugins"), "*PlugIn.dll");
            PluginsList = new List<IPlugin>();

            foreach (var plugin in plugins)
            {
                Type pluginType = null;
                try
                {
                    var pluginAssembly = System.Reflection.Assembly.LoadFrom(plugin);
                    // The plug-in class must be named "PlugIn" inside a namespace equal to the
                    // file name. For example, "GasPlugIn.dll" must contain the type
                    // "GasPlugIn.PlugIn". Otherwise GetType returns null and the file is skipped.
                    if (pluginAssembly != null) pluginType = pluginAssembly.GetType(Path.GetFileNameWithoutExtension(plugin) + ".PlugIn");
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                    // An assembly that fails to load is logged and skipped. The remaining files
                    // are still tried.
                    continue;
                }

                try
                {
                    if (pluginType != null)
                    {
                        // The cast requires the type to implement IPlugin. A failure in the
                        // constructor or the cast is logged, and the plug-in is left out.
                        PluginsList.Add((IPlugin)Activator.CreateInstance(pluginType));
                        // Setting Host on the entry just added gives the plug-in a way back to
                        // this view model through IPluginHost.
                        PluginsList[PluginsList.Count - 1].Host = this;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                }
            }
        }

        public ICommand AddPluginsListCommand { get; set; }
        /// <summary>
        /// Rebuilds the tab list from PluginsList, ordered by ascending Priority, and keeps only
        /// plug-ins whose IsEnabled is true. ReportPluginCheckChanged calls it again after toggling
        /// the report plug-in.
        /// </summary>
        public void AddPluginsList()
        {
            TabControlCollection.Clear();

            try
            {
                // Sorts PluginsList in place, so later loops over it see the same order as the
                // tabs.
                PluginsList.Sort((x, y) => x.Priority.CompareTo(y.Priority));

                foreach (var plugin in PluginsList)
                {
                    if (plugin.IsEnabled)
                    {
                        TabControlCollection.Add(new TabItem
                        {
                            TabName = plugin.PluginName,
                            TabControl = plugin.Control,
                            IsEnabled = plugin.IsEnabled
                        });
                    }
                }

                // Selecting the first tab goes through the setter and runs that plug-in. With no
                // enabled plug-in, First throws; the exception is logged and the tab list stays
                // empty.
                SelectedPluginTab = TabControlCollection.First();
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        private IPlugin _selectedPlugin;
        /// <summary>
        /// The plug-in currently run by PluginRun. It is found by matching a tab name to
        /// PluginName.
        /// </summary>
        public IPlugin SelectedPlugin
        {

            get { return _selectedPlugin; }
            set
            {
                _selectedPlugin = value;
                OnPropertyChanged("SelectedPlugin");
            }
        }

        private TabItem _selectedPluginTab;
        /// <summary>
        /// Changing the tab records the previous tab, then runs the plug-in that matches the new
        /// tab. Setting the same tab again does nothing.
        /// </summary>
        public TabItem SelectedPluginTab
        {
            get { return _selectedPluginTab; }

            set
            {
                if (_selectedPluginTab != value)
                {
                    // Reads the current tab through the getter before the field is overwritten, so
                    // LastPluginTab receives the previous tab.
                    LastPluginTab = SelectedPluginTab;

                    _selectedPluginTab = value;
                    PluginSelectionChanged();
                    OnPropertyChanged("SelectedPluginTab");
                }
            }
        }

        private TabItem _lastPluginTab;
        /// <summary>
        /// The tab that was active before the latest tab change.
        /// </summary>
        public TabItem LastPluginTab
        {
            get { return _lastPluginTab; }
            set
            {
                _lastPluginTab = value;
                OnPropertyChanged("LastPluginTab");
            }
        }

        public ICommand PluginSelectionChangedCommand { get; set; }

        /// <summary>
        /// Command-bound variant that receives the selected item. Only an exact TabItem is handled;
        /// any other type, or null, is ignored.
        /// </summary>
        public void PluginSelectionChanged(object value)
        {
            try
            {
                if (value == null || value.GetType() != typeof(TabItem))
                {
                    return;
                }

                var plugin = (TabItem)value;

                // No break: every plug-in whose name equals the tab name becomes SelectedPlugin in
                // turn and is run.
                foreach (var pluginItem in PluginsList)
                {
                    if (plugin.TabName.Equals(pluginItem.PluginName))
                    {
                        SelectedPlugin = pluginItem;
                        PluginRun();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Setter-driven variant. It reads SelectedPluginTab and runs each plug-in whose PluginName
        /// equals the tab name.
        /// </summary>
        private void PluginSelectionChanged()
        {
            try
            {
                if (SelectedPluginTab == null)
                {
                    return;
                }

                foreach (var plugin in PluginsList)
                {
                    if (SelectedPluginTab.TabName.Equals(plugin.PluginName))
                    {
                        SelectedPlugin = plugin;
                        PluginRun();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Snapshot passed to the last plug-in run. PluginRun replaces it on every call.
        /// </summary>
        public PluginSettings SettingsPlugin { get; set; }
        /// <summary>
        /// Result of the latest plug-in run that returned data. The report plug-in receives it back
        /// as its own ReturnData.
        /// </summary>
        public ReturnedData PluginReturnData { get; set; }

        /// <summary>
        /// Central step that feeds the current state to the selected plug-in and runs it. It stops
        /// when no plug-in is selected or when there are no analyses.
        /// </summary>
        private void PluginRun()
        {
            if (SelectedPlugin == null)
            {
                return;
            }

            if (Analyses == null || Analyses.Count < 1)
            {
                return;
            }

            // Settings are rebuilt on each call. Defects triggers five lookup queries through
            // GetDefect, and DefectiveTransformers passes the list filled by the defect commands
            // by reference.
            SettingsPlugin = new PluginSettings
            {
                Accuracy = Acccuracy,
                RecommendedOneAndHalf = RecommendedOneAndHalf,
                ShowNotAnalysedComponent = ShowNotAnalysedComponent,
                ShowMainGasDefectWithoutExceeding = ShowMainGasDefectWithoutExceeding,
                Analyses = Analyses,
                UnitConcentrationForTransformer = UnitConcentrationForTransformer,
                UnitConcentrationForEnter = UnitConcentrationForEnter,
                Plugins = PluginsList,
                Defects = GetDefect(),
                DefectiveTransformers = this._defectiveTransformers
            };

            // Selections are copied only when set, so a null selection leaves the PluginSettings
            // default in place.
            if (SelectedTransformer != null) SettingsPlugin.SelectedTransformer = SelectedTransformer;
            if (SelectedTreeNode != null) SettingsPlugin.SelectedTreeNode = SelectedTreeNode;
            if (SelectedAnalyse != null) SettingsPlugin.SelectedAnalyse = SelectedAnalyse;

            if (Connection != null) 
            {
                // Setup tables are read from the database on every run, so edits saved in the
                // setup pages reach the next run.
                SettingsPlugin.VoltageClasses = Connection.GetSetupTables();
                SettingsPlugin.Connection = Connection;
            }

            SelectedPlugin.Settings = SettingsPlugin;
            
            // The report plug-in receives the previous run's data together with the stored
            // graphical conclusion and image, so the export can include results from other
            // plug-ins.
            if (SelectedPlugin.PluginName.Equals(Properties.Resources.EnergyViewModel_PluginRun_Экспорт_отчета_в_Excel) && PluginReturnData != null)
            {
                SelectedPlugin.ReturnData = PluginReturnData;
                SelectedPlugin.ReturnData.Image = ImageGraphical;
                SelectedPlugin.ReturnData.GraphicalConclusion = GraphicalConclusion;
                SelectedPlugin.ReturnData.Conclusion = Conclusion;
            }

            // For this standard and the "Т 110-500 кВ" class, the run is refused until a voltage
            // subclass other than "-" is set. The check reads SelectedTransformer.VoltageClass, so
            // a transformer must be selected.
            if (SelectedPlugin.PluginName.Equals(Properties.Resources.EnergyViewModel_GetSetupData_СТО_34_01_23_003_2019_ПАО_Zaltalix) && SelectedTransformer.VoltageClass.Equals("Т 110-500 кВ"))
            {
                if (SelectedTransformer.VoltageSubclass == null || SelectedTransformer.VoltageSubclass.Equals("-"))
                {
                    MessageBox.Show(Properties.Resources.Msg_VoltageSubclassNotSet);
                    return;
                }
            }

            // The graphical method is not run for an enter device. Switching to the first tab runs
            // that plug-in through the setter, and SelectedPlugin points at it for the rest of
            // this call.
            if (SelectedPlugin.PluginName.Equals(Properties.Resources.EnergyViewModel_PluginRun_Графический_метод) && SelectedTransformer.DeviceType == DeviceType.Enter)
            {
                SelectedPluginTab = TabControlCollection.First();
            }
            
            // Routes graphical results and conclusions from the plug-in back into this view model
            // before Run starts.
            SelectedPlugin.GraphicalData += GraficalDataProcessing;
            SelectedPlugin.ConclusionFromPlugin += ConclusionFromPlugin;
            SelectedPlugin.Run();

            if (SelectedPlugin.ReturnData != null)
            {
                // Kept so the report plug-in can receive it later.
                PluginReturnData = SelectedPlugin.ReturnData;

                // A conclusion already present, for example one set by ConclusionFromPlugin during
                // Run, is not replaced by the returned one.
                if (string.IsNullOrEmpty(Conclusion))
                {
                    Conclusion = SelectedPlugin.ReturnData.Conclusion;
                }

                if (SelectedPlugin.ReturnData.CalculatedData != null)
                {
                    // Replaces the whole collection, so bindings receive a new instance through
                    // the setter.
                    CalculationAnalysesCollection = new ObservableCollection<CalculationAnalyse>(SelectedPlugin.ReturnData.CalculatedData);
                }

            }
        }

        /// <summary>
        /// Stored without notification. It is only handed on to the report plug-in and to nothing
        /// shown here.
        /// </summary>
        private void GraficalDataProcessing(string conclusion, string image)
        {
            GraphicalConclusion = conclusion;
            ImageGraphical = image;
        }

        private string _reportConclusion;
        /// <summary>
        /// Conclusion text shown in the view. It is also used in the report data built by
        /// MakeFastReport.
        /// </summary>
        public string Conclusion
        {
            get { return _reportConclusion; }
            set
            {
                _reportConclusion = value;
                OnPropertyChanged("Conclusion");
            }
        }

        /// <summary>
        /// Besides showing the plug-in's conclusion, this writes it into the AnalyseOperator field
        /// of the selected analysis, which must not be null.
        /// </summary>
        private void ConclusionFromPlugin(string conclusion)
        {
            this.Conclusion = conclusion;
            this.SelectedAnalyse.AnalyseOperator = this.Conclusion;
        }

        private string GraphicalConclusion { get; set; }

        private string ImageGraphical { get; set; }

        /// <summary>
        /// Resolves the selected equipment's five defect keys into names through one single-column
        /// query each. For example, KeyDefect 14 gives "SELECT NameDefect FROM Defects WHERE
        /// KeyDefect=14;".
        /// </summary>
        private Defect GetDefect()
        {
            if (SelectedTransformer == null)
            {
                // With no equipment selected, an empty Defect is returned and no query runs.
                return new Defect();
            }
            
            var selectedDefect = new Defect();

            try
            {
                var queryDefect = "SELECT NameDefect FROM Defects WHERE KeyDefect=" +
                                  SelectedTransformer.KeyDefect + ";";
                var queryViewDefect = "SELECT NameViewDefect FROM ViewDefects WHERE KeyViewDefect=" +
                                      SelectedTransformer.ViewDefect + ";";
                var queryElaborationDefect = "SELECT NameElaboration FROM ElaborationDefects WHERE KeyElaboration=" +
                                             SelectedTransformer.ElaborationDefect + ";";
                var queryMainGasDefect = "SELECT MainGasDefect FROM MainGasDefects WHERE KeyMainGasDefect=" +
                                         SelectedTransformer.MainGasDefect + ";";
                var queryRelativeSpeedDefect =
                    "SELECT RelativeSpeedDefect FROM RelativeSpeedDefects WHERE KeyRelativeSpeedDefect=" +
                    SelectedTransformer.RelativeSpeedDefect + ";";

                var commonDefects = Connection.GetStringCollection(queryDefect, "NameDefect");
                var viewDefects = Connection.GetStringCollection(queryViewDefect, "NameViewDefect");
                var elaborationDefects = Connection.GetStringCollection(queryElaborationDefect, "NameElaboration");
                var mainGasDefects = Connection.GetStringCollection(queryMainGasDefect, "MainGasDefect");
                var relativeSpeedDefects =
                    Connection.GetStringCollection(queryRelativeSpeedDefect, "RelativeSpeedDefect");

                // A key with no matching row gives an empty string instead of null.
                selectedDefect.TypeDefect = commonDefects.Any() ? commonDefects.First() : string.Empty;
                selectedDefect.ViewDefect = viewDefects.Any() ? viewDefects.First() : string.Empty;
                selectedDefect.ElaborationDefect =
                    elaborationDefects.Any() ? elaborationDefects.First() : string.Empty;
                selectedDefect.MainGasDefect = mainGasDefects.Any() ? mainGasDefects.First() : string.Empty;
                selectedDefect.RelativeSpeedDefect = relativeSpeedDefects.Any() ? relativeSpeedDefects.First() : string.Empty;
            }
            catch (Exception e)
            {
                // A failing query is logged. Fields filled before the failure stay filled, and the
                // rest keep their defaults.
                Logger.Write(e);
            }
            
            return selectedDefect;
        }
        #endregion

        #region Report

        public ICommand ReportCommand { get; set; }

        /// <summary>
        /// Xlsx mode shows the Excel export plug-in tab, which runs it through the tab setter. Any
        /// other mode builds the report directly.
        /// </summary>
        public void ViewReport()
        {
            if (SelectedReportPlugin == ReportPlugin.Xlsx)
            {
                TabItem energyReport = null;
                foreach (var plugin in TabControlCollection)
                {
                    // Compares against the localized plug-in name. The last match wins. With no
                    // match, the tab becomes null and no plug-in runs.
                    if (plugin.TabName.Equals(Properties.Resources.PlugIn_PluginName_Экспорт_отчета_в_Excel))
                    {
                        energyReport = plugin;
                    }
                }

                SelectedPluginTab = energyReport;
            }
            else
            {
                MakeFastReport();
            }
        }

        /// <summary>
        /// Report type names offered to the view.
        /// </summary>
        private List<string> _reportTypes;
        public List<string> ReportTypes
        {
            get { return _reportTypes; }
            set
            {
                _reportTypes = value;
                OnPropertyChanged("ReportTypes");
            }
        }

        private object _reportControl;
        /// <summary>
        /// Report designer control created by GetReport.
        /// </summary>
        public object ReportControl
        {
            get { return _reportControl; }
            set
            {
                _reportControl = value;
                OnPropertyChanged("ReportControl");
            }
        }

        /// <summary>
        /// Shared report payload. GetReport attaches the templates, and MakeFastReport adds the
        /// "Energetic" object table before each run.
        /// </summary>
        private PluginData _pluginData;

        /// <summary>
        /// Collects report templates: a built-in standard one first, then every file in the
        /// Templates\Energetic3 folder under the registry data path. Each file's full path is used
        /// as its template name.
        /// </summary>
        private void GetReport()
        {
            try
            {
                var templates = new ObservableCollection<ReportTemplate>();
                templates.Add(new ReportTemplate("Стандартный", Properties.Resources.Test));

                var templatePath = Registr.GetRegistrValue(@"\Rennodex\Analytic30", "Data") + "\\Templates\\Energetic3";

                if (Directory.Exists(templatePath))
                {
                    var templateFiles = Directory.GetFiles(templatePath);
                    foreach (var filePath in templateFiles)
                    {
                        // Reads every template file into memory at start-up. A file that cannot be
                        // read aborts the rest of this method through the catch.
                        templates.Add(new ReportTemplate(filePath, File.ReadAllBytes(filePath)));
                    }
                }

                _pluginData = new PluginData
                {
                    ReportTemplates = templates
                };

                var reportEngine = new Rennodex.Chromatogram.FReport.Process.UI.ReportProcess();
                // The control and the background report run share _pluginData and _extras, so
                // changes made through the control reach the next report.
                ReportControl = reportEngine.GetUserControl(_pluginData, _extras);
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        private readonly Extras _extras = new Extras();
        public readonly Messages Messages = new Messages();

        /// <summary>
        /// Packs the current equipment, defect names, analyses, calculated rows and conclusion into
        /// the report payload, then runs the report on a separate thread so the UI thread is not
        /// blocked.
        /// </summary>
        private void MakeFastReport()
        {
            try
            {
                var selectedAnalyse = new Analyse();

                // The last checked analysis in list order becomes the report's selected analysis.
                // With none checked, a new empty Analyse is used.
                foreach (var analyse in Analyses)
                {
                    if (analyse.IsChecked)
                    {
                        selectedAnalyse = analyse;
                    }
                }

                // Anonymous object stored under the "Energetic" key. Templates reach it by these
                // property names, so renaming a member changes what the templates see.
                _pluginData.ObjectTables["Energetic"] = new
                {
                    SelectedTransformer,
                    SelectedDefect = GetDefect(),
                    Analyses = Analyses.ToList(),
                    SelectedAnalyse = selectedAnalyse,
                    CalculationAnalysesCollection = CalculationAnalysesCollection.ToList(),
                    Conclusions = Conclusion,
                    AbsValueHeaderOne = AbsValueHeaderOne,
                    AbsValueHeaderTwo = AbsValueHeaderTwo
                };

                // A plain thread that is not tracked afterwards. The report reads _pluginData
                // while the UI may keep changing it.
                var newThread = new Thread(ReportThread);
                newThread.Start();
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Runs the report process with the shared payload and default parallel options.
        /// </summary>
        private void ReportThread()
        {
            new Rennodex.Chromatogram.FReport.Process.ReportProcess().Run(_pluginData, _extras, Messages, new ParallelOptions());
        }

        /// <summary>
        /// Enables the Excel export plug-in only in Xlsx mode, then rebuilds the tabs. A plug-in
        /// with that localized name must be loaded, otherwise First throws.
        /// </summary>
        private void ReportPluginCheckChanged(ReportPlugin reportPlugin)
        {
            PluginsList.First(plugin => plugin.PluginName.Equals(Properties.Resources.PlugIn_PluginName_Экспорт_отчета_в_Excel)).IsEnabled = (reportPlugin == ReportPlugin.Xlsx);
            AddPluginsList();
        }
        #endregion
        #endregion
        #region Program settings

        /// <summary>
        /// Settings-backed properties read from application settings. Each setter stores the value,
        /// saves it at once and then notifies.
        /// </summary>
        public bool FirstStart
        {
            // While true, the constructor runs GetEnergy2Base on every start. The "No" answer in
            // that method keeps it true.
            get { return Properties.Settings.Default.FirstStart; }
            set
            {
                Properties.Settings.Default.FirstStart = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("FirstStart");
            }
        }

        /// <summary>
        /// Folder of the last chromatogram project, offered by AddAnalyse and updated by
        /// OpenChromatogram.
        /// </summary>
        public string LastProject
        {
            get { return Properties.Settings.Default.LastProject; }
            set
            {
                Properties.Settings.Default.LastProject = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("LastProject");
            }
        }

        /// <summary>
        /// Key of the equipment to reopen. Zero means none, and GetLastTransformer and
        /// GetAllAnalyses stop on it.
        /// </summary>
        public int LastTransformer
        {
            get { return Properties.Settings.Default.LastTransformer; }
            set
            {
                Properties.Settings.Default.LastTransformer = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("LastTransformer");
            }
        }

        /// <summary>
        /// Passed to plug-ins as Accuracy in PluginSettings.
        /// </summary>
        public int Acccuracy
        {
            get { return Properties.Settings.Default.Acccuracy; }
            set
            {
                Properties.Settings.Default.Acccuracy = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("Acccuracy");
            }
        }

        /// <summary>
        /// Passed as Accuracy to the analysis passport windows.
        /// </summary>
        public int AcccuracyPassport
        {
            get { return Properties.Settings.Default.AcccuracyPassport; }
            set
            {
                Properties.Settings.Default.AcccuracyPassport = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("AcccuracyPassport");
            }
        }

        public double BH2
        {
            get { return Properties.Settings.Default.BH2; }
            set
            {
                Properties.Settings.Default.BH2 = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("BH2");
            }
        }
        
        public double BO2
        {
            get { return Properties.Settings.Default.BO2; }
            set
            {
                Properties.Settings.Default.BO2 = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("BO2");
            }
        }

        public double BN2
        {
            get { return Properties.Settings.Default.BN2; }
            set
            {
                Properties.Settings.Default.BN2 = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("BN2");
            }
        }

        public double BCO
        {
            get { return Properties.Settings.Default.BCO; }
            set
            {
                Properties.Settings.Default.BCO = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("BCO");
            }
        }

        public double BCO2
        {
            get { return Properties.Settings.Default.BCO2; }
            set
            {
                Properties.Settings.Default.BCO2 = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("BCO2");
            }
        }

        public double BCH4
        {
            get { return Properties.Settings.Default.BCH4; }
            set
            {
                Properties.Settings.Default.BCH4 = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("BCH4");
            }
        }

        public double BC2H2
        {
            get { return Properties.Settings.Default.BC2H2; }
            set
            {
                Properties.Settings.Default.BC2H2 = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("BC2H2");
            }
        }

        public double BC2H4
        {
            get { return Properties.Settings.Default.BC2H4; }
            set
            {
                Properties.Settings.Default.BC2H4 = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("BC2H4");
            }
        }

        public double BC2H6
        {
            get { return Properties.Settings.Default.BC2H6; }
            set
            {
                Properties.Settings.Default.BC2H6 = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("BC2H6");
            }
        }

        public bool IEEE
        {
            get { return Properties.Settings.Default.IEEE; }
            set
            {
                Properties.Settings.Default.IEEE = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("IEEE");
            }
        }

        /// <summary>
        /// Changing this option reruns the current plug-in before notifying, so results reflect it
        /// at once.
        /// </summary>
        public bool RecommendedOneAndHalf
        {
            get { return Properties.Settings.Default.RecommendedOneAndHalf; }
            set
            {
                Properties.Settings.Default.RecommendedOneAndHalf = value;
                Properties.Settings.Default.Save();
                PluginRun();
                OnPropertyChanged("RecommendedOneAndHalf");
            }
        }

        /// <summary>
        /// Saved, then the current plug-in is rerun before the view is notified.
        /// </summary>
        public bool ShowNotAnalysedComponent
        {
            get { return Properties.Settings.Default.ShowNotAnalysedComponent; }
            set
            {
                Properties.Settings.Default.ShowNotAnalysedComponent = value;
                Properties.Settings.Default.Save();
                PluginRun();
                OnPropertyChanged("ShowNotAnalysedComponent");
            }
        }

        /// <summary>
        /// Saved, then the current plug-in is rerun before the view is notified.
        /// </summary>
        public bool ShowMainGasDefectWithoutExceeding
        {
            get { return Properties.Settings.Default.ShowMainGasDefectWithoutExceeding; }
            set
            {
                Properties.Settings.Default.ShowMainGasDefectWithoutExceeding = value;
                Properties.Settings.Default.Save();
                PluginRun();
                OnPropertyChanged("ShowMainGasDefectWithoutExceeding");
            }
        }

        public bool VerifiedVisibility
        {
            get { return Properties.Settings.Default.VerifiedVisibility; }
            set
            {
                Properties.Settings.Default.VerifiedVisibility = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("VerifiedVisibility");
            }
        }
        
        /// <summary>
        /// Compared first, so setting the same unit again neither saves nor reruns the plug-in.
        /// </summary>
        public ConcentrationUnit UnitConcentrationForTransformer
        {
            get { return Properties.Settings.Default.UnitConcentrationForTransformer; }
            set
            {
                if (Properties.Settings.Default.UnitConcentrationForTransformer != value)
                {
                    Properties.Settings.Default.UnitConcentrationForTransformer = value;
                    Properties.Settings.Default.Save();
                    PluginRun();
                    OnPropertyChanged("UnitConcentrationForTransformer");
                }
            }
        }

        /// <summary>
        /// Same pattern for enter devices: the value is passed to plug-ins, and only a real change
        /// saves and reruns.
        /// </summary>
        public ConcentrationUnit UnitConcentrationForEnter
        {
            get { return Properties.Settings.Default.UnitConcentrationForEnter; }
            set
            {
                if (Properties.Settings.Default.UnitConcentrationForEnter != value)
                {
                    Properties.Settings.Default.UnitConcentrationForEnter = value;
                    Properties.Settings.Default.Save();
                    PluginRun();
                    OnPropertyChanged("UnitConcentrationForEnter");
                }
            }
        }

        /// <summary>
        /// Saved only when the value actually changes.
        /// </summary>
        public bool UseOtherLimitValues
        {
            get { return Properties.Settings.Default.UseOtherLimitValues; }
            set
            {
                if (Properties.Settings.Default.UseOtherLimitValues != value)
                {
                    Properties.Settings.Default.UseOtherLimitValues = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("UseOtherLimitValues");
                }
            }
        }
        
        /// <summary>
        /// Saved only when the value actually changes.
        /// </summary>
        public bool IsRoundToIntDay
        {
            get { return Properties.Settings.Default.IsRoundToIntDay; }
            set
            {
                if (Properties.Settings.Default.IsRoundToIntDay != value)
                {
                    Properties.Settings.Default.IsRoundToIntDay = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("IsRoundToIntDay");
                }
            }
        }

        /// <summary>
        /// ReportPluginCheckChanged runs before the new value is stored and uses the argument, not
        /// the saved setting.
        /// </summary>
        public ReportPlugin SelectedReportPlugin
        {
            get { return Properties.Settings.Default.SelectedReportPlugin; }
            set
            {
                if (Properties.Settings.Default.SelectedReportPlugin != value)
                {
                    ReportPluginCheckChanged(value);
                    Properties.Settings.Default.SelectedReportPlugin = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("SelectedReportPlugin");
                }
            }
        }

        /// <summary>
        /// Reads appSettings directly. A missing key makes the indexer return null and the Value
        /// access throw.
        /// </summary>
        public string PpmUnits => _config.AppSettings.Settings["PpmUnits"].Value;
        public string PercentVolumeUnits => _config.AppSettings.Settings["PercentVolumeUnits"].Value;
        // ReSharper disable once InconsistentNaming
        public string ElementH2
        {
            get { return _config.AppSettings.Settings["ElementH2"].Value; }
            set
            {
                _config.AppSettings.Settings["ElementH2"].Value = value;
                _config.Save(ConfigurationSaveMode.Modified);
                OnPropertyChanged("ElementH2");
            }
        }

        public string ElementO2
        {
            get { return _config.AppSettings.Settings["ElementO2"].Value; }
            set
            {
                _config.AppSettings.Settings["ElementO2"].Value = value;
                _config.Save(ConfigurationSaveMode.Modified);
                OnPropertyChanged("ElementO2");
            }
        }

        public string ElementN2
        {
            get { return _config.AppSettings.Settings["ElementN2"].Value; }
            set
            {
                _config.AppSettings.Settings["ElementN2"].Value = value;
                _config.Save(ConfigurationSaveMode.Modified);
                OnPropertyChanged("ElementN2");
            }
        }

        public string ElementCO
        {
            get { return _config.AppSettings.Settings["ElementCO"].Value; }
            set
            {
                _config.AppSettings.Settings["ElementCO"].Value = value;
                _config.Save(ConfigurationSaveMode.Modified);
                OnPropertyChanged("ElementCO");
            }
        }

        public string ElementCO2
        {
            get { return _config.AppSettings.Settings["ElementCO2"].Value; }
            set
            {
                _config.AppSettings.Settings["ElementCO2"].Value = value;
                _config.Save(ConfigurationSaveMode.Modified);
                OnPropertyChanged("ElementCO2");
            }
        }

        public string ElementCH4
        {
            get { return _config.AppSettings.Settings["ElementCH4"].Value; }
            set
            {
                _config.AppSettings.Settings["ElementCH4"].Value = value;
                _config.Save(ConfigurationSaveMode.Modified);
                OnPropertyChanged("ElementCH4");
            }
        }
        
        public string ElementC2H2
        {
            get { return _config.AppSettings.Settings["ElementC2H2"].Value; }
            set
            {
                _config.AppSettings.Settings["ElementC2H2"].Value = value;
                _config.Save(ConfigurationSaveMode.Modified);
                OnPropertyChanged("ElementC2H2");
            }
        }

        public string ElementC2H4
        {
            get { return _config.AppSettings.Settings["ElementC2H4"].Value; }
            set
            {
                _config.AppSettings.Settings["ElementC2H4"].Value = value;
                _config.Save(ConfigurationSaveMode.Modified);
                OnPropertyChanged("ElementC2H4");
            }
        }

        public string ElementC2H6
        {
            get { return _config.AppSettings.Settings["ElementC2H6"].Value; }
            set
            {
                _config.AppSettings.Settings["ElementC2H6"].Value = value;
                _config.Save(ConfigurationSaveMode.Modified);
                OnPropertyChanged("ElementC2H6");
            }
        }

        public string ElementH2O
        {
            get { return _config.AppSettings.Settings["ElementH2O"].Value; }
            set
            {
                _config.AppSettings.Settings["ElementH2O"].Value = value;
                _config.Save(ConfigurationSaveMode.Modified);
                OnPropertyChanged("ElementH2O");
            }
        }

        /// <summary>
        /// Synonym list for Ionol peaks. The synonym dictionary commands edit this setting through
        /// the same "Element" + component key.
        /// </summary>
        public string ElementIonol
        {
            get { return _config.AppSettings.Settings["ElementIonol"].Value; }
            set
            {
                _config.AppSettings.Settings["ElementIonol"].Value = value;
                _config.Save(ConfigurationSaveMode.Modified);
                OnPropertyChanged("ElementIonol");
            }
        }

        /// <summary>
        /// Main database file. It is checked by Connect, renamed by restore and first-start
        /// handling, and its folder holds the daily dumps.
        /// </summary>
        private string EnergeticDbPath { get; set; }

        private string _conclusionOfDate;
        /// <summary>
        /// Heading text set by the DefectTransform setter.
        /// </summary>
        public string ConclusionOfDate
        {
            get { return _conclusionOfDate; }
            set
            {
                _conclusionOfDate = value;
                OnPropertyChanged("ConclusionOfDate");
            }
        }

        /// <summary>
        /// Appends the executing assembly's file version to the localized title.
        /// </summary>
        private string GetTitle()
        {
            var productVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            return $"{Properties.Resources.EnergyTitle} - {productVersion}";
        }

        private string _titleName;
        public string TitleName
        {
            get { return _titleName; }
            set
            {
                _titleName = value;
                OnPropertyChanged("TitleName");
            }
        }        

        /// <summary>
        /// Read only by MdbToDbConverter. False means converting an existing database, true means
        /// creating a new one.
        /// </summary>
        private bool _createNewDb;
        private string _oldBasePath;
        /// <summary>
        /// Path of the old .mdb database, built by GetEnergy2Base from the old install folder.
        /// </summary>
        public string OldBasePath
        {
            get { return _oldBasePath; }
            set
            {
                _oldBasePath = value;
                OnPropertyChanged("OldBasePath");
            }
        }

        private ObservableCollection<TreeNode> _treeItemsList;
        /// <summary>
        /// Holds the single root node built by GetBase. GetLastTransformer and CollapseAllTreeNode
        /// walk it by level.
        /// </summary>
        public ObservableCollection<TreeNode> TreeItemsList
        {
            get { return _treeItemsList; }
            set
            {
                _treeItemsList = value;
                OnPropertyChanged("TreeItemsList");
            }
        }

        private TreeNode _selectedTreeNode;
        /// <summary>
        /// Setting a node loads its equipment and analyses through GetDataFromSelectedNode before
        /// the view is notified.
        /// </summary>
        public TreeNode SelectedTreeNode
        {
            get { return _selectedTreeNode; }
            set
            {
                _selectedTreeNode = value;
                GetDataFromSelectedNode();
                OnPropertyChanged("SelectedTreeNode");
            }
        }

        /// <summary>
        /// Node added by AddItem for unsaved new equipment. TabSelectionChanged removes it when the
        /// user discards the addition.
        /// </summary>
        public TreeNode AddedTreeNode { get; set; }

        /// <summary>
        /// Roots of the settings tree built by GetSetupTree. Callers clear it before rebuilding.
        /// </summary>
        private ObservableCollection<TreeNode> _treeSetupItems;
        public ObservableCollection<TreeNode> TreeSetupItems
        {
            get { return _treeSetupItems; }
            set
            {
                _treeSetupItems = value;
                OnPropertyChanged("TreeSetupItems");
            }
        }

        private TreeNode _selectedSetupNode;
        /// <summary>
        /// Selecting a setup node picks the settings page and the limit table through GetSetupData.
        /// </summary>
        public TreeNode SelectedSetupNode
        {
            get { return _selectedSetupNode; }
            set
            {
                _selectedSetupNode = value;
                GetSetupData();
                OnPropertyChanged("SelectedSetupNode");
            }
        }

        private int _selectedSetupIndex;
        /// <summary>
        /// Index of the settings page to show. GetSetupData sets it from the node name.
        /// </summary>
        public int SelectedSetupIndex
        {
            get { return _selectedSetupIndex;}
            set { _selectedSetupIndex = value; OnPropertyChanged("SelectedSetupIndex");}
        }

        private ObservableCollection<SetupTable> _setupTables;
        /// <summary>
        /// All limit tables, reloaded on every GetSetupData call. The selected table is matched
        /// from this list by name and Guarantee code.
        /// </summary>
        public ObservableCollection<SetupTable> SetupTables
        {
            get { return _setupTables; }
            set
            {
                _setupTables = value;
                OnPropertyChanged("SetupTables");
            }
        }

        private SetupTable _selectedSetupTable;
        public SetupTable SelectedSetupTable
        {
            get { return _selectedSetupTable; }
            set
            {
                _selectedSetupTable = value;
                OnPropertyChanged("SelectedSetupTable");
            }
        }

        private VoltageClass _selectedVoltageClass;
        public VoltageClass SelectedVoltageClass
        {
            get { return _selectedVoltageClass; }
            set
            {
                _selectedVoltageClass = value;
                OnPropertyChanged("SelectedVoltageClass");
            }
        }

        /// <summary>
        /// Database access shared by every method here. It is created once and reopened by Connect.
        /// </summary>
        public EnergyConnection Connection { get; private set; }
        private ObservableCollection<Transformer> _transformers;

        public ObservableCollection<Transformer> Transformers
        {
            get { return _transformers; }
            set {
                _transformers = value;
                OnPropertyChanged("Transformers");
            }
        }

        private Transformer _selectedTransformer;

        /// <summary>
        /// Only a different instance counts as a change. Selecting new equipment reloads the
        /// header, the title and the analyses.
        /// </summary>
        public Transformer SelectedTransformer
        {
            get { return _selectedTransformer; }
            set
            {
                if (_selectedTransformer != value)
                {
                    _selectedTransformer = value;
                    SelectedTransformerChanged();
                    OnPropertyChanged("SelectedTransformer");
                }
            }
        }

        /// <summary>
        /// Key 0 means no stored equipment. The method then leaves LastTransformer, the title and
        /// the analyses untouched.
        /// </summary>
        private void SelectedTransformerChanged()
        {
            if (SelectedTransformer.Key == 0)
            {
                return;
            }

            GraphicalConclusion = string.Empty;
            ImageGraphical = string.Empty;

            // Saved to settings, so the next start reopens this equipment.
            LastTransformer = SelectedTransformer.Key;
            // The IsTransform setter runs HeaderChanged, which reloads the capacity, oil
            // protection and voltage class lists for the device type.
            IsTransform = SelectedTransformer.DeviceType == DeviceType.Transformer;

            TitleName = GetTitle() + string.Format(Properties.Resources.EnergyViewModel_SelectedTransformerChanged_Title, SelectedTransformer.Station, SelectedTransformer.Place, SelectedTransformer.TransformerName);

            GraphicalConclusion = null;
            ImageGraphical = null;

            // With update true, the two newest analyses start out checked.
            GetAllAnalyses(true);
        }

        private string _defectsIds;
        /// <summary>
        /// Text of the defect key numbers shown by ShowDefectsIds.
        /// </summary>
        public string DefectsIds
        {
            get { return _defectsIds; }
            set
            {
                _defectsIds = value;
                OnPropertyChanged("DefectsIds");
            }
        }

        private ObservableCollection<Analyse> _analyses;
        /// <summary>
        /// Analyses of the selected equipment, sorted by date. At level 4 only those from the
        /// selected sampling place are kept.
        /// </summary>
        public ObservableCollection<Analyse> Analyses
        {
            get { return _analyses; }
            set
            {
                _analyses = value;
                OnPropertyChanged("Analyses");
            }
        }

        private Analyse _selectedAnalyse;

        /// <summary>
        /// Null is ignored, so clearing the selection in a view keeps the last analysis. A real
        /// selection stores its key and reruns the plug-in.
        /// </summary>
        public Analyse SelectedAnalyse
        {
            get { return _selectedAnalyse; }
            set
            {
                if (value != null)
                {
                    _selectedAnalyse = value;

                    // Stores the analysis Key, not a list position.
                    LastSelectedAnalyseIndex = _selectedAnalyse.Key;
                    PluginRun();
                    OnPropertyChanged("SelectedAnalyse");
                }
            }
        }

        private bool _isTransform;

        /// <summary>
        /// True for a transformer, false for an enter. Every assignment refreshes headers and
        /// lists, even when the value stays the same.
        /// </summary>
        public bool IsTransform
        {
            get { return _isTransform; }
            set
            {
                _isTransform = value;
                HeaderChanged();
                OnPropertyChanged("IsTransform");
            }
        }

        /// <summary>
        /// Switches labels and lookup lists between transformer and enter wording. Errors, for
        /// example when Connection or the lists are not ready, are only logged.
        /// </summary>
        private void HeaderChanged()
        {
            try
            {
                HeaderTab = IsTransform ? Properties.Resources.EnergyViewModel_HeaderChanged_PassportTransformer : Properties.Resources.EnergyViewModel_HeaderChanged_PassportEnter;
                TextCapacity = IsTransform ? Properties.Resources.EnergyViewModel_EnergyViewModel_Capacity : Properties.Resources.EnergyViewModel_HeaderChanged_Phase;
                TextOilTypeProtection = IsTransform ? Properties.Resources.Ui_OilTypeProtection : Properties.Resources.Ui_EnterType;
                GetVoltageClassList();
                var newCapacityList =
                    Connection.GetStringCollection("SELECT * FROM TransformerCapacity;", "TransformerCapacity");
                CapacityList.Clear();
                // Whole-number capacities belong to transformers and other entries to enters. For
                // example, "1000" is kept only when IsTransform is true, and a non-numeric entry
                // only when it is false.
                foreach (var capacity in newCapacityList)
                {
                    int capacityIsTransform;
                    var parseResult = int.TryParse(capacity, out capacityIsTransform);
                    if (parseResult && IsTransform)
                    {
                        CapacityList.Add(capacity);
                    }

                    if (!parseResult && !IsTransform)
                    {
                        CapacityList.Add(capacity);
                    }
                }

                var newOilProtectType =
                    Connection.GetStringCollection("SELECT * FROM OilProtectionType;", "OilProtectionType");
                OilProtectTypeList.Clear();
                // Entries containing "ввод" are kept for enters, and all other entries for
                // transformers.
                foreach (var type in newOilProtectType)
                {
                    if (!IsTransform && type.Contains("ввод"))
                    {
                        OilProtectTypeList.Add(type);
                    }

                    if (IsTransform && !type.Contains("ввод"))
                    {
                        OilProtectTypeList.Add(type);
                    }
                }

                // Ratio headers are inverted for enters; for example, "CH4/H2" becomes "H2/CH4".
                AttitudeHeaderC2H4DivC2H6 = IsTransform ? "C2H4/C2H6" : "C2H6/C2H4";
                AttitudeHeaderCH4DivH2 = IsTransform ? "CH4/H2" : "H2/CH4";
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Заполнение списка классов напряжений для списка фильтрации объектов дерева
        /// </summary>
        private void GetVoltageClassList()
        {
            // The Transformer column is 0 for transformer classes and 1 for enter classes. Classes
            // whose name contains "IEEE" are left out of this list.
            VoltageClassList.Clear();
            var voltageClasses =
                Connection.GetStringCollection(
                    "SELECT * FROM VoltageClass WHERE Transformer=" + (IsTransform ? 0 : 1) + ";", "VoltageClass");
            foreach (var voltageClass in voltageClasses)
            {
                if (!voltageClass.Contains("IEEE"))
                {
                    VoltageClassList.Add(voltageClass);
                }
            }
        }

        private string _headerTab;

        public string HeaderTab
        {
            get { return _headerTab; }
            set
            {
                _headerTab = value;
                OnPropertyChanged("HeaderTab");
            }
        }

        private string _textCapacity;

        public string TextCapacity
        {
            get { return _textCapacity; }
            set
            {
                _textCapacity = value;
                OnPropertyChanged("TextCapacity");
            }
        }

        private string _textOilTypeProtection;

        public string TextOilTypeProtection
        {
            get { return _textOilTypeProtection; }
            set
            {
                _textOilTypeProtection = value;
                OnPropertyChanged("TextOilTypeProtection");
            }
        }

        private int _selectedTopTab;
        /// <summary>
        /// Keeps the previous tab index before the change, so TabSelectionChanged can tell that the
        /// user is leaving tab 1 (the passport).
        /// </summary>
        public int SelectedTopTab
        {
            get { return _selectedTopTab; }
            set
            {
                _lastSelectedTab = SelectedTopTab;

                _selectedTopTab = value;
                OnPropertyChanged("SelectedTopTab");
            }
        }

        private bool _isEnabledTree;

        /// <summary>
        /// False while new equipment is being entered, so the tree cannot change selection until
        /// the data is saved or discarded.
        /// </summary>
        public bool IsEnabledTree
        {
            get { return _isEnabledTree; }
            set
            {
                _isEnabledTree = value;
                OnPropertyChanged("IsEnabledTree");
            }
        }

        /// <summary>
        /// True between AddItem creating new equipment and SaveTransformerData inserting it.
        /// TabSelectionChanged clears it when the user discards the addition.
        /// </summary>
        private bool _addingTransform;
        /// <summary>
        /// Name typed for the new equipment, used by the insert in SaveTransformerData.
        /// </summary>
        private string _nameTransform;
        private int _lastSelectedTab;

        /// <summary>
        /// Returns the tab to show. 1 keeps the user on the unsaved passport; 0 means the addition
        /// was discarded, and the view moves to tab 0 rather than the tab clicked.
        /// </summary>
        private int TabSelectionChanged()
        {
            if (_addingTransform && _lastSelectedTab == 1 && _selectedTopTab != 1)
            {
                if (MessageBox.Show(Properties.Resources.EnergyViewModel_TabSelectionChanged_EquipmentNotSave,
                        Properties.Resources.EnergyViewModel_TabSelectionChanged_Warning, MessageBoxButton.YesNo,
                        MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    _addingTransform = false;
                    IsEnabledTree = true;
                    // Removes the unsaved node from the tree, then drops the placeholder
                    // equipment.
                    SelectedTreeNode.Children.Remove(AddedTreeNode);
                    SelectedTransformer = new Transformer();
                    return 0;
                }

                return 1;
            }

            return 0;
        }

        public ICommand TabSelectionChangedCommand { get; set; }

        /// <summary>
        /// Acts only when leaving tab 1 during an addition. The result is written back through
        /// SelectedTopTab, which records tab 1 as the last tab again.
        /// </summary>
        public void TabSelectionChanged(object value)
        {
            if (_lastSelectedTab == 1 && _addingTransform && _selectedTopTab != 1)
            {
                SelectedTopTab = TabSelectionChanged();
            }
        }

        private Analyse _lastCheckedAnalyse;

        /// <summary>
        /// The analysis that stays checked when AnalyseChecked checks another one.
        /// </summary>
        public Analyse LastCheckedAnalyse
        {
            get { return _lastCheckedAnalyse; }
            set
            {
                _lastCheckedAnalyse = value;
                OnPropertyChanged("LastCheckedAnalyse");
            }
        }

        private ObservableCollection<CalculationAnalyse> _calculationAnalysesCollection;
        /// <summary>
        /// Calculated rows from the latest plug-in run. They also go into the report payload.
        /// </summary>
        public ObservableCollection<CalculationAnalyse> CalculationAnalysesCollection
        {
            get { return _calculationAnalysesCollection; }
            set
            {
                _calculationAnalysesCollection = value;
                OnPropertyChanged("CalculationAnalysesCollection");
            }
        }

        private ObservableCollection<Attitude> _attitudeGas;

        public ObservableCollection<Attitude> AttitudeGas
        {
            get { return _attitudeGas; }
            set
            {
                _attitudeGas = value;
                OnPropertyChanged("AttitudeGas");
            }
        }

        private bool _rowVisibility;

        public bool RowVisibility
        {
            get { return _rowVisibility; }
            set
            {
                _rowVisibility = value;
                OnPropertyChanged("RowVisibility");
            }
        }

        private bool _freeVisibility;

        public bool FreeVisibility
        {
            get { return _freeVisibility; }
            set
            {
                _freeVisibility = value;
                OnPropertyChanged("FreeVisibility");
            }
        }

        private string _absValueHeaderOne;

        /// <summary>
        /// Header strings included in the report payload by MakeFastReport.
        /// </summary>
        public string AbsValueHeaderOne
        {
            get { return _absValueHeaderOne; }
            set
            {
                _absValueHeaderOne = value;
                OnPropertyChanged("AbsValueHeaderOne");
            }
        }

        private string _absValueHeaderTwo;

        public string AbsValueHeaderTwo
        {
            get { return _absValueHeaderTwo; }
            set
            {
                _absValueHeaderTwo = value;
                OnPropertyChanged("AbsValueHeaderTwo");
            }
        }

        private string _attitudeHeaderCH4DivH2;

        public string AttitudeHeaderCH4DivH2
        {
            get { return _attitudeHeaderCH4DivH2; }
            set
            {
                _attitudeHeaderCH4DivH2 = value;
                OnPropertyChanged("AttitudeHeaderCH4DivH2");
            }
        }

        private string _attitudeHeaderC2H4DivC2H6;

        public string AttitudeHeaderC2H4DivC2H6
        {
            get { return _attitudeHeaderC2H4DivC2H6; }
            set
            {
                _attitudeHeaderC2H4DivC2H6 = value;
                OnPropertyChanged("AttitudeHeaderC2H4DivC2H6");
            }
        }

        private string _defectTransform;
        /// <summary>
        /// Setting the defect text also rebuilds the "conclusion of" heading from the date of the
        /// last checked analysis, parsed with the Russian culture and shown as a short date.
        /// Without a checked analysis, the date is left off.
        /// </summary>
        public string DefectTransform
        {
            get { return _defectTransform; }
            set
            {
                _defectTransform = value;
                Analyse checkedAnalyse = null;
                foreach (var analyse in Analyses.Where(analyse => analyse.IsChecked))
                {
                    checkedAnalyse = analyse;
                }

                if (checkedAnalyse != null)
                {
                    ConclusionOfDate = Properties.Resources.Ui_ConclusionOf + @" " + DateTime.Parse(checkedAnalyse.AnalyseDate, _culture).ToShortDateString();
                }
                else
                {
                    ConclusionOfDate = Properties.Resources.Ui_ConclusionOf;
                }
                OnPropertyChanged("DefectTransform");
            }
        }

        private bool _plusIsEnabled;
        /// <summary>
        /// True only on level-2 setup nodes, except IEEE classes, where AddVoltageClass works.
        /// </summary>
        public bool PlusIsEnabled
        {
            get { return _plusIsEnabled; }
            set
            {
                _plusIsEnabled = value;
                OnPropertyChanged("PlusIsEnabled");
            }
        }

        private bool _minusIsEnabled;
        /// <summary>
        /// True on level-3 setup nodes, where DeleteVoltageClass works.
        /// </summary>
        public bool MinusIsEnabled
        {
            get { return _minusIsEnabled; }
            set
            {
                _minusIsEnabled = value;
                OnPropertyChanged("MinusIsEnabled");
            }
        }

        private bool _saveIsVisible;
        /// <summary>
        /// Shown for editable limit tables: level-3 nodes and IEEE classes at level 2.
        /// </summary>
        public bool SaveIsVisible
        {
            get { return _saveIsVisible; }
            set
            {
                _saveIsVisible = value;
                OnPropertyChanged("SaveIsVisible");
            }
        }

        private int _lastSelectedAnalyseIndex;
        /// <summary>
        /// Holds the key of the selected analysis, as set by the SelectedAnalyse setter.
        /// </summary>
        public int LastSelectedAnalyseIndex
        {
            get { return _lastSelectedAnalyseIndex;}
            set
            {
                _lastSelectedAnalyseIndex = value;
                OnPropertyChanged("LastSelectedAnalyseIndex");
            }
        }

        private ObservableCollection<string> _stationList;
        /// <summary>
        /// Lookup list for station names. GetBase and AddItem fill it through the field, and
        /// SaveTransformerData adds new names through Validation.
        /// </summary>
        public ObservableCollection<string> StationList
        {
            get { return _stationList; }
            set
            {
                _stationList = value;
                OnPropertyChanged("StationList");
            }
        }

        private ObservableCollection<string> _placeList;
        public ObservableCollection<string> PlaceList
        {
            get { return _placeList; }
            set
            {
                _placeList = value;
                OnPropertyChanged("PlaceList");
            }
        }

        private ObservableCollection<string> _plantList;
        public ObservableCollection<string> PlantList
        {
            get { return _plantList; }
            set
            {
                _plantList = value;
                OnPropertyChanged("PlantList");
            }
        }

        private ObservableCollection<string> _oilTypeList;
        /// <summary>
        /// Oil types from the OilType table. Validation adds a typed value that is missing.
        /// </summary>
        public ObservableCollection<string> OilTypeList
        {
            get { return _oilTypeList; }
            set
            {
                _oilTypeList = value;
                OnPropertyChanged("OilTypeList");
            }
        }

        private ObservableCollection<string> _oilProtectTypeList;
        /// <summary>
        /// HeaderChanged narrows it to enter or transformer entries. GetBase reloads it unfiltered.
        /// </summary>
        public ObservableCollection<string> OilProtectTypeList
        {
            get { return _oilProtectTypeList; }
            set
            {
                _oilProtectTypeList = value;
                OnPropertyChanged("OilProtectTypeList");
            }
        }

        private ObservableCollection<string> _capacityList;
        /// <summary>
        /// HeaderChanged narrows it to numeric or non-numeric entries. It is also passed to the
        /// analysis windows.
        /// </summary>
        public ObservableCollection<string> CapacityList
        {
            get { return _capacityList; }
            set
            {
                _capacityList = value;
                OnPropertyChanged("CapacityList");
            }
        }

        private ObservableCollection<string> _voltageClassList;
        /// <summary>
        /// GetBase assigns it through the setter for the current device type. GetVoltageClassList
        /// clears and refills the same instance without IEEE classes.
        /// </summary>
        public ObservableCollection<string> VoltageClassList
        {
            get { return _voltageClassList; }
            set
            {
                _voltageClassList = value;
                OnPropertyChanged("VoltageClassList");
            }
        }

        private ObservableCollection<string> _voltageSubclassList;
        public ObservableCollection<string> VoltageSubclassList
        {
            get { return _voltageSubclassList; }
            set
            {
                _voltageSubclassList = value;
                OnPropertyChanged("VoltageSubclassList");
            }
        }

        private ObservableCollection<string> _voltageClassSetup;
        /// <summary>
        /// Scratch list that GetSetupTree reassigns for each group of setup nodes.
        /// </summary>
        public ObservableCollection<string> VoltageClassSetup
        {
            get { return _voltageClassSetup; }
            set
            {
                _voltageClassSetup = value;
                OnPropertyChanged("VoltageClassSetup");
            }
        }

        private ObservableCollection<string> _modelList;
        public ObservableCollection<string> ModelList
        {
            get { return _modelList; }
            set
            {
                _modelList = value;
                OnPropertyChanged("ModelList");
            }
        }

        private ObservableCollection<string> _increaseFactorsList;
        public ObservableCollection<string> IncreaseFactorsList
        {
            get { return _increaseFactorsList; }
            set
            {
                _increaseFactorsList = value;
                OnPropertyChanged("IncreaseFactorsList");
            }
        }

        private ObservableCollection<string> _decreaseFactorsList;
        public ObservableCollection<string> DecreaseFactorsList
        {
            get { return _decreaseFactorsList; }
            set
            {
                _decreaseFactorsList = value;
                OnPropertyChanged("DecreaseFactorsList");
            }
        }

        private ObservableCollection<string> _operatorList;
        public ObservableCollection<string> OperatorList
        {
            get { return _operatorList; }
            set
            {
                _operatorList = value;
                OnPropertyChanged("OperatorList");
            }
        }

        private ObservableCollection<string> _operatorAnalysisList;
        public ObservableCollection<string> OperatorAnalysisList
        {
            get { return _operatorAnalysisList; }
            set
            {
                _operatorAnalysisList = value;
                OnPropertyChanged("OperatorAnalysisList");
            }
        }

        private ObservableCollection<string> _reasonsList;
        public ObservableCollection<string> ReasonsList
        {
            get { return _reasonsList; }
            set
            {
                _reasonsList = value;
                OnPropertyChanged("ReasonsList");
            }
        }

        private ObservableCollection<string> _defectTypes;
        public ObservableCollection<string> DefectTypes
        {
            get { return _defectTypes; }
            set
            {
                _defectTypes = value;
                OnPropertyChanged("DefectTypes");
            }
        }

        private ObservableCollection<string> _defectViews;
        public ObservableCollection<string> DefectViews
        {
            get { return _defectViews; }
            set
            {
                _defectViews = value;
                OnPropertyChanged("DefectViews");
            }
        }

        private ObservableCollection<string> _voltageClassesFiltration;
        /// <summary>
        /// Not filled anywhere in this class.
        /// </summary>
        public ObservableCollection<string> VoltageClassesFiltration
        {
            get { return _voltageClassesFiltration; }
            set
            {
                _voltageClassesFiltration = value;
                OnPropertyChanged("VoltageClassesFiltration");
            }
        }

        private ObservableCollection<string> _rpnTypes;
        public ObservableCollection<string> RpnTypes
        {
            get { return _rpnTypes; }
            set
            {
                _rpnTypes = value;
                OnPropertyChanged("RpnTypes");
            }
        }

        private ObservableCollection<TransformerColor> _transformerColors;
        /// <summary>
        /// Colour filter entries. GetColorFiltering takes the value of the last checked one.
        /// </summary>
        public ObservableCollection<TransformerColor> TransformerColors
        {
            get { return _transformerColors; } 
            set
            {
                _transformerColors = value;
                OnPropertyChanged("TransformerColors");
            }
        }

        /// <summary>
        /// Opens the database, upgrades its tables, then builds the tree. Both modes require the
        /// registry database file to exist; a reconnect opens DatabasePath instead of that file.
        /// </summary>
        private bool Connect(bool reconnect)
        {
            try
            {
                if (File.Exists(EnergeticDbPath))
                {
                    if (!Connection.Open(reconnect ? DatabasePath : EnergeticDbPath, false))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                // Runs before any read, so tables and columns the rest of the code queries are
                // added to older databases.
                var database = new DatabaseModificator(Connection);
                database.AddOperatorAnalysisTable();
                database.DatabaseTablesModificator();

                // Builds the unfiltered tree. Its result becomes the connection result.
                return GetBase(Properties.Resources.All, 0, "");
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Reopens the equipment stored in LastTransformer by finding its node in the tree,
        /// expanding the station and place above it, and selecting it.
        /// </summary>
        private void GetLastTransformer()
        {
            try
            {
                if (LastTransformer.Equals(0))
                {
                    return;
                }

                var select = Connection.LastSelectedTransformer(LastTransformer);

                // All three fields null is taken as "no such equipment", for example after it was
                // deleted.
                if (select.Color == null && select.Station == null && select.Place == null)
                {
                    return;
                }

                // Walks the levels below the root: station names, then place names, then the
                // equipment key. It needs the tree to have been built first.
                foreach (var stationNode in TreeItemsList[0].Children)
                {
                    if (select.Station.Equals(stationNode.Name))
                    {
                        foreach (var placeNode in stationNode.Children)
                        {
                            if (select.Place.Equals(placeNode.Name))
                            {
                                foreach (var transformerNode in placeNode.Children)
                                {
                                    if (select.Key == transformerNode.TKey)
                                    {
                                        transformerNode.IsExpanded = true;
                                        transformerNode.Parent.IsExpanded = true;
                                        transformerNode.Parent.Parent.IsExpanded = true;
                                        // Selecting the node already loads the equipment through
                                        // GetDataFromSelectedNode. The assignment after the loops
                                        // sets it again from the lookup result.
                                        SelectedTreeNode = transformerNode;
                                    }
                                }
                            }
                        }
                    }
                }
                SelectedTransformer = select;

                if (Analyses.Count > 0)
                {
                    // The newest analysis, last after the date sort, becomes selected and runs the
                    // plug-in.
                    SelectedAnalyse = Analyses.Last();
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Reloads the selected equipment's analyses in ascending date order. The update flag
        /// chooses which analyses end up checked.
        /// </summary>
        private void GetAllAnalyses(bool update)
        {
            try
            {
                if (SelectedTreeNode == null || SelectedTransformer == null || LastTransformer.Equals(0))
                {
                    return;
                }

                var newAnalyses = Connection.GetAllAnalyses(SelectedTransformer).ToList();

                // A level-4 node is a sampling place. Only analyses whose SamplingPlace equals its
                // name are kept.
                if (SelectedTreeNode.Level == 4)
                {
                    var tempList = new List<Analyse>(newAnalyses);
                    newAnalyses.Clear();
                    newAnalyses.AddRange(tempList.Where(analyse => analyse.SamplingPlace.Equals(SelectedTreeNode.Name)));
                }
                // Dates are stored as text, so they are parsed with the Russian culture for
                // sorting. A date that cannot be parsed throws, and the exception is logged.
                newAnalyses.Sort((a, b) => DateTime.Parse(a.AnalyseDate, _culture).CompareTo(DateTime.Parse(b.AnalyseDate, _culture)));

                if (!update)
                {
                    // Keeps the first and last previously checked keys. For example, checked keys
                    // [7, 12] re-check the analyses with keys 7 and 12. With nothing checked, both
                    // defaults are 0.
                    var lastCheckedAnalysesKeys =
                        Analyses.Where(a => a.IsChecked).Select(analyse => analyse.Key).ToList();

                    Analyses.Clear();
                    foreach (var analyse in newAnalyses)
                    {
                        if (analyse.Key == lastCheckedAnalysesKeys.FirstOrDefault() ||
                            analyse.Key == lastCheckedAnalysesKeys.LastOrDefault())
                        {
                            analyse.IsChecked = true;
                        }

                        Analyses.Add(analyse);
                    }
                }
                else
                {
                    Analyses.Clear();
                    // Checks the two newest analyses. With 5 analyses, indexes 3 and 4 are checked
                    // and index 3 becomes LastCheckedAnalyse. With a single analysis, only index 0
                    // is checked and LastCheckedAnalyse keeps its old value.
                    for (int analyseIndex = 0; analyseIndex < newAnalyses.Count; analyseIndex++)
                    {
                        if (analyseIndex == newAnalyses.Count - 2 || analyseIndex == newAnalyses.Count - 1)
                        {
                            newAnalyses[analyseIndex].IsChecked = true;
                            Analyses.Add(newAnalyses[analyseIndex]);
                            if (analyseIndex == newAnalyses.Count - 2)
                            {
                                LastCheckedAnalyse = newAnalyses[analyseIndex];
                            }
                        }
                        else
                        {
                            Analyses.Add(newAnalyses[analyseIndex]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// The creation date of the database file, shown in the root node name. It is empty when
        /// the file does not exist.
        /// </summary>
        private string GetCreationDateDb()
        {
            var result = string.Empty;
            var fileInfo = new FileInfo(EnergeticDbPath);
            if (fileInfo.Exists)
            {
                result = fileInfo.CreationTime.ToShortDateString();
            }
            return result;
        }

        private List<EquipmentFilter> _equipmentsList;
        /// <summary>
        /// Exactly one entry is expected to be checked. Several commands read the name of the last
        /// checked entry.
        /// </summary>
        public List<EquipmentFilter> EquipmentsList
        {
            get { return _equipmentsList;}
            set { _equipmentsList = value; OnPropertyChanged("EquipmentsList");}
        }

        private List<VoltageClassFilter> _voltageClassFilterList;
        /// <summary>
        /// Voltage classes offered as a filter. EquipmentFiltration reloads them for the chosen
        /// device type.
        /// </summary>
        public List<VoltageClassFilter> VoltageClassFilterList
        {
            get { return _voltageClassFilterList; }
            set { _voltageClassFilterList = value; OnPropertyChanged ("VoltageClassFilterList");}
        }

        /// <summary>
        /// Rebuilds the whole equipment tree under the given equipment, voltage-class and colour
        /// filters, and reloads every lookup list. Levels are 0 root, 1 station, 2 place, 3
        /// equipment and 4 sampling place.
        /// </summary>
        private bool GetBase(string equipment, int voltClassKey, string color)
        {
            // Cleared before the try block, so a failure leaves an empty tree and returns false.
            TreeItemsList.Clear();

            try
            {
                // These lists are assigned to backing fields, which raises no change notification.
                // VoltageClassList is the only one that goes through its setter.
                _stationList = Connection.GetStringCollection("SELECT DISTINCT * FROM TransformerStation;", "TransformerStation");
                _placeList = Connection.GetStringCollection("SELECT * FROM TransformerPlace;","TransformerPlace");
                _plantList = Connection.GetStringCollection("SELECT * FROM Plant;", "Plant");
                _capacityList = Connection.GetStringCollection("SELECT * FROM TransformerCapacity;", "TransformerCapacity");
                _modelList = Connection.GetStringCollection("SELECT * FROM TransformerModel;", "TransformerModel");
                _oilTypeList = Connection.GetStringCollection("SELECT * FROM OilType;", "OilType");
                _oilProtectTypeList = Connection.GetStringCollection("SELECT * FROM OilProtectionType;", "OilProtectionType");
                // Subclass names come only from setup rows with the fixed class key and Guarantee
                // codes below 7, as written in the query.
                _voltageSubclassList = Connection.GetStringCollection("SELECT VoltageSubclass.VoltageSubclassName FROM VoltageSubclass INNER JOIN SetupTable ON VoltageSubclass.VoltageSubclassKey=SetupTable.VoltageSubclassKey WHERE SetupTable.VoltageClassKey=4 AND SetupTable.Guarantee<7;", "VoltageSubclassName");
                _rpnTypes = Connection.GetStringCollection("SELECT * FROM RpnType;", "RpnType");
                VoltageClassList =
                    Connection.GetStringCollection(
                        "SELECT * FROM VoltageClass WHERE Transformer=" + (IsTransform ? 0 : 1) + ";", "VoltageClass");
                _increaseFactorsList = Connection.GetStringCollection("SELECT * FROM FactorIncrease;", "FactorIncrease");
                _decreaseFactorsList = Connection.GetStringCollection("SELECT * FROM FactorDecrease;", "FactorDecrease");
                _operatorList = Connection.GetStringCollection("SELECT DISTINCT * FROM SamplingOperator;", "SamplingOperator");
                _operatorAnalysisList = Connection.GetStringCollection("SELECT DISTINCT * FROM OperatorAnalysis;", "OperatorAnalysis");
                _reasonsList = Connection.GetStringCollection("SELECT DISTINCT * FROM SamplingReason", "SamplingReason");
                _defectTypes = Connection.GetStringCollection("SELECT * FROM Defects", "NameDefect");
                _defectViews = Connection.GetStringCollection("SELECT * FROM ViewDefects", "NameViewDefect");
                _transformerColors = Connection.GetTransformerColors();

                // The root node shows the database creation date. It stays expanded and bold.
                var root = new TreeNode(null)
                {
                    Name = Properties.Resources.EnergyViewModel_GetBase_База_создана + GetCreationDateDb(),
                    Level = 0,
                    IsExpanded = true,
                    Color = "Black",
                    IsBoldFont = true
                };

                // The filter arguments go to the query builders at each level. Stations and places
                // are ordered by name in memory.
                var stations =
                    new List<Station>(
                        Connection.GetStations(GetQueryForFiltering.GetStationsQuery(equipment, voltClassKey, color)).OrderBy(s => s.StationName));
                foreach (var station in stations)
                {
                    var stationNode = new TreeNode(root)
                    {
                        Name = station.StationName,
                        TKey = station.StationKey,
                        Level = root.Level + 1,
                        Color = "Black"
                    };

                    var places =
                        new List<Place>(
                            Connection.GetPlaces(GetQueryForFiltering.GetPlacesQuery(equipment, station.StationName,
                                voltClassKey, color)).OrderBy(p => p.PlaceName));
                    foreach (var place in places)
                    {
                        var placeNode = new TreeNode(stationNode)
                        {
                            Name = place.PlaceName,
                            TKey = place.PlaceKey,
                            Level = stationNode.Level + 1,
                            Color = "Black",
                            IsExpanded = false
                        };

                        // Each tuple is (name, colour, key), taken from TransformerName,
                        // FrequentlyControlled and TransformerKey. The colour column becomes the
                        // node colour.
                        var equipmentsAndColors =
                            new List<Tuple<string, string, int>>(
                                Connection.GetTransformersAndColor(
                                    GetQueryForFiltering.GetEquipmentsQuery(equipment, station.StationName,
                                        place.PlaceName, voltClassKey, color), "TransformerPassportTable.TransformerName",
                                    "TransformerPassportTable.FrequentlyControlled", "TransformerPassportTable.TransformerKey"));
                        // Ordinal sort, so names are ordered by character codes, not by culture
                        // rules.
                        equipmentsAndColors.Sort((a, b) => string.Compare(a.Item1, b.Item1, StringComparison.Ordinal));

                        foreach (var transformer in equipmentsAndColors)
                        {
                            var transformerNode = new TreeNode(placeNode)
                            {
                                Name = transformer.Item1,
                                Level = placeNode.Level + 1,
                                Color = transformer.Item2,
                                TKey = transformer.Item3,
                                IsExpanded = false
                            };

                            placeNode.Children.Add(transformerNode);

                            // Sampling places are the distinct values found on that equipment's
                            // analyses, matched by equipment name through the join.
                            var samplePlaces =
                                Connection.GetStringCollection(
                                    "SELECT DISTINCT AnalysPassportTable.SamplingPlace FROM AnalysPassportTable INNER JOIN TransformerPassportTable ON AnalysPassportTable.TransformerKey = TransformerPassportTable.TransformerKey WHERE TransformerPassportTable.TransformerName = '" +
                                    SqlText(transformer.Item1) + "'", "SamplingPlace");

                            if (samplePlaces.Count > 0)
                            {
                                foreach (var samplePlace in samplePlaces)
                                {
                                    var placeTransformerNode = new TreeNode(transformerNode)
                                    {
                                        Name = samplePlace,
                                        Level = transformerNode.Level + 1,
                                        Color = "Black",
                                        IsExpanded = false
                                    };

                                    transformerNode.Children.Add(placeTransformerNode);
                                }
                            }
                        }
                        stationNode.Children.Add(placeNode);
                    }
                    root.Children.Add(stationNode);
                }
                TreeItemsList.Add(root);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
                return false;
            }
        }

        public ICommand CollapseAllTreeNodeCommand { get; set; }

        /// <summary>
        /// Collapses station, place and equipment nodes. The root and sampling-place nodes keep
        /// their state.
        /// </summary>
        public void CollapseAllTreeNode()
        {
            foreach (var treeNode in TreeItemsList)
            {
                foreach (var stationNode in treeNode.Children)
                {
                    foreach (var placeNode in stationNode.Children)
                    {
                        foreach (var transformerNode in placeNode.Children)
                        {
                            transformerNode.IsExpanded = false;
                        }

                        placeNode.IsExpanded = false;
                    }
                    stationNode.IsExpanded = false;
                }
            }
        }

        public ICommand ShowDefectsIdsCommand { get; set; }

        /// <summary>
        /// The sender is an int, and 0 means nothing to show. Otherwise the five raw defect keys of
        /// the selected equipment are shown in a message box.
        /// </summary>
        public void ShowDefectsIds(object sender)
        {
            if (((int)sender).Equals(0))
            {
                return;
            }

            DefectsIds = "Вид: " + SelectedTransformer.ViewDefect +
                         ";\nХарактер: " + SelectedTransformer.KeyDefect +
                         ";\nУточнение: " + SelectedTransformer.ElaborationDefect +
                         ";\nПо основным и характерным: " + SelectedTransformer.MainGasDefect +
                         ";\nПо отн. скорости нарастания: " + SelectedTransformer.RelativeSpeedDefect;
            MessageBox.Show(DefectsIds, "Идентификаторы дефектов");
        }

        public ICommand EquipmentFiltrationCommand { get; set; }

        /// <summary>
        /// The clicked menu header becomes the only checked equipment filter. Then the
        /// voltage-class filter list for that device type is loaded, and the tree is rebuilt with
        /// no class filter and the current colour filter.
        /// </summary>
        public void EquipmentFiltration(object sender)
        {
            try
            {
                if (sender == null || sender.GetType() != typeof(MenuItem))
                {
                    return;
                }

                var header = ((MenuItem)sender).Header.ToString();

                foreach (var filter in EquipmentsList)
                {
                    // Compares with the localized names, so the headers must match the names in
                    // EquipmentsList exactly.
                    filter.IsChecked = filter.Name.Equals(header);
                }

                if (header.Equals(Properties.Resources.All))
                {
                    VoltageClassFilterList = Connection.GetVoltageClassForFilter(2).ToList();
                }
                else if (header.Equals(Properties.Resources.Transformer))
                {
                    VoltageClassFilterList = Connection.GetVoltageClassForFilter(0).ToList();
                }
                else if (header.Equals(Properties.Resources.Enter))
                {
                    VoltageClassFilterList = Connection.GetVoltageClassForFilter(1).ToList();
                }

                // Rebuilding replaces all nodes, so the previously selected equipment is located
                // again afterwards.
                GetBase(header, 0, GetColorFiltering());
                GetLastTransformer();
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        public ICommand VoltageClassFiltrationCommand { get; set; }

        /// <summary>
        /// Filters the tree by the clicked voltage class, keeping the current equipment and colour
        /// filters.
        /// </summary>
        public void VoltageClassFiltration(object sender)
        {
            if (sender == null || sender.GetType() != typeof(MenuItem))
            {
                return;
            }

            var voltClassName = ((MenuItem)sender).Header.ToString();
            var equipment = string.Empty;

            foreach (var filter in EquipmentsList)
            {
                if (filter.IsChecked)
                {
                    equipment = filter.Name;
                }
            }

            var key = 0;

            // Only an entry that matches the header and is checked gives its key. Every other
            // entry is unchecked. When the clicked entry is unchecked, key stays 0 and the class
            // filter is cleared.
            foreach (var filter in VoltageClassFilterList)
            {
                if (filter.Name.Equals(voltClassName) && filter.IsChecked)
                {
                    key = filter.Key;
                }
                else
                {
                    filter.IsChecked = false;
                }
            }

            GetBase(equipment, key, GetColorFiltering());
            GetLastTransformer();
        }

        public ICommand ChangeEquipmentColorCommand { get; set; }

        /// <summary>
        /// Lets the user pick a colour for an equipment node (level 3 only). The colour name is
        /// stored in the FrequentlyControlled column, which GetBase later reads back as the node
        /// colour.
        /// </summary>
        public void ChangeEquipmentColor(object sender)
        {
            var selectNode = (TreeNode)((MenuItem)sender).DataContext;
            if (selectNode.Level != 3)
            {
                return;
            }
            var colorDlg = new System.Windows.Forms.ColorDialog
            {
                AllowFullOpen = false, 
                ShowHelp = true
            };

            if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Color.Name is stored as text, and the node is recoloured right away without a
                // rebuild.
                var selectColor = colorDlg.Color.Name;

                selectNode.Color = selectColor;

                var queryColor = "UPDATE TransformerPassportTable SET FrequentlyControlled='" + selectColor + "' WHERE TransformerKey=" + selectNode.TKey + ";";
                Connection.NonExecuteQuery(queryColor);
            }
        }

        public ICommand RenameItemInTreeCommand { get; set; }

        /// <summary>
        /// Renames a station, place or equipment after asking for the new name. The tree is then
        /// rebuilt with the "All" equipment filter, ignoring the current equipment filter.
        /// </summary>
        public void RenameItemInTree(object sender)
        {
            try
            {
                if (sender == null || sender.GetType() != typeof(MenuItem))
                {
                    return;
                }
                    
                var returnValue = ((MenuItem)sender).DataContext;
                var sourceNode = (TreeNode)returnValue;

                var levelNode = sourceNode.Level;
                string newName;

                if (InputWindow.TextBoxInputShow(Properties.Resources.Ui_Rename + "?", out newName))
                {
                    var query = string.Empty;
                    switch (levelNode)
                    {
                        case 1:
                            // Stations are found by their current name, so GetIdByName resolves
                            // the key from sourceNode.Name.
                            query = "UPDATE TransformerStation SET TransformerStation='" + SqlText(newName) + "' WHERE TransformerStationKey=" +
                                           Connection.GetIdByName("TransformerStation", "TransformerStation", sourceNode.Name,
                                               "TransformerStationKey") + ";";
                            break;
                        case 2:
                            // The place key is found by the place's name. The EXISTS clause only
                            // requires the parent station to exist.
                            query = "UPDATE TransformerPlace SET TransformerPlace='" + SqlText(newName) + "' WHERE EXISTS(SELECT * FROM TransformerStation WHERE TransformerStation.TransformerStationKey=" +
                            Connection.GetIdByName("TransformerStation", "TransformerStation", sourceNode.Parent.Name,
                                "TransformerStationKey") + ")  AND TransformerPlaceKey=" +
                            Connection.GetIdByName("TransformerPlace", "TransformerPlace", sourceNode.Name,
                                "TransformerPlaceKey") + ";";
                            break;
                        case 3:
                            // Equipment uses the key stored on the node, so duplicate names do not
                            // matter here.
                            query = "UPDATE TransformerPassportTable SET TransformerName='" + SqlText(newName) + "' WHERE TransformerKey=" +
                                    sourceNode.TKey + ";";
                            break;
                    }

                    if (!string.IsNullOrEmpty(query))
                    {
                        Connection.NonExecuteQuery(query);
                    }
                    GetBase(Properties.Resources.All, 0, GetColorFiltering());
                    GetLastTransformer();
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Station list loaded at start for the move menu.
        /// </summary>
        public List<TransformerStation> Stations { get; set; }

        public ICommand MoveTransformerToCommand { get; set; }

        /// <summary>
        /// Moves the selected equipment to another station and place. The station key is the Tag of
        /// the parent menu item (the CommandTarget), and the place key is the Tag of the clicked
        /// item.
        /// </summary>
        public void MoveTransformerTo(object sender)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var value = (MenuItem)sender;
            var commandTarget = (MenuItem) value.CommandTarget;
            var stationKey = (int)commandTarget.Tag;
            var placeKey = (int)value.Tag;

            var query = "UPDATE TransformerPassportTable SET TransformerStationKey=" + stationKey +
                        ", TransformerPlaceKey=" + placeKey
                        + " WHERE TransformerKey=" + SelectedTransformer.Key + ";";
            Connection.NonExecuteQuery(query);
            var filterName = string.Empty;
            foreach (var filter in EquipmentsList.Where(filter => filter.IsChecked))
            {
                filterName = filter.Name;
            }
            // Rebuilds with the checked equipment filter, no class filter and the current colour
            // filter, then reselects the moved equipment.
            GetBase(filterName, 0, GetColorFiltering());
            GetLastTransformer();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        public ICommand TransferAnalyseToCommand { get; set; }

        /// <summary>
        /// The sender is an object array: the menu item whose Tag is the target equipment key, and
        /// the list of selected analyses. One UPDATE runs per analysis key.
        /// </summary>
        public void TransferAnalyseTo(object sender)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var lists = (object[]) sender;
            var transferMenu = (MenuItem) lists[0];
            var value = (IList) lists[1];
            var transformerKey = (int)transferMenu.Tag;
            var analyseKeys = (from analyse in value.Cast<Analyse>() select analyse.Key).ToList();
            foreach (var key in analyseKeys)
            {
                var query = "UPDATE AnalysPassportTable SET TransformerKey=" + transformerKey +
                            " WHERE AnalysPassportTableKey=" + key + ";";
                Connection.NonExecuteQuery(query);
            }
            // Reloads the current equipment, so the moved analyses disappear from its list.
            GetLastTransformer();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        public ICommand SortingByColorCommand { get; set; }

        /// <summary>
        /// Uses the clicked header as the colour value, together with the checked equipment filter
        /// and the checked voltage-class key.
        /// </summary>
        private void SortingByColor(object sender)
        {
            if (sender == null || sender.GetType() != typeof(MenuItem))
            {
                return;
            }

            var color = ((MenuItem)sender).Header.ToString();
            var equipment = string.Empty;

            foreach (var filter in EquipmentsList)
            {
                if (filter.IsChecked)
                {
                    equipment = filter.Name;
                }
            }

            var key = 0;

            foreach (var voltageClassFilter in VoltageClassFilterList)
            {
                if (voltageClassFilter.IsChecked)
                {
                    key = voltageClassFilter.Key;
                }
            }

            GetBase(equipment, key, color);
            GetLastTransformer();
        }

        /// <summary>
        /// Returns the value of the last checked colour, or an empty string when none is checked.
        /// </summary>
        private string GetColorFiltering()
        {
            var color = "";

            foreach (var transformerColor in TransformerColors.Where(c => c.IsChecked))
            {
                color = transformerColor.ColorValue;
            }

            return color;
        }
        
        /// <summary>
        /// Equipment list handed to plug-ins through PluginSettings. The two commands below refill
        /// it.
        /// </summary>
        List<DefectiveTransformer> _defectiveTransformers = new List<DefectiveTransformer>();

        public ICommand GetDefectEquipmentsCommand { get; set; }

        /// <summary>
        /// Collects defective equipment under the clicked node: the whole database for the root,
        /// all places of a station for level 1, or one place for level 2. Other levels leave the
        /// list empty.
        /// </summary>
        private void GetDefectEquipments(object sender)
        {
            // Cleared before the sender check, so an invalid sender still empties the list.
            _defectiveTransformers.Clear();

            if (sender == null || sender.GetType() != typeof(MenuItem))
            {
                return;
            }

            SelectedPluginTab = TabControlCollection.First();
            var select = (TreeNode) ((MenuItem) sender).DataContext;
            
            Mouse.OverrideCursor = Cursors.Wait;

            if (select.Level == 0)
            {
                var stations = Connection.GetStations(GetQueryForFiltering.GetStationsQuery(Properties.Resources.All,
                    0, ""));
                foreach (var station in stations)
                {
                    var places = Connection.GetPlaces(GetQueryForFiltering.GetPlacesQuery(Properties.Resources.All,
                        station.StationName, 0, ""));
                    foreach (var place in places)
                    {

                        var transformers = Connection.GetTransformerFromPlace(place.PlaceKey);
                        _defectiveTransformers.AddRange(transformers.Where(a => a.IsDefective).ToList());
                    }
                }
            }
            else if (select.Level == 1)
            {
                var places = Connection.GetPlaces(GetQueryForFiltering.GetPlacesQuery(Properties.Resources.All,
                    select.Name,
                    0, ""));
                foreach (var place in places)
                {
                    var transformers = Connection.GetTransformerFromPlace(place.PlaceKey);
                    _defectiveTransformers.AddRange(transformers.Where(a => a.IsDefective).ToList());
                }
            }
            else if(select.Level == 2)
            {
                // Level 2 replaces the list instance instead of adding to it.
                _defectiveTransformers = Connection.GetTransformerFromPlace(select.TKey).Where(a => a.IsDefective).ToList();

            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }


        public ICommand GetAllEquipmentsDataCommand { get; set; }

        /// <summary>
        /// Same walk as GetDefectEquipments but without the IsDefective filter. Only station (level
        /// 1) and place (level 2) nodes fill the list.
        /// </summary>
        private void GetAllEquipmentsData(object sender)
        {
            _defectiveTransformers.Clear();

            if (sender == null || sender.GetType() != typeof(MenuItem))
            {
                return;
            }

            SelectedPluginTab = TabControlCollection.First();
            var select = (TreeNode)((MenuItem)sender).DataContext;

            Mouse.OverrideCursor = Cursors.Wait;

            if (select.Level == 1)
            {
                var places = Connection.GetPlaces(GetQueryForFiltering.GetPlacesQuery(Properties.Resources.All,
                    select.Name,
                    0, ""));
                foreach (var place in places)
                {
                    var transformers = Connection.GetTransformerFromPlace(place.PlaceKey);
                    _defectiveTransformers.AddRange(transformers);
                }
            }
            else if (select.Level == 2)
            {
                _defectiveTransformers = Connection.GetTransformerFromPlace(select.TKey).ToList();
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        public ICommand ExpandCommand { get; set; }

        /// <summary>
        /// Fills the children of an expanded node. The node is the Header of the TreeViewItem that
        /// raised the routed event.
        /// </summary>
        private void ExecuteExpandCommand(object obj)
        {
            var parameters = obj as RoutedEventArgs;
            if (parameters != null)
            {
                var node = (parameters.Source as TreeViewItem).Header as TreeNode;
                if (node != null)
                    AddChildNode(node);
            }
        }

        private bool CanExecuteExpandCommand(object obj)
        {
            var parameters = obj as RoutedEventArgs;
            if (parameters != null)
            {
                var node = (parameters.Source as TreeViewItem).Header as TreeNode;
                if (node != null)
                    RemoveChildNode(node);
            }
            return true;
        }

        /// <summary>
        /// Loads children of a station (places) or of a place (equipment) with no equipment or
        /// class filter and the colour "Black". Other levels get no children.
        /// </summary>
        private void AddChildNode(TreeNode parentNode)
        {
            var parenLevel = parentNode.Level;
            var selectedEquipment = Properties.Resources.All;
            var selectedStation = "";
            var selectedPlace = "";
            const string selectColor = "Black";
            var selectedVoltageClass = 0;

            if (parenLevel == 1)
            {
                selectedStation = parentNode.Name;
                // Places are sorted by name. Equipment below is added in the order the query
                // returns it.
                var places =
                    new List<Place>(
                        Connection.GetPlaces(GetQueryForFiltering.GetPlacesQuery(selectedEquipment, selectedStation,
                            selectedVoltageClass, selectColor))).OrderBy(p => p.PlaceName);
                foreach (var place in places)
                {
                    var placeNode = new TreeNode(parentNode)
                    {
                        Name = place.PlaceName,
                        TKey = place.PlaceKey,
                        Level = parenLevel + 1,
                        Color = "Black",
                        IsExpanded = false
                    };

                    parentNode.Children.Add(placeNode);
                }
            }
            else if (parenLevel == 2)
            {
                selectedStation = parentNode.Parent.Name;
                selectedPlace = parentNode.Name;
                var transformers =
                    new List<Tuple<string, string, int>>(
                        Connection.GetTransformersAndColor(
                            GetQueryForFiltering.GetEquipmentsQuery(selectedEquipment, selectedStation, selectedPlace,
                                selectedVoltageClass, selectColor),
                            "TransformerPassportTable.TransformerName", "TransformerPassportTable.FrequentlyControlled",
                            "TransformerPassportTable.TransformerKey"));

                foreach (var transformer in transformers)
                {
                    var transformerNode = new TreeNode(parentNode)
                    {
                        Name = transformer.Item1,
                        Level = parenLevel + 1,
                        Color = transformer.Item2,
                        TKey = transformer.Item3,
                        IsExpanded = false
                    };

                    parentNode.Children.Add(transformerNode);
                }
            }
        }

        private void RemoveChildNode(TreeNode parentNode)
        {
            var nodelevel = parentNode.Level;
            parentNode.Children.Clear();
        }

        private bool NodeExistChildrenNode(TreeNode node)
        {
            return false;
        }
        #endregion

        #region SetupSettings

        private int _guarantee;

        /// <summary>
        /// Формирование дерева настроек
        /// </summary>
        private void GetSetupTree()
        {
            // Builds the settings tree: five plain roots and a limit-values root. Below that root,
            // Guarantee codes from SetupTable decide where each voltage class appears.
            try
            {
                var settingsNode = new TreeNode(null)
                {
                    Name = Properties.Resources.EnergyViewModel_GetSetupTree_ProgramSettings,
                    Level = 0,
                    IsExpanded = true
                };

                var RD3410464302002Node = new TreeNode(null)
                {
                    Name = Properties.Resources.EnergyViewModel_GetSetupTree_LimitValue,
                    Level = 0,
                    IsExpanded = true
                };

                var pluginsNode = new TreeNode(null)
                {
                    Name = Properties.Resources.EnergyViewModel_GetSetupTree_Плагины,
                    Level = 0,
                    IsExpanded = false
                };

                var dictionaryNode = new TreeNode(null)
                {
                    Name = Properties.Resources.EnergyViewModel_GetSetupData_Словарь_компонентов,
                    Level = 0,
                    IsExpanded = false
                };

                var backupNode = new TreeNode(null)
                {
                    Name = Properties.Resources.EnergyViewModel_GetSetupTree_BackupAndRestore,
                    Level = 0,
                    IsExpanded = false
                };

                var reportNode = new TreeNode(null)
                {
                    Name = Properties.Resources.Ui_Report,
                    Level = 0,
                    IsExpanded = false
                };

                var RD153340046302002Node = new TreeNode(RD3410464302002Node)
                {
                    Name = Properties.Resources.EnergyViewModel_GetSetupTree_РД_153_34_0_46_302_00,
                    Level = 1,
                    IsExpanded = true
                };

                var transformers = new TreeNode(RD153340046302002Node)
                {
                    Name = Properties.Resources.EnergyViewModel_GetSetupTree_TransformerGasConcentrationSet,
                    Level = 2,
                    IsExpanded = false
                };

                VoltageClassSetup.Clear();
                // Transformer classes whose Guarantee is below 4.0 appear under the first
                // standard's transformer node.
                VoltageClassSetup =
                    Connection.GetStringCollection(
                        "SELECT VoltageClass FROM VoltageClass INNER JOIN SetupTable ON SetupTable.VoltageClassKey=VoltageClass.VoltageClassKey WHERE VoltageClass.Transformer=0 AND SetupTable.Guarantee<4.0;",
                        "VoltageClass");

                foreach (var name in VoltageClassSetup)
                {
                    var setupTable = new TreeNode(transformers)
                    {
                        Name = name,
                        Level = 3,
                        IsExpanded = false
                    };

                    transformers.Children.Add(setupTable);
                }

                var enters = new TreeNode(RD153340046302002Node)
                {
                    Name = Properties.Resources.EnergyViewModel_GetSetupTree_EnterGasConcentrationSet,
                    Level = 2,
                    IsExpanded = false
                };

                VoltageClassSetup.Clear();
                // Enter classes with Guarantee 1 appear under their plain names.
                VoltageClassSetup =
                    Connection.GetStringCollection(
                        "SELECT VoltageClass FROM VoltageClass INNER JOIN SetupTable ON SetupTable.VoltageClassKey=VoltageClass.VoltageClassKey WHERE VoltageClass.Transformer=1 AND SetupTable.Guarantee=1;",
                        "VoltageClass");

                foreach (var name in VoltageClassSetup)
                {
                    var setupTable = new TreeNode(enters)
                    {
                        Name = name,
                        Level = 3,
                        IsExpanded = false
                    };

                    enters.Children.Add(setupTable);
                }

                VoltageClassSetup.Clear();
                // Enter classes with Guarantee 2 get the localized suffix, which GetSetupData uses
                // to tell them apart from code 1.
                VoltageClassSetup =
                    Connection.GetStringCollection(
                        "SELECT VoltageClass FROM VoltageClass INNER JOIN SetupTable ON SetupTable.VoltageClassKey=VoltageClass.VoltageClassKey WHERE VoltageClass.Transformer=1 AND SetupTable.Guarantee=2;",
                        "VoltageClass");

                foreach (var name in VoltageClassSetup)
                {
                    var setupTable = new TreeNode(enters)
                    {
                        Name = name + Properties.Resources.EnergyViewModel_GetSetupTree_Guarantee,
                        Level = 3,
                        IsExpanded = false
                    };

                    enters.Children.Add(setupTable);
                }

                VoltageClassSetup.Clear();
                // Enter classes with Guarantee 3 appear under the absolute-speed node.
                VoltageClassSetup =
                    Connection.GetStringCollection(
                        "SELECT VoltageClass FROM VoltageClass INNER JOIN SetupTable ON SetupTable.VoltageClassKey=VoltageClass.VoltageClassKey WHERE VoltageClass.Transformer=1 AND SetupTable.Guarantee=3;",
                        "VoltageClass");
                var enterAbsSpeed = new TreeNode(RD153340046302002Node)
                {
                    Name = Properties.Resources.EnergyViewModel_GetSetupTree_AbsSpeedEnterSet,
                    Level = 2,
                    IsExpanded = false
                };

                foreach (var name in VoltageClassSetup)
                {
                    var setupTable = new TreeNode(enterAbsSpeed)
                    {
                        Name = name,
                        Level = 3,
                        IsExpanded = false
                    };

                    enterAbsSpeed.Children.Add(setupTable);
                }

                #region IEEE

                // IEEE classes sit one level higher (level 2), so GetSetupData and the save/delete
                // commands check them by parent name "IEEE" at level 2.
                var ieee = new TreeNode(RD3410464302002Node)
                {
                    Name = "IEEE",
                    Level = 1,
                    IsExpanded = false
                };

                VoltageClassSetup.Clear();
                // Transformer classes with Guarantee 4 are the IEEE tables.
                VoltageClassSetup =
                    Connection.GetStringCollection(
                        "SELECT VoltageClass FROM VoltageClass INNER JOIN SetupTable ON SetupTable.VoltageClassKey=VoltageClass.VoltageClassKey WHERE VoltageClass.Transformer=0 AND SetupTable.Guarantee=4;",
                        "VoltageClass");

                foreach (var name in VoltageClassSetup)
                {
                    var setupTable = new TreeNode(ieee)
                    {
                        Name = name,
                        Level = 2,
                        IsExpanded = false
                    };

                    ieee.Children.Add(setupTable);
                }
                #endregion

                #region STO34
                var STO34node = new TreeNode(RD3410464302002Node)
                {
                    Name = Properties.Resources.EnergyViewModel_GetSetupData_СТО_34_01_23_003_2019_ПАО_Zaltalix,
                    Level = 1,
                    IsExpanded = false
                };

                var STO34Transformers = new TreeNode(STO34node)
                {
                    Name = Properties.Resources.EnergyViewModel_GetSetupTree_TransformerGasConcentrationSet,
                    Level = 2
                };

                VoltageClassSetup.Clear();
                // The second standard lists subclass names rather than class names: Guarantee 5
                // for transformers, 6 for enters, and only subclass keys above 1.
                VoltageClassSetup =
                    Connection.GetStringCollection(
                        "SELECT VoltageSubclassName FROM VoltageClass INNER JOIN (SetupTable INNER JOIN VoltageSubclass ON SetupTable.VoltageSubclassKey=VoltageSubclass.VoltageSubclassKey) ON VoltageClass.VoltageClassKey = SetupTable.VoltageClassKey WHERE VoltageClass.Transformer=0 AND VoltageSubclass.VoltageSubclassKey>1 AND SetupTable.Guarantee=5;",
                        "VoltageSubclassName");

                foreach (var name in VoltageClassSetup)
                {
                    var setupTable = new TreeNode(STO34Transformers)
                    {
                        Name = name,
                        Level = 3,
                        IsExpanded = false
                    };

                    STO34Transformers.Children.Add(setupTable);
                }

                var STO34Enters = new TreeNode(STO34node)
                {
                    Name = Properties.Resources.EnergyViewModel_GetSetupTree_EnterGasConcentrationSet,
                    Level = 2,
                    IsExpanded = false
                };

                VoltageClassSetup.Clear();
                VoltageClassSetup =
                    Connection.GetStringCollection(
                        "SELECT VoltageSubclassName FROM VoltageClass INNER JOIN (SetupTable INNER JOIN VoltageSubclass ON SetupTable.VoltageSubclassKey=VoltageSubclass.VoltageSubclassKey) ON VoltageClass.VoltageClassKey = SetupTable.VoltageClassKey WHERE VoltageClass.Transformer=1 AND VoltageSubclass.VoltageSubclassKey>1 AND SetupTable.Guarantee=6;",
                        "VoltageSubclassName");

                foreach (var name in VoltageClassSetup)
                {
                    var setupTable = new TreeNode(STO34Enters)
                    {
                        Name = name,
                        Level = 3,
                        IsExpanded = false
                    };

                    STO34Enters.Children.Add(setupTable);
                }

                #endregion

                RD153340046302002Node.Children.Add(transformers);
                RD153340046302002Node.Children.Add(enters);
                RD153340046302002Node.Children.Add(enterAbsSpeed);

                RD3410464302002Node.Children.Add(RD153340046302002Node);
                RD3410464302002Node.Children.Add(ieee);

                STO34node.Children.Add(STO34Transformers);
                STO34node.Children.Add(STO34Enters);
                RD3410464302002Node.Children.Add(STO34node);



                // Root order here is the order shown. Level-0 names must equal the resource
                // strings that GetSetupData compares against.
                TreeSetupItems.Add(settingsNode);
                TreeSetupItems.Add(pluginsNode);
                TreeSetupItems.Add(dictionaryNode);
                TreeSetupItems.Add(backupNode);
                TreeSetupItems.Add(reportNode);
                TreeSetupItems.Add(RD3410464302002Node);
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Получение данных из выделенного узла
        /// </summary>
        private void GetDataFromSelectedNode()
        {
            // Loads the equipment behind the selected node. Equipment and sampling-place nodes
            // load it by key; any other node clears the equipment and analyses.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                if (SelectedTreeNode == null)
                {
                    return;
                }

                if (SelectedTreeNode.Level == 3)
                {
                    // Setting the equipment reloads its analyses through
                    // SelectedTransformerChanged, then the newest one is selected and the plug-in
                    // runs.
                    SelectedTransformer = Connection.LastSelectedTransformer(SelectedTreeNode.TKey);

                    if (Analyses.Count > 0)
                    {
                        SelectedAnalyse = Analyses.Last();
                    }
                }
                else if (SelectedTreeNode.Level == 4)
                {
                    // A sampling-place node has no key of its own, so its parent equipment's key
                    // is used.
                    SelectedTransformer = Connection.LastSelectedTransformer(SelectedTreeNode.Parent.TKey);

                    if (Analyses.Count > 0)
                    {
                        SelectedAnalyse = Analyses.Last();
                    }
                }
                else
                {
                    // A placeholder equipment stops SelectedTransformerChanged from saving or
                    // loading anything, and a new empty collection replaces the analyses.
                    SelectedTransformer = new Transformer();
                    SelectedAnalyse = null;
                    Analyses = new ObservableCollection<Analyse>();
                }

                SelectedTreeNode.IsSelected = true;
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Получение данных выделенного узла
        /// </summary>
        private void GetSetupData()
        {
            // Maps the selected setup node to a page index and a Guarantee code, then picks the
            // limit table whose name and code match.
            try
            {
                SetupTables = Connection.GetSetupTables();

                if (SelectedSetupNode == null)
                {
                    return;
                }

                // Root nodes only switch the page: 0 program settings, 4 plug-ins, 13 component
                // dictionary, 14 backup, 15 report. The limit-values root changes nothing.
                if (SelectedSetupNode.Level == 0)
                {
                    if (SelectedSetupNode.Name.Equals(Properties.Resources.EnergyViewModel_GetSetupTree_ProgramSettings))
                    {
                        SelectedSetupIndex = 0;
                    }

                    if (SelectedSetupNode.Name.Equals(Properties.Resources.EnergyViewModel_GetSetupTree_Плагины))
                    {
                        SelectedSetupIndex = 4;
                    }

                    if (SelectedSetupNode.Name.Equals(Properties.Resources.EnergyViewModel_GetSetupData_Словарь_компонентов))
                    {
                        SelectedSetupIndex = 13;
                    }

                    if (SelectedSetupNode.Name.Equals(Properties.Resources.EnergyViewModel_GetSetupTree_BackupAndRestore))
                    {
                        SelectedSetupIndex = 14;
                    }

                    if (SelectedSetupNode.Name.Equals(Properties.Resources.Ui_Report))
                    {
                        SelectedSetupIndex = 15;
                    }
                }


                else if (SelectedSetupNode.Level == 2 && SelectedSetupNode.Parent.Name.Equals("IEEE"))
                {
                    // IEEE tables use Guarantee 4 and page 1.
                    _guarantee = 4;
                    SelectedSetupIndex = 1;
                }

                else if (SelectedSetupNode.Level == 3 &&
                         SelectedSetupNode.Parent.Parent.Name.Equals(Properties.Resources.EnergyViewModel_GetSetupTree_РД_153_34_0_46_302_00))
                {
                    if (SelectedSetupNode.Parent.Name.Equals(Properties.Resources
                        .EnergyViewModel_GetSetupTree_TransformerGasConcentrationSet))
                    {
                        // Transformer limits use Guarantee 0 and page 1.
                        _guarantee = 0;
                        SelectedSetupIndex = 1;
                    }
                    else if (SelectedSetupNode.Parent.Name.EndsWith(Properties.Resources.EnergyViewModel_GetSetupTree_EnterGasConcentrationSet))
                    {
                        // A name ending in the suffix maps to code 2; any other name maps to 1.
                        _guarantee =
                            SelectedSetupNode.Name.EndsWith(Properties.Resources.EnergyViewModel_GetSetupTree_Guarantee)
                                ? 2
                                : 1;
                        SelectedSetupIndex = 2;
                    }

                    else if (SelectedSetupNode.Parent.Name.Equals(Properties.Resources.EnergyViewModel_GetSetupTree_AbsSpeedEnterSet))
                    {
                        // Absolute-speed limits use Guarantee 3 and share page 2 with the enter
                        // limits.
                        _guarantee = 3;
                        SelectedSetupIndex = 2;
                    }
                }
                else if(SelectedSetupNode.Level == 3 &&
                        SelectedSetupNode.Parent.Parent.Name.Equals(Properties.Resources.EnergyViewModel_GetSetupData_СТО_34_01_23_003_2019_ПАО_Zaltalix))
                {
                    if (SelectedSetupNode.Parent.Name.Equals(Properties.Resources
                        .EnergyViewModel_GetSetupTree_TransformerGasConcentrationSet))
                    {
                        // The second standard's transformer tables use Guarantee 5. The page
                        // depends on the subclass name, and unknown names fall back to page 5.
                        _guarantee = 5;
                        switch (SelectedSetupNode.Name)
                        {
                                case "Т 35 кВ":
                                    SelectedSetupIndex = 6;
                                    break;
                                case "Р 110 кВ":
                                    SelectedSetupIndex = 1;
                                    break;
                                case "ТТ 110 кВ":
                                    SelectedSetupIndex = 8;
                                    break;
                                case "ТТ 220 кВ":
                                    SelectedSetupIndex = 1;
                                    break;
                                case "Т 110 кВ":
                                    SelectedSetupIndex = 5;
                                    break;
                                case "Т 220 кВ":
                                    SelectedSetupIndex = 7;
                                    break;
                                case "ТН 110-220 кВ":
                                    SelectedSetupIndex = 9;
                                    break;
                                default:
                                    SelectedSetupIndex = 5;
                                    break;
                            }
                    }
                    else if (SelectedSetupNode.Parent.Name.EndsWith(Properties.Resources.EnergyViewModel_GetSetupTree_EnterGasConcentrationSet))
                    {
                        // Only the two listed enter subclasses set code 6 and a page. Any other
                        // name keeps the previous code and page.
                        if (SelectedSetupNode.Name.Equals("В 110 кВ"))
                        {
                            _guarantee = 6;
                            SelectedSetupIndex = 10;
                        }
                        else if(SelectedSetupNode.Name.Equals("В 220 кВ"))
                        {
                            _guarantee = 6;
                            SelectedSetupIndex = 11;
                        }
                    }
                }

                // For code 2 the suffix after the last space is cut off, so the name matches the
                // class stored in the table.
                var vClassName = _guarantee == 2
                    ? SelectedSetupNode.Name.Substring(0, SelectedSetupNode.Name.LastIndexOf(" ", StringComparison.Ordinal))
                    : SelectedSetupNode.Name;

                // Picks the first table matching both name and code. _guarantee keeps its value
                // between calls, so a node that does not set it matches with the previous code.
                // With code 2, a node named "A B C" is looked up as "A B".
                foreach (var table in SetupTables)
                {
                    if (table.Name.Equals(vClassName) && table.Guarantee == _guarantee)
                    {
                        SelectedSetupTable = table;
                        break;
                    }
                }

                // Level-2 nodes are category nodes that accept new classes. Level-3 nodes are
                // single classes that can be deleted and saved.
                PlusIsEnabled = SelectedSetupNode.Level == 2;

                MinusIsEnabled = SelectedSetupNode.Level == 3;
                // IEEE classes sit at level 2 but are edited like level-3 classes: saving is shown
                // and adding is turned off.
                if ((SelectedSetupNode.Level == 2) && SelectedSetupNode.Parent.Name.Equals("IEEE"))
                {
                    SaveIsVisible = SelectedSetupNode.Level == 2;
                    PlusIsEnabled = false;
                }
                else
                {
                    SaveIsVisible = SelectedSetupNode.Level == 3;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }
        #endregion

        #region Transformer settings

        public ICommand AddItemInTreeCommand { get; set; }

        /// <summary>
        /// The node from the context menu becomes the selection, which loads its data, before the
        /// add runs.
        /// </summary>
        public void AddItemInTree(object sender)
        {
            var value = (TreeNode)((MenuItem)sender).DataContext;
            SelectedTreeNode = value;
            AddItem();
        }

        /// <summary>
        /// Команда добавления в выделенный узел элемента
        /// </summary>
        public ICommand AddItemCommand { get; set; }

        /// <summary>
        /// Добавление элемента в выделенный узел
        /// </summary>
        public void AddItem()
        {
            // Adds a station under the root, a place under a station, or starts new equipment
            // under a place. Stations and places are written at once. Equipment is written only by
            // SaveTransformerData.
            try
            {
                if (SelectedTreeNode == null)
                {
                    return;
                }

                var level = SelectedTreeNode.Level;
                string message, newValue;

                var newQuery = string.Empty;

                switch (level)
                {
                    case 0:
                        message = Properties.Resources.EnergyViewModel_AddItem_InputStationName;

                        // Builds only the first part of the INSERT; the name and closing
                        // characters are appended after the prompt. For example, with last key 7
                        // and name North the final text is "INSERT INTO
                        // TransformerStation(TransformerStationKey, TransformerStation) VALUES
                        // ('8','North')".
                        newQuery = "INSERT INTO TransformerStation(TransformerStationKey, TransformerStation) VALUES ('" +
                                   (Connection.GetLastId("TransformerStation", "TransformerStationKey") + 1) + "','";
                        break;
                    case 1:
                        message = Properties.Resources.EnergyViewModel_AddItem_InputPlaceName;

                        newQuery =
                            "INSERT INTO TransformerPlace(TransformerPlaceKey, TransformerPlace) VALUES ('" +
                            (Connection.GetLastId("TransformerPlace", "TransformerPlaceKey") + 1) + "','";
                        break;
                    case 2:
                        bool isTransform;
                        if (InputWindow.RadioButtonInputShow(Properties.Resources.EnergyViewModel_AddItem_SelectEquipment, out isTransform))
                        {
                            // The device type is set before the name prompt, so HeaderChanged has
                            // already switched the passport lists.
                            IsTransform = isTransform;
                        }
                        else
                        {
                            return;
                        }
                        message = Properties.Resources.EnergyViewModel_AddItem_SelectEquipmentName;
                        break;

                    default:
                        return;
                }

                if (InputWindow.TextBoxInputShow(message, out newValue))
                {
                    // The node is added to the tree before anything is saved. For equipment it
                    // stays unsaved until SaveTransformerData runs or TabSelectionChanged removes
                    // it.
                    AddedTreeNode = new TreeNode(SelectedTreeNode)
                    {
                        Name = newValue,
                        Level = SelectedTreeNode.Level + 1,
                        Color = "Black"
                    };

                    SelectedTreeNode.Children.Add(AddedTreeNode);
                }
                else
                {
                    return;
                }

                if (level != 2)
                {
                    // SqlText doubles single quotes in the typed name before it closes the INSERT.
                    Connection.NonExecuteQuery(newQuery + SqlText(newValue) + "')");

                    _stationList =
                        Connection.GetStringCollection(
                            "SELECT DISTINCT * FROM TransformerStation;", "TransformerStation");

                    _placeList =
                        Connection.GetStringCollection(
                            "SELECT * FROM TransformerPlace;", "TransformerPlace");
                }
                else
                {
                    
                    // Opens the passport tab (1) with a placeholder holding station, place, name
                    // and fixed defect keys. The same defect keys are inserted by
                    // SaveTransformerData.
                    SelectedTopTab = 1;
                    SelectedTransformer = new Transformer
                    {
                        Station = SelectedTreeNode.Parent.Name,
                        Place = SelectedTreeNode.Name,
                        Key = Connection.GetLastId("TransformerPassportTable", "TransformerKey"),
                        TransformerName = newValue,
                        Color = "Black",
                        OilProtectionType = "-",
                        KeyDefect = 14,
                        ViewDefect = 5,
                        ElaborationDefect = 17,
                        MainGasDefect = 28,
                        RelativeSpeedDefect = 29,
                        DeviceType = IsTransform ? DeviceType.Transformer : DeviceType.Enter,
                        CreateDate = DateTime.Now,
                        BeginWorkDate = DateTime.Now,
                        NextAnalyseDate = DateTime.Now
                    };

                    // From here until the data is saved or discarded, the tree is locked and
                    // leaving tab 1 asks for confirmation.
                    _addingTransform = true;

                    IsEnabledTree = false;
                    _nameTransform = newValue;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Команда удаления в выделенного узла
        /// </summary>
        public ICommand DeleteItemCommand { get; set; }

        /// <summary>
        /// Удаление элемента выделенного узла
        /// </summary>
        public void DeleteItem()
        {
            // Deletes the selected station, place or equipment row by the node's key after two
            // confirmations, then removes the node. The root and sampling-place nodes are ignored.
            try
            {
                if (MessageBox.Show(Properties.Resources.EnergyViewModel_DeleteItem_ReallyDeleteValue,
                        Properties.Resources.EnergyViewModel_DeleteItem_DeleteInDb, MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                var level = SelectedTreeNode.Level;
                string newQuery, message;

                switch (level)
                {
                    case 1:
                        message = Properties.Resources.EnergyViewModel_DeleteStation;
                        newQuery = "DELETE FROM TransformerStation WHERE TransformerStationKey='" + SelectedTreeNode.TKey + "'";
                        break;
                    case 2:
                        message = Properties.Resources.EnergyViewModel_DeletePlace;
                        newQuery = "DELETE FROM TransformerPlace WHERE TransformerPlaceKey='" +
                                   SelectedTreeNode.TKey + "'";
                        break;
                    case 3:
                        message = Properties.Resources.EnergyViewModel_DeleteEquipment;
                        newQuery = "DELETE FROM TransformerPassportTable WHERE TransformerKey='" +
                                   SelectedTreeNode.TKey + "'";
                        break;
                    default:
                        return;
                }

                if (MessageBox.Show(message, Properties.Resources.EnergyViewModel_DeleteItem_DeleteInDb,
                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return;
                }

                // Deletes only the row for that level and removes the node from its parent's
                // children.
                Connection.NonExecuteQuery(newQuery);
                SelectedTreeNode.Parent.Children.Remove(SelectedTreeNode);
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Команда двойного нажатия на анализ
        /// </summary>
        public ICommand DoubleClickOnAnalyseCommand { get; set; }

        /// <summary>
        /// Двойное нажатие на выбранный анализ
        /// </summary>
        public void DoubleClickOnAnalyse(object selectedAnalys)
        {
            // Opens the passport editor for a double-clicked analysis. On Apply plus confirmation
            // it updates the stored analysis under the current equipment key, then reloads the
            // node.
            if (selectedAnalys == null)
            {
                return;
            }

            try
            {
                var analyse = (Analyse)selectedAnalys;
                // Sampling places offered in the editor are the ones already used on this
                // equipment, matched by its name.
                var samplingPlaces =
                    Connection.GetStringCollection(
                        "SELECT DISTINCT AnalysPassportTable.SamplingPlace FROM AnalysPassportTable INNER JOIN TransformerPassportTable ON AnalysPassportTable.TransformerKey = TransformerPassportTable.TransformerKey WHERE TransformerPassportTable.TransformerName = '" +
                        SqlText(SelectedTransformer.TransformerName) + "'", "SamplingPlace");

                var newAnalysContext = new Controls.NewAnalysPassportControl
                {
                    Analyse = analyse,
                    SamplingPlaces = samplingPlaces,
                    IncreaseFactorsList = IncreaseFactorsList,
                    DecreaseFactorsList = DecreaseFactorsList,
                    OperatorList = OperatorList,
                    OperatorAnalysisList = OperatorAnalysisList,
                    ReasonsList = ReasonsList,
                    CapacityList = CapacityList,
                    Accuracy = AcccuracyPassport,
                };

                SysavanPlugin.Controls.WindowShower.Show(Properties.Resources.EnergyViewModel_DoubleClickOnAnalyse_Apply,
                        Properties.Resources.EnergyViewModel_DoubleClickOnAnalyse_EditAnalyse, new Controls.NewAnalysPassportControl(), newAnalysContext, b =>
                        {
                            // Only a true dialog result saves. Cancel and close return without
                            // reloading.
                            if (b.HasValue && b.Value)
                            {
                                if (
                                    MessageBox.Show(
                                        Properties.Resources.EnergyViewModel_DoubleClickOnAnalyse_ReallyUpdateValueDb,
                                        Properties.Resources.EnergyViewModel_DoubleClickOnAnalyse_EditValueDb,
                                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                                {
                                    return;
                                }

                                Connection.UpdateAnalyseInBase(newAnalysContext.Analyse, SelectedTransformer.Key);
                            }
                            else
                            {
                                return;
                            }

                            GetDataFromSelectedNode();
                        });
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }
        /// <summary>
        /// Команда добавления анализа
        /// </summary>
        public ICommand AddAnalyseCommand { get; set; }

        /// <summary>
        /// Добавление анализа
        /// </summary>
        public void AddAnalyse()
        {
            // Adding is allowed only under equipment (level 3) or a sampling place (level 4).
            if (SelectedTreeNode.Level == 0 || SelectedTreeNode.Level == 1 || SelectedTreeNode.Level == 2)
            {
                return;
            }

            try
            {
                var newChromatogramContext = new Controls.ChromatogramSelector
                {
                    ProjectPath = LastProject
                };

                // Lets the selector open a chromatogram directly through its event. The dialog's
                // OK button opens the selected file through the callback.
                newChromatogramContext.OpenChromatogram += OpenChromatogram;

                SysavanPlugin.Controls.WindowShower.Show(Properties.Resources.EnergyViewModel_AddAnalyse_Open,
                    Properties.Resources.EnergyViewModel_AddAnalyse_SelectChromatogram, new Controls.ChromatogramSelector(), newChromatogramContext,
                    b =>
                    {
                        if (b.HasValue && b.Value)
                        {
                            OpenChromatogram(newChromatogramContext.ProjectPath,
                                newChromatogramContext.SelectedChromatogram, false);
                        }
                    });

                // The handler is removed once Show returns.
                newChromatogramContext.OpenChromatogram -= OpenChromatogram;
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Команда добавления ручного анализа
        /// </summary>
        public ICommand AddManualAnalyseCommand { get; set; }

        /// <summary>
        /// Добавление ручного анализа
        /// </summary>
        public void AddManualAnalyse()
        {
            // A manual analysis has no chromatogram, so an empty file name is passed.
            OpenChromatogram(LastProject, "", true);
        }

        /// <summary>
        /// Добавление анализа из хроматограммы или вручную
        /// </summary>
        private void OpenChromatogram(string lastPath, string selectedChromatogram, bool isManual)
        {
            // Creates an analysis from a chromatogram file or empty for manual input, lets the
            // user complete it in the passport window, then inserts it or updates the existing one
            // with the same date.
            try
            {
                var task = string.Empty;
                // The project folder is saved as LastProject, so the next selector opens there.
                LastProject = lastPath;

                Rennodex.Chromatogram.Model.Chromatogram chromatogram = new Rennodex.Chromatogram.Model.Chromatogram();
                if (!isManual)
                {
                    chromatogram = ChromatogramPackageSerializer.Deserialize(selectedChromatogram, AnalyseChromatogramDepth).Chromatogram;
                }

                // Dates are stored as text in the Russian culture, the same culture GetAllAnalyses
                // parses with. Manual analyses use the current time and "-" placeholders.
                var analyse = new Analyse
                {
                    AnalyseDate = isManual ? DateTime.Now.ToString(_culture) : chromatogram.AnalyseDate.ToString(_culture),
                    AnalyseOperator = "-",
                    ChromName = isManual ? "-" : selectedChromatogram,
                    SamplingDate = isManual ? DateTime.Now.ToString(_culture) : chromatogram.Sample.SamplingDate.ToString(_culture),
                    SamplingOperator = isManual ? "-" : chromatogram.User,
                    Buble = false,

                    #region Elements

                    H2 = new Element
                    {
                        MeasuredValue = "",
                        LimitValue = "",
                        Color = "Black"
                    },

                    CH4 = new Element
                    {
                        MeasuredValue = "",
                        LimitValue = "",
                        Color = "Black"
                    },

                    C2H2 = new Element
                    {
                        MeasuredValue = "",
                        LimitValue = "",
                        Color = "Black"
                    },

                    C2H4 = new Element
                    {
                        MeasuredValue = "",
                        LimitValue = "",
                        Color = "Black"
                    },

                    C2H6 = new Element
                    {
                        MeasuredValue = "",
                        LimitValue = "",
                        Color = "Black"
                    },

                    CO = new Element
                    {
                        MeasuredValue = "",
                        LimitValue = "",
                        Color = "Black"
                    },

                    CO2 = new Element
                    {
                        MeasuredValue = "",
                        LimitValue = "",
                        Color = "Black"
                    },

                    O2 = new Element
                    {
                        MeasuredValue = "",
                        LimitValue = "",
                        Color = "Black"
                    },

                    N2 = new Element
                    {
                        MeasuredValue = "",
                        LimitValue = "",
                        Color = "Black"
                    },

                    H2O = new Element()
                    {
                        MeasuredValue = "",
                        LimitValue = "",
                        Color = "Black"
                    },

                    Ionol = new Element
                    {
                        MeasuredValue = "",
                        LimitValue = "",
                        Color = "Black"
                    },

                    #endregion

                    IsVerified = false,
                    OperatorAnalysis = isManual ? "-" : chromatogram.User
                };

                if (!isManual)
                {
                    // Only integrable channels and named peaks are used. A later peak with a
                    // matching name overwrites an earlier one for the same component.
                    foreach (var channel in chromatogram.Channels)
                    {
                        if (channel.IsIntegrable)
                        {
                            foreach (var peak in channel.Peaks)
                            {
                                if (peak.Name != null)
                                {
                                    task = string.IsNullOrEmpty(task)
                                        ? peak.Concentration.Unit : task;

                                    // Each component accepts any of its semicolon-separated
                                    // synonyms from the config file. A peak may match several
                                    // components if the same name is listed for each.
                                    foreach (var elemname in ElementH2.Split(';'))
                                    {
                                        if (peak.Name.Equals(elemname))
                                        {
                                            // Stores "concentration+area+accuracy" using the "R"
                                            // format in the current thread culture. For example,
                                            // 12, 3400 and 0.8 give "12+3400+0.8".
                                            analyse.H2 = new Element
                                            {
                                                MeasuredValue = peak.Calculation.Concentration.Value.ToString("R") + "+"
                                                    + peak.Calculation.Area.ToString("R") + "+"
                                                    + peak.Calculation.Accuracy.ToString("R"),
                                                LimitValue = "",
                                                Color = "Black"
                                            };
                                        }
                                    }

                                    foreach (var elemname in ElementN2.Split(';'))
                                    {
                                        if (peak.Name.Equals(elemname))
                                        {
                                            analyse.N2 = new Element
                                            {
                                                MeasuredValue = peak.Calculation.Concentration.Value.ToString("R") + "+"
                                                    + peak.Calculation.Area.ToString("R") + "+"
                                                    + peak.Calculation.Accuracy.ToString("R"),
                                                LimitValue = "",
                                                Color = "Black"
                                            };
                                        }
                                    }

                                    foreach (var elemname in ElementO2.Split(';'))
                                    {
                                        if (peak.Name.Equals(elemname))
                                        {
                                            analyse.O2 = new Element
                                            {
                                                MeasuredValue = peak.Calculation.Concentration.Value.ToString("R") + "+"
                                                    + peak.Calculation.Area.ToString("R") + "+"
                                                    + peak.Calculation.Accuracy.ToString("R"),
                                                LimitValue = "",
                                                Color = "Black"
                                            };
                                        }
                                    }

                                    foreach (var elemname in ElementCO.Split(';'))
                                    {
                                        if (peak.Name.Equals(elemname))
                                        {
                                            analyse.CO = new Element
                                            {
                                                MeasuredValue = peak.Calculation.Concentration.Value.ToString("R") + "+"
                                                    + peak.Calculation.Area.ToString("R") + "+"
                                                    + peak.Calculation.Accuracy.ToString("R"),
                                                LimitValue = "",
                                                Color = "Black"
                                            };
                                        }
                                    }

                                    foreach (var elemname in ElementCO2.Split(';'))
                                    {
                                        if (peak.Name.Equals(elemname))
                                        {
                                            analyse.CO2 = new Element
                                            {
                                                MeasuredValue = peak.Calculation.Concentration.Value.ToString("R") + "+"
                                                    + peak.Calculation.Area.ToString("R") + "+"
                                                    + peak.Calculation.Accuracy.ToString("R"),
                                                LimitValue = "",
                                                Color = "Black"
                                            };
                                        }
                                    }

                                    foreach (var elemname in ElementCH4.Split(';'))
                                    {
                                        if (peak.Name.Equals(elemname))
                                        {
                                            analyse.CH4 = new Element
                                            {
                                                MeasuredValue = peak.Calculation.Concentration.Value.ToString("R") + "+"
                                                    + peak.Calculation.Area.ToString("R") + "+"
                                                    + peak.Calculation.Accuracy.ToString("R"),
                                                LimitValue = "",
                                                Color = "Black"
                                            };
                                        }
                                    }

                                    foreach (var elemname in ElementC2H2.Split(';'))
                                    {
                                        if (peak.Name.Equals(elemname))
                                        {
                                            analyse.C2H2 = new Element
                                            {
                                                MeasuredValue = peak.Calculation.Concentration.Value.ToString("R") + "+"
                                                    + peak.Calculation.Area.ToString("R") + "+"
                                                    + peak.Calculation.Accuracy.ToString("R"),
                                                LimitValue = "",
                                                Color = "Black"
                                            };
                                        }
                                    }

                                    foreach (var elemname in ElementC2H4.Split(';'))
                                    {
                                        if (peak.Name.Equals(elemname))
                                        {
                                            analyse.C2H4 = new Element
                                            {
                                                MeasuredValue = peak.Calculation.Concentration.Value.ToString("R") + "+"
                                                    + peak.Calculation.Area.ToString("R") + "+"
                                                    + peak.Calculation.Accuracy.ToString("R"),
                                                LimitValue = "",
                                                Color = "Black"
                                            };
                                        }
                                    }

                                    foreach (var elemname in ElementC2H6.Split(';'))
                                    {
                                        if (peak.Name.Equals(elemname))
                                        {
                                            analyse.C2H6 = new Element
                                            {
                                                MeasuredValue = peak.Calculation.Concentration.Value.ToString("R") + "+"
                                                    + peak.Calculation.Area.ToString("R") + "+"
                                                    + peak.Calculation.Accuracy.ToString("R"),
                                                LimitValue = "",
                                                Color = "Black"
                                            };
                                        }
                                    }

                                    foreach (var elemname in ElementH2O.Split(';'))
                                    {
                                        if (peak.Name.Equals(elemname))
                                        {
                                            analyse.H2O = new Element
                                            {
                                                MeasuredValue = peak.Calculation.Concentration.Value.ToString("R") + "+"
                                                    + peak.Calculation.Area.ToString("R") + "+"
                                                    + peak.Calculation.Accuracy.ToString("R"),
                                                LimitValue = "",
                                                Color = "Black"
                                            };
                                        }
                                    }

                                    foreach (var elemname in ElementIonol.Split(';'))
                                    {
                                        if (peak.Name.Equals(elemname))
                                        {
                                            analyse.Ionol = new Element
                                            {
                                                MeasuredValue = peak.Calculation.Concentration.Value.ToString("R") + "+"
                                                    + peak.Calculation.Area.ToString("R") + "+"
                                                    + peak.Calculation.Accuracy.ToString("R"),
                                                LimitValue = "",
                                                Color = "Black"
                                            };
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Components without a peak get "0+0+0", so the later Split('+') parsing finds a
                // number in the first part.
                if (analyse.H2.MeasuredValue == "")
                {
                    analyse.H2.MeasuredValue = "0+0+0";
                }

                if (analyse.CH4.MeasuredValue == "")
                {
                    analyse.CH4.MeasuredValue = "0+0+0";
                }

                if (analyse.C2H2.MeasuredValue == "")
                {
                    analyse.C2H2.MeasuredValue = "0+0+0";
                }

                if (analyse.C2H4.MeasuredValue == "")
                {
                    analyse.C2H4.MeasuredValue = "0+0+0";
                }

                if (analyse.C2H6.MeasuredValue == "")
                {
                    analyse.C2H6.MeasuredValue = "0+0+0";
                }

                if (analyse.CO.MeasuredValue == "")
                {
                    analyse.CO.MeasuredValue = "0+0+0";
                }

                if (analyse.CO2.MeasuredValue == "")
                {
                    analyse.CO2.MeasuredValue = "0+0+0";
                }

                if (analyse.O2.MeasuredValue == "")
                {
                    analyse.O2.MeasuredValue = "0+0+0";
                }

                if (analyse.N2.MeasuredValue == "")
                {
                    analyse.N2.MeasuredValue = "0+0+0";
                }

                if (analyse.H2O.MeasuredValue == "")
                {
                    analyse.H2O.MeasuredValue = "0+0+0";
                }

                if (analyse.Ionol.MeasuredValue == "")
                {
                    analyse.Ionol.MeasuredValue = "0+0+0";
                }

                var samplePlaces = Connection.GetStringCollection("SELECT DISTINCT AnalysPassportTable.SamplingPlace " +
                                                                  "FROM AnalysPassportTable INNER JOIN TransformerPassportTable " +
                                                                  "ON AnalysPassportTable.TransformerKey = TransformerPassportTable.TransformerKey " +
                                                                  "WHERE TransformerPassportTable.TransformerName = '" + SqlText(SelectedTransformer.TransformerName) + "'", "SamplingPlace");

                // IsConvertFromPpm and UnitConcentration let the window report which unit the user
                // chose.
                var newAnalysContext = new Controls.NewAnalysPassportControl
                {
                    Analyse = analyse,
                    SamplingPlaces = samplePlaces,
                    IncreaseFactorsList = IncreaseFactorsList,
                    DecreaseFactorsList = DecreaseFactorsList,
                    OperatorList = OperatorList,
                    OperatorAnalysisList = OperatorAnalysisList,
                    ReasonsList = ReasonsList,
                    IsConvertFromPpm = true,
                    CapacityList = CapacityList,
                    Accuracy = AcccuracyPassport
                };

                SysavanPlugin.Controls.WindowShower.Show(Properties.Resources.EnergyViewModel_DoubleClickOnAnalyse_Apply,
                        Properties.Resources.EnergyViewModel_OpenChromatogram_PassportAddingAnalyse,
                        new Controls.NewAnalysPassportControl(),
                        newAnalysContext,
                        b =>
                        {
                            if (b.HasValue && b.Value)
                            {
                                // Percent by volume is derived from the stored value: only the
                                // first part is multiplied by 1e-4, and the "+area+accuracy" tail
                                // is kept. For example, "12500+3400+0" becomes "1.25+3400+0", with
                                // the separator of the current culture.
                                if (newAnalysContext.UnitConcentration == ConcentrationUnit.VOLUMEPERCENT)
                                {
                                    analyse.H2.MeasuredValue = (double.Parse(
                                        analyse.H2.MeasuredValue.Split('+')[0], _culture) * Math.Pow(10, -4)).ToString() +
                                        analyse.H2.MeasuredValue.Substring(
                                            analyse.H2.MeasuredValue.IndexOf('+'));


                                    analyse.CH4.MeasuredValue = (double.Parse(
                                        analyse.CH4.MeasuredValue.Split('+')[0], _culture) * Math.Pow(10, -4)).ToString() +
                                        analyse.CH4.MeasuredValue.Substring(
                                            analyse.CH4.MeasuredValue.IndexOf('+'));

                                    analyse.C2H2.MeasuredValue = (double.Parse(
                                        analyse.C2H2.MeasuredValue.Split('+')[0], _culture) * Math.Pow(10, -4)).ToString() +
                                        analyse.C2H2.MeasuredValue.Substring(
                                            analyse.C2H2.MeasuredValue.IndexOf('+'));

                                    analyse.C2H4.MeasuredValue = (double.Parse(
                                        analyse.C2H4.MeasuredValue.Split('+')[0], _culture) * Math.Pow(10, -4)).ToString() +
                                        analyse.C2H4.MeasuredValue.Substring(
                                            analyse.C2H4.MeasuredValue.IndexOf('+'));

                                    analyse.C2H6.MeasuredValue = (double.Parse(
                                        analyse.C2H6.MeasuredValue.Split('+')[0], _culture) * Math.Pow(10, -4)).ToString() +
                                        analyse.C2H6.MeasuredValue.Substring(
                                            analyse.C2H6.MeasuredValue.IndexOf('+'));

                                    analyse.CO.MeasuredValue = (double.Parse(
                                        analyse.CO.MeasuredValue.Split('+')[0], _culture) * Math.Pow(10, -4)).ToString() +
                                        analyse.CO.MeasuredValue.Substring(
                                            analyse.CO.MeasuredValue.IndexOf('+'));

                                    analyse.CO2.MeasuredValue = (double.Parse(
                                        analyse.CO2.MeasuredValue.Split('+')[0], _culture) * Math.Pow(10, -4)).ToString() +
                                        analyse.CO2.MeasuredValue.Substring(
                                            analyse.CO2.MeasuredValue.IndexOf('+'));

                                    analyse.O2.MeasuredValue = (double.Parse(
                                        analyse.O2.MeasuredValue.Split('+')[0], _culture) * Math.Pow(10, -4)).ToString() +
                                        analyse.O2.MeasuredValue.Substring(
                                            analyse.O2.MeasuredValue.IndexOf('+'));

                                    analyse.N2.MeasuredValue = (double.Parse(
                                        analyse.N2.MeasuredValue.Split('+')[0], _culture) * Math.Pow(10, -4)).ToString() +
                                        analyse.N2.MeasuredValue.Substring(
                                            analyse.N2.MeasuredValue.IndexOf('+'));

                                    analyse.H2O.MeasuredValue = (double.Parse(
                                        analyse.H2O.MeasuredValue.Split('+')[0], _culture) * Math.Pow(10, -4)).ToString() +
                                        analyse.H2O.MeasuredValue.Substring(
                                            analyse.H2O.MeasuredValue.IndexOf('+'));

                                    analyse.Ionol.MeasuredValue = (double.Parse(
                                        analyse.Ionol.MeasuredValue.Split('+')[0], _culture) * Math.Pow(10, -4)).ToString() +
                                        analyse.Ionol.MeasuredValue.Substring(
                                            analyse.Ionol.MeasuredValue.IndexOf('+'));
                                }

                                // Empty fields from the window become "-". Missing factors take
                                // the first list entry, so the factor lists must not be empty.
                                analyse.SamplingPlace = newAnalysContext.Analyse.SamplingPlace ?? "-";
                                analyse.SamplingReason = newAnalysContext.Analyse.SamplingReason ?? "-";
                                analyse.ChargeInSampling = newAnalysContext.Analyse.ChargeInSampling ?? "-";
                                analyse.OilTemperature = newAnalysContext.Analyse.OilTemperature ?? "-";
                                analyse.FreeGas = newAnalysContext.Analyse.FreeGas;
                                analyse.FactorIncrease = newAnalysContext.Analyse.FactorIncrease ??
                                                         IncreaseFactorsList.First();
                                analyse.FactorDecrease = newAnalysContext.Analyse.FactorDecrease ??
                                                         DecreaseFactorsList.First();
                                // With the bubble option, the volume fields come from the window.
                                // Otherwise they are reset to fixed default strings.
                                if (newAnalysContext.Analyse.Buble)
                                {
                                    analyse.Buble = newAnalysContext.Analyse.Buble;
                                    analyse.Volume = newAnalysContext.Analyse.Volume;
                                    analyse.CC = newAnalysContext.Analyse.CC;
                                    analyse.DD = newAnalysContext.Analyse.DD;
                                    analyse.VOil = newAnalysContext.Analyse.VOil;
                                    analyse.VGas = newAnalysContext.Analyse.VGas;
                                    analyse.DOil = newAnalysContext.Analyse.DOil;
                                    analyse.DGas = newAnalysContext.Analyse.DGas;
                                    analyse.DChrom = newAnalysContext.Analyse.DChrom;
                                }
                                else
                                {
                                    analyse.Buble = newAnalysContext.Analyse.Buble;
                                    analyse.Volume = "0.065";
                                    analyse.CC = "0.5";
                                    analyse.DD = "0.5";
                                    analyse.VOil = "10";
                                    analyse.VGas = "10";
                                    analyse.DOil = "0.1";
                                    analyse.DGas = "0.1";
                                    analyse.DChrom = "0.00036";
                                }

                                bool isSamplingPlaceExistDb = false;
                                // A sampling place new to this equipment gets a tree node at once,
                                // so no rebuild is needed.
                                foreach (var samplingPlaceDb in samplePlaces)
                                {
                                    if (samplingPlaceDb.Equals(analyse.SamplingPlace))
                                    {
                                        isSamplingPlaceExistDb = true;
                                    }
                                }

                                if (!isSamplingPlaceExistDb)
                                {
                                    if (SelectedTreeNode.Level == 3)
                                    {
                                        // Under equipment the new node is a child. Under a
                                        // sampling place it becomes a sibling below the same
                                        // equipment.
                                        SelectedTreeNode.Children.Add(new TreeNode(SelectedTreeNode)
                                        {
                                            Name = analyse.SamplingPlace,
                                            Level = SelectedTreeNode.Level + 1,
                                            Color = "Black"
                                        });
                                    }

                                    if (SelectedTreeNode.Level == 4)
                                    {
                                        SelectedTreeNode.Parent.Children.Add(new TreeNode(SelectedTreeNode.Parent)
                                        {
                                            Name = analyse.SamplingPlace,
                                            Level = SelectedTreeNode.Parent.Level + 1,
                                            Color = "Black"
                                        });
                                    }
                                }


                                int selectKeyAnalyse;
                                // An analysis with the same date string replaces the stored one.
                                // Otherwise it gets the next key and is inserted.
                                if (AnalyseExist(analyse, out selectKeyAnalyse))
                                {
                                    analyse.Key = selectKeyAnalyse;
                                    Connection.UpdateAnalyseInBase(analyse, SelectedTransformer.Key);
                                }
                                else
                                {
                                    analyse.Key = Connection.GetLastId("AnalysPassportTable", "AnalysPassportTableKey") + 1;
                                    Connection.InsertAnalyseToBase(new List<Analyse> { analyse }, SelectedTransformer.Key);
                                }

                                // Reloads the list and checks the two newest analyses.
                                GetAllAnalyses(true);
                            }

                            // Runs for every dialog result, including cancel, and reselects the
                            // newest analysis.
                            GetDataFromSelectedNode();
                        });
            }

            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Существует ли анализ в базе
        /// </summary>
        /// <returns>true - уже существует, false - нет в базе</returns>
        private bool AnalyseExist(Analyse analyse, out int keyAnalyse)
        {
            // Looks for a stored analysis of this equipment with exactly the same date text and
            // returns its key. Any error is logged and treated as "not found".
            keyAnalyse = 0;
            try
            {
                // Dates come from every equipment with the same name. The key query below also
                // filters by equipment key, so a match on another equipment finds no key and the
                // loop goes on.
                var selectAnalyses = Connection.GetStringCollection("SELECT AnalysDate FROM AnalysPassportTable INNER JOIN TransformerPassportTable ON AnalysPassportTable.TransformerKey=TransformerPassportTable.TransformerKey WHERE TransformerPassportTable.TransformerName='" + SqlText(SelectedTransformer.TransformerName) + "'", "AnalysDate");
                foreach (var analyseDate in selectAnalyses)
                {
                    if (analyse.AnalyseDate.Equals(analyseDate))
                    {
                        var selectKeyList = new List<string>(Connection.GetStringCollection("SELECT AnalysPassportTableKey FROM AnalysPassportTable WHERE TransformerKey=" + SelectedTransformer.Key + " AND AnalysDate='" + SqlText(analyse.AnalyseDate) + "';", "AnalysPassportTableKey"));
                        if (selectKeyList.Count > 0)
                        {
                            keyAnalyse = Convert.ToInt32(selectKeyList[0]);
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Команда удаления анализа
        /// </summary>
        public ICommand DeleteAnalyseCommand { get; set; }

        /// <summary>
        /// Удаление анализа
        /// </summary>
        public void DeleteAnalyse(object sender)
        {
            // The sender is the list of selected analyses. Each one is deleted by key after one
            // confirmation.
            if (sender == null)
            {
                return;
            }

            var deleteAnalyses = ((IList)sender).Cast<Analyse>().Select(analyse => analyse.Key).ToList();
            if (deleteAnalyses.Count == 0)
            {
                return;
            }

            if (MessageBox.Show(Properties.Resources.EnergyViewModel_DeleteItem_ReallyDeleteValue,
                    Properties.Resources.EnergyViewModel_DeleteItem_DeleteInDb, MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation) == MessageBoxResult.No)
            {
                return;
            }

            // Iterates over a copy because Remove changes Analyses during the loop.
            foreach (var analyse in Analyses.ToList())
            {
                if (!deleteAnalyses.Contains(analyse.Key))
                {
                    continue;
                }

                var newQuery = "DELETE FROM AnalysPassportTable WHERE AnalysPassportTableKey='" + analyse.Key + "';";
                Connection.NonExecuteQuery(newQuery);
                Analyses.Remove(analyse);
            }
            // Re-checks the two newest remaining analyses and unchecks the rest. With 3 left,
            // indexes 1 and 2 are checked and index 1 becomes LastCheckedAnalyse.
            for (int i = 0; i < Analyses.Count; i++)
            {
                if (i == Analyses.Count - 2 || i == Analyses.Count - 1)
                {
                    Analyses[i].IsChecked = true;
                    if (i == Analyses.Count - 2)
                    {
                        LastCheckedAnalyse = Analyses[i];
                    }
                }
                else
                {
                    Analyses[i].IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Команда сохранения в базе паспортных данных
        /// </summary>
        public ICommand SaveTransformerDataCommand { get; set; }

        /// <summary>
        /// Сохранение в базе паспортных данных
        /// </summary>
        public void SaveTransformerData()
        {
            // Saves the passport of the selected equipment: an INSERT for equipment added through
            // AddItem, otherwise an UPDATE of its row. Lookup keys are resolved from the displayed
            // names.
            try
            {
                // Station and place are validated before the required-field checks, so new names
                // are added to their tables even if saving stops below.
                Validation(SelectedTransformer.Station, StationList, "TransformerStation");
                Validation(SelectedTransformer.Place, PlaceList, "TransformerPlace");

                // Plant, capacity or phase, and oil type are required. A missing value shows a
                // message and nothing else is written.
                if (SelectedTransformer.Plant != null)
                {
                    Validation(SelectedTransformer.Plant, PlantList, "Plant");
                }
                else
                {
                    MessageBox.Show(Properties.Resources.EnergyViewModel_SaveData_NotSetPlant);
                    return;
                }

                if (SelectedTransformer.TransformerCapacity != null)
                {
                    Validation(SelectedTransformer.TransformerCapacity, CapacityList, "TransformerCapacity");
                }
                else
                {
                    MessageBox.Show(SelectedTransformer.DeviceType == DeviceType.Transformer
                        ? Properties.Resources.EnergyViewModel_SaveData_NotSetCapacity
                        : Properties.Resources.EnergyViewModel_SaveData_NotSetPhase);
                    return;
                }

                if (SelectedTransformer.OilType != null)
                {
                    Validation(SelectedTransformer.OilType, OilTypeList, "OilType");
                }
                else
                {
                    MessageBox.Show(Properties.Resources.EnergyViewModel_SaveData_NotSetOilType);
                    return;
                }

                int newKeyTransformer;

                if (_addingTransform)
                {


                    // A model is required for transformers. Enters without one get "-".
                    if (SelectedTransformer.TransformerModel != null)
                    {
                        Validation(SelectedTransformer.TransformerModel, ModelList, "TransformerModel");
                    }
                    else
                    {
                        if (SelectedTransformer.DeviceType == DeviceType.Transformer)
                        {
                            MessageBox.Show(Properties.Resources.EnergyViewModel_SaveData_NotSetTransformerType);
                            return;
                        }

                        SelectedTransformer.TransformerModel = "-";
                    }
                    if (SelectedTransformer.VoltageClass == null)
                    {
                        MessageBox.Show(Properties.Resources.EnergyViewModel_SaveData_NotSetVoltageClasss);
                        return;
                    }

                    // A missing subclass is derived from the class name; for example, "110-150 кВ"
                    // becomes "В 110 кВ". The "Т 110-500 кВ" class must have it chosen explicitly.
                    if (SelectedTransformer.VoltageSubclass == null)
                    {
                        if (SelectedTransformer.VoltageClass.Equals("Т 35 кВ"))
                        {
                            SelectedTransformer.VoltageSubclass = "Т 35 кВ";
                        }
                        else if (SelectedTransformer.VoltageClass.Equals("110-150 кВ"))
                        {
                            SelectedTransformer.VoltageSubclass = "В 110 кВ";
                        }
                        else if (SelectedTransformer.VoltageClass.Equals("220-330 кВ"))
                        {
                            SelectedTransformer.VoltageSubclass = "В 220 кВ";
                        }
                        else if (SelectedTransformer.VoltageClass.Equals("Т 110-500 кВ"))
                        {
                            MessageBox.Show(Properties.Resources.Msg_VoltageSubclassNotSet_STO);
                            return;
                        }
                        else
                        {
                            SelectedTransformer.VoltageSubclass = "-";
                        }
                    }

                    if (SelectedTransformer.RpnType == null)
                    {
                        SelectedTransformer.RpnType = "-";
                    }

                    // The next key is the highest stored key plus 1, read just before the insert.
                    newKeyTransformer = Connection.GetLastId("TransformerPassportTable", "TransformerKey") + 1;

                    // Station and place keys come from the tree: on a place node (level 2) the
                    // node is the place, otherwise its parent is. New equipment starts with colour
                    // "Black" and the fixed defect keys.
                    var query =
                    "INSERT INTO TransformerPassportTable(TransformerKey, TransformerStationKey, TransformerPlaceKey, ReportName, TransformerName, PlantKey, PlantNum, CreateDate, BeginWorkDate, TransformerModelKey, VoltageClassKey, TransformerCapacityKey, OilTypeKey, OilProtectionTypeKey, NextAnalysDate, FrequentlyControlled, KeyDefect, KeyViewDefect, KeyMainGasDefect, KeyRelativeSpeedDefect, KeyElaboration, Volume, VoltageSubclassKey, RpnTypeKey) VALUES ('" +
                        newKeyTransformer + "','" +
                        Connection.GetIdByName("TransformerStation", "TransformerStation", SelectedTreeNode.Level == 2 ? SelectedTreeNode.Parent.Name : SelectedTreeNode.Parent.Parent.Name, "TransformerStationKey") + "','" +
                        Connection.GetIdByName("TransformerPlace", "TransformerPlace", SelectedTreeNode.Level == 2 ? SelectedTreeNode.Name : SelectedTreeNode.Parent.Name, "TransformerPlaceKey") + "','report','" +
                        SqlText(_nameTransform) + "','" +
                        Connection.GetIdByName("Plant", "Plant", SelectedTransformer.Plant, "PlantKey") + "','" +
                        SqlText(Convert.ToString(SelectedTransformer.PlantNum)) + "','" +
                        SelectedTransformer.CreateDate.ToString(_culture) + "','" +
                        SelectedTransformer.BeginWorkDate.ToString(_culture) + "','" +
                        Connection.GetIdByName("TransformerModel", "TransformerModel", SelectedTransformer.TransformerModel, "TransformerModelKey") + "','" +
                        Connection.GetIdByName("VoltageClass", "VoltageClass", SelectedTransformer.VoltageClass, "VoltageClassKey") + "','" +
                        Connection.GetIdByName("TransformerCapacity", "TransformerCapacity", SelectedTransformer.TransformerCapacity, "TransformerCapacityKey") + "','" +
                        Connection.GetIdByName("OilType", "OilType", SelectedTransformer.OilType, "OilTypeKey") + "','" +
                        Connection.GetIdByName("OilProtectionType", "OilProtectionType", SelectedTransformer.OilProtectionType, "OilProtectionTypeKey") + "','" +
                        SelectedTransformer.NextAnalyseDate.ToString(_culture) + "','" +
                        "Black" + "','" +
                        14.ToString() + "','" +
                        5.ToString() + "','" +
                        28.ToString() + "','" +
                        29.ToString() + "','" +
                        17.ToString() + "','" +
                        SqlText(Convert.ToString(SelectedTransformer.Volume)) + "','" +
                        Connection.GetIdByName("VoltageSubclass", "VoltageSubclassName", SelectedTransformer.VoltageSubclass, "VoltageSubclassKey") + "','" +
                        Connection.GetIdByName("RpnType", "RpnType", SelectedTransformer.RpnType, "RpnTypeKey") + "');";

                    Connection.NonExecuteQuery(query);

                    _addingTransform = false;

                    IsEnabledTree = true;
                    MessageBox.Show(Properties.Resources.EnergyViewModel_SaveData_EquipmentAddedInDb);
                }
                else
                {
                    newKeyTransformer = SelectedTransformer.Key;

                    // The UPDATE also writes the current colour and defect keys, and resolves
                    // every lookup name to its key again.
                    var query =
                        "UPDATE TransformerPassportTable SET " +
                        "TransformerKey=" + newKeyTransformer + ", " +
                        "TransformerStationKey=" + Connection.GetIdByName("TransformerStation", "TransformerStation", SelectedTreeNode.Level == 2 ? SelectedTreeNode.Parent.Name : SelectedTreeNode.Parent.Parent.Name, "TransformerStationKey") + ", " +
                        "TransformerPlaceKey=" + Connection.GetIdByName("TransformerPlace", "TransformerPlace", SelectedTreeNode.Level == 2 ? SelectedTreeNode.Name : SelectedTreeNode.Parent.Name, "TransformerPlaceKey") + ", " +
                        "ReportName='" + "report" + "', " +
                        "TransformerName='" + SqlText(SelectedTransformer.TransformerName) + "', " +
                        "PlantKey=" + Connection.GetIdByName("Plant", "Plant", SelectedTransformer.Plant, "PlantKey") + ", " +
                        "PlantNum='" + SqlText(Convert.ToString(SelectedTransformer.PlantNum)) + "', " +
                        "CreateDate='" + SelectedTransformer.CreateDate.ToString(_culture) + "', " +
                        "BeginWorkDate='" + SelectedTransformer.BeginWorkDate.ToString(_culture) + "', " +
                        "TransformerModelKey=" + Connection.GetIdByName("TransformerModel", "TransformerModel", SelectedTransformer.TransformerModel, "TransformerModelKey") + ", " +
                        "VoltageClassKey=" + Connection.GetIdByName("VoltageClass", "VoltageClass", SelectedTransformer.VoltageClass, "VoltageClassKey") + ", " +
                        "TransformerCapacityKey=" + Connection.GetIdByName("TransformerCapacity", "TransformerCapacity", SelectedTransformer.TransformerCapacity, "TransformerCapacityKey") + ", " +
                        "OilTypeKey=" + Connection.GetIdByName("OilType", "OilType", SelectedTransformer.OilType, "OilTypeKey") + ", " +
                        "OilProtectionTypeKey=" + Connection.GetIdByName("OilProtectionType", "OilProtectionType", SelectedTransformer.OilProtectionType, "OilProtectionTypeKey") + ", " +
                        "NextAnalysDate='" + SelectedTransformer.NextAnalyseDate.ToString(_culture) + "', " +
                        "FrequentlyControlled='" + SqlText(SelectedTransformer.Color) + "', " +
                        "KeyDefect=" + SelectedTransformer.KeyDefect + ", " +
                        "KeyViewDefect=" + SelectedTransformer.ViewDefect + ", " +
                        "KeyMainGasDefect=" + SelectedTransformer.MainGasDefect + ", " +
                        "KeyRelativeSpeedDefect=" + SelectedTransformer.RelativeSpeedDefect + ", " +
                        "KeyElaboration=" + SelectedTransformer.ElaborationDefect + ", " +
                        "Volume='" + SqlText(Convert.ToString(SelectedTransformer.Volume)) + "', " +
                        "VoltageSubclassKey='" + Connection.GetIdByName("VoltageSubclass", "VoltageSubclassName", SelectedTransformer.VoltageSubclass, "VoltageSubclassKey") + "', " +
                        "RpnTypeKey='" + Connection.GetIdByName("RpnType", "RpnType", SelectedTransformer.RpnType, "RpnTypeKey") + "'" +
                        " WHERE TransformerKey=" + newKeyTransformer + ";";

                    Connection.NonExecuteQuery(query);
                }


                // Saved first, so the tree rebuild below reselects this equipment.
                LastTransformer = newKeyTransformer;
                UpdateTree();
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Перестроение дерева с учетом выбранного фильтра оборудования
        /// </summary>
        private void UpdateTree()
        {
            // Rebuilds the tree with the checked equipment filter, no class filter and the current
            // colour filter, then reselects LastTransformer.
            var filterName = string.Empty;
            foreach (var equipmentFilter in EquipmentsList.Where(filter => filter.IsChecked))
            {
                filterName = equipmentFilter.Name;
            }
            GetBase(filterName, 0, GetColorFiltering());
            GetLastTransformer();
        }

        /// <summary>
        /// Проверка и добавление в список иного значения
        /// </summary>
        /// <param name="newValue">Новое значение</param>
        /// <param name="oldCollection">Старый список значений</param>
        /// <param name="tableName">Таблица добавления</param>
        private void Validation(string newValue, ObservableCollection<string> oldCollection, string tableName)
        {
            // Exact, case-sensitive match. A new value is added to both the in-memory list and the
            // named table. A null value throws.
            var find = oldCollection.Any(value => newValue.Equals(value));
            if (find)
            {
                return;
            }

            oldCollection.Add(newValue);
            Connection.AddNewValueToBase(newValue, tableName);
        }

        /// <summary>
        /// Экранирование кавычек в строковом значении запроса
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles single quotes so names can be placed inside SQL string literals; for
            // example, it's becomes it''s. Null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Команда добавления класса напряжения в базу
        /// </summary>
        public ICommand AddVoltageClassCommand { get; set; }

        /// <summary>
        /// Добавление класса напряжения
        /// </summary>
        public void AddVoltageClass()
        {
            // Adds a voltage class under a level-2 category node. The user enters limit values in
            // a dialog, and the class is saved with one table, or three for enters.
            try
            {
                if (SelectedSetupNode.Level != 2)
                {
                    return;
                }

                string voltageClassName;

                if (!InputWindow.TextBoxInputShow(Properties.Resources.EnergyViewModel_AddVoltageClass_InputVoltageClassName, out voltageClassName))
                {
                    return;
                }

                // Node created with the parent of the selected category. It is selected after the
                // setup tree is rebuilt.
                var newNode = new TreeNode(SelectedSetupNode.Parent)
                {
                    Level = 2,
                    Name = voltageClassName
                };

                var save = false;

                var voltClass = new List<SetupTable>();

                if (SelectedSetupNode.Name.Equals(Properties.Resources.EnergyViewModel_GetSetupTree_TransformerGasConcentrationSet))
                {
                    // IsTransform is set through its setter, which also reloads the passport
                    // lists, and is passed to SaveVoltageClass.
                    IsTransform = true;
                    var contextTransformer = new SysavanPlugin.Controls.TransformerSetupControl
                    {
                        SelectedVoltageClass = new SetupTable()
                    };

                    SysavanPlugin.Controls.WindowShower.Show("OK", Properties.Resources.EnergyViewModel_AddVoltageClass_LimitValueConcentrationTransformer, new SysavanPlugin.Controls.TransformerSetupControl(),
                        contextTransformer, b =>
                        {
                            if (b.HasValue && b.Value)
                            {
                                // The callback fills voltClass and sets save. Both are read after
                                // Show returns.
                                voltClass.Add(contextTransformer.SelectedVoltageClass);

                                save = true;
                            }
                        });
                }
                else if (SelectedSetupNode.Name.Equals(Properties.Resources.EnergyViewModel_GetSetupTree_EnterGasConcentrationSet) ||
                         SelectedSetupNode.Name.Equals(Properties.Resources.EnergyViewModel_GetSetupTree_AbsSpeedEnterSet))
                {
                    IsTransform = false;
                    var contextEnter = new SysavanPlugin.Controls.EnterSetupControl
                    {
                        SelectedVoltageClass = new SetupTable(),
                        SelectedVoltageClassGuarantee = new SetupTable(),
                        SelectedVoltageClassAbsSpeed = new SetupTable()
                    };

                    SysavanPlugin.Controls.WindowShower.Show("OK", Properties.Resources.EnergyViewModel_AddVoltageClass_LimitValueConcentrationAndAbsSpeed, new SysavanPlugin.Controls.EnterSetupControl(),
                        contextEnter, b =>
                        {
                            if (b.HasValue && b.Value)
                            {
                                // Enter classes are saved as three tables: plain limits, guarantee
                                // limits and absolute speed, matching Guarantee codes 1, 2 and 3
                                // in the setup tree.
                                voltClass.Add(contextEnter.SelectedVoltageClass);
                                voltClass.Add(contextEnter.SelectedVoltageClassGuarantee);
                                voltClass.Add(contextEnter.SelectedVoltageClassAbsSpeed);

                                save = true;
                            }
                        });
                }
                if (save)
                {
                    Connection.SaveVoltageClass(voltageClassName, voltClass, IsTransform);
                    // The tree is cleared first because GetSetupTree only appends roots.
                    TreeSetupItems.Clear();
                    GetSetupTree();
                    SelectedSetupNode = newNode;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Команда сохранения изменений класса напряжения
        /// </summary>
        public ICommand SaveEditableVoltageClassCommand { get; set; }

        /// <summary>
        /// Сохранение изменений класса напряжения
        /// </summary>
        public void SaveEditableVoltageClass()
        {
            // Saves SelectedSetupTable after confirmation for a level-3 class or an IEEE class at
            // level 2. GetSetupData chose that table.
            if (SelectedSetupNode == null)
            {
                return;
            }

            if (SelectedSetupNode.Level == 3 ||
                (SelectedSetupNode.Parent.Name.Equals("IEEE") && SelectedSetupNode.Level == 2))
            {
                if (MessageBox.Show(Properties.Resources.EnergyViewModel_DoubleClickOnAnalyse_ReallyUpdateValueDb,
                        Properties.Resources.EnergyViewModel_DoubleClickOnAnalyse_EditValueDb, MessageBoxButton.YesNo,
                        MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return;
                }

                Connection.SavingChangesVoltageClass(SelectedSetupTable);
            }
        }

        /// <summary>
        /// Команда удаления класса напыжения из базы
        /// </summary>
        public ICommand DeleteVoltageClassCommand { get; set; }

        /// <summary>
        /// Удаление класса напряжения из базы
        /// </summary>
        public void DeleteVoltageClass()
        {
            // IEEE classes and the second standard's classes cannot be deleted here.
            if (SelectedSetupNode.Level == 2 && SelectedSetupNode.Parent.Name.Equals("IEEE") ||
                SelectedSetupNode.Level == 3 &&
                SelectedSetupNode.Parent.Parent.Name.Equals(Properties.Resources.EnergyViewModel_GetSetupData_СТО_34_01_23_003_2019_ПАО_Zaltalix))
            {
                return;
            }

            if (SelectedSetupNode.Level == 3)
            {
                // Cuts the name before " (", so "110 kV (x)" becomes "110 kV". The -1 also drops
                // the space before the bracket.
                var selectVolt = SelectedSetupNode.Name.Contains("(")
                    ? SelectedSetupNode.Name.Substring(0, SelectedSetupNode.Name.IndexOf("(", StringComparison.Ordinal) - 1)
                    : SelectedSetupNode.Name;

                var key = Connection.GetIdByName("VoltageClass", "VoltageClass", selectVolt, "VoltageClassKey");

                // Classes with keys up to 13 are not deleted.
                if (key <= 13)
                {
                    return;
                }

                if (MessageBox.Show(Properties.Resources.EnergyViewModel_DeleteItem_ReallyDeleteValue,
                        Properties.Resources.EnergyViewModel_DeleteItem_DeleteInDb, MessageBoxButton.YesNo,
                        MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return;
                }

                // The class's setup rows are deleted first, then the class row by name, and the
                // setup tree is rebuilt.
                var query = "DELETE FROM SetupTable WHERE VoltageClassKey='" + key + "'";

                Connection.NonExecuteQuery(query);

                query = "DELETE FROM VoltageClass WHERE VoltageClass='" + SqlText(selectVolt) + "'";

                Connection.NonExecuteQuery(query);

                TreeSetupItems.Clear();
                GetSetupTree();
            }
        }
        #endregion

        #region Program started and closing

        /// <summary>
        /// Creates the daily dump before connecting, then builds the setup tree and reopens the
        /// last equipment. A failed connection shows an error and leaves both trees empty.
        /// </summary>
        public void Initialization()
        {
            CheckBackup();
            if (Connect(false))
            {
                GetSetupTree();
                GetLastTransformer();
            }
            else
            {
                MessageBox.Show(Properties.Resources.EnergyViewModel_Initialization_ConnectionFailed,
                    Properties.Resources.EnergyViewModel_Initialization_ConnectionError, MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
        #endregion


        public ICommand AnalyseCheckedCommand { get; set; }
        /// <summary>
        /// Keeps two analyses checked: LastCheckedAnalyse and the one just clicked. For example,
        /// with A and B checked and B last, checking C unchecks A and makes C the last; checking D
        /// next unchecks B. Unchecking the selected analysis is undone.
        /// </summary>
        public void AnalyseChecked()
        {
            if (SelectedAnalyse.IsChecked)
            {
                foreach (var analyse in Analyses)
                {
                    // LastCheckedAnalyse is skipped, so it stays checked. It must not be null
                    // here.
                    if (analyse.Key != LastCheckedAnalyse.Key)
                    {
                        if (analyse.Key == SelectedAnalyse.Key)
                        {
                            analyse.IsChecked = true;
                        }
                        else
                        {
                            if (analyse.IsChecked)
                            {
                                analyse.IsChecked = false;
                            }
                        }
                    }
                }
            }
            else
            {
                SelectedAnalyse.IsChecked = true;
            }

            LastCheckedAnalyse = SelectedAnalyse;

            PluginRun();
        }


        /// <summary>
        /// Команда конвертации базы энергетик 2
        /// </summary>
        public ICommand MdbConverterCommand { get; set; }

        /// <summary>
        /// Конвертация базы энергетик 2
        /// </summary>
        public void ConvertMdbToDb()
        {
            // Converts a chosen .mdb file into a .db file with the same name in the same folder.
            var openMdbDialogue = new OpenFileDialog
            {
                Filter = "Microsoft Access Database (*.mdb)|*.mdb",
                RestoreDirectory = true
            };

            if (openMdbDialogue.ShowDialog() == true)
            {
                var converter = new AccessConverter.AccessToSqliteConverter();
                converter.FileName = openMdbDialogue.FileName;
                string newDbPath = openMdbDialogue.FileName.Replace(".mdb", ".db");

                MessageBox.Show(converter.Connect(true, newDbPath)
                    ? Properties.Resources.EnergyViewModel_ConverterThread_DbEnergetic2Converted
                    : Properties.Resources.EnergyViewModel_ConverterThread_DbEnergetic2ConvertedFailed,
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Конвертация базы энергетик 2 во врем запуска программы
        /// </summary>
        private void MdbToDbConverter(string dbPath)
        {
            // The conversion runs under the Russian culture, and the previous culture is restored
            // afterwards.
            var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
            var converter = new AccessConverter.AccessToSqliteConverter();
            converter.FileName = OldBasePath;

            // True creates a new database without a source. False converts OldBasePath into
            // dbPath.
            if (_createNewDb)
            {
                MessageBox.Show(converter.Connect(false, string.Empty)
                    ? Properties.Resources.EnergyViewModel_MdbToDbConverter_DbEnergetic3Created
                    : Properties.Resources.EnergyViewModel_MdbToDbConverter_DbEnergetic3CreationFailed,
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(converter.Connect(true, dbPath)
                    ? Properties.Resources.EnergyViewModel_ConverterThread_DbEnergetic2Converted
                    : Properties.Resources.EnergyViewModel_ConverterThread_DbEnergetic2ConvertedFailed,
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
        }

        /// <summary>
        /// Создание пустой базы при первом запуске программы или отказе от конвертации
        /// </summary>
        private bool CreateSqliteDb()
        {
            // Copies the template database from the current directory. File.Copy throws when the
            // target exists, which is logged and returned as false.
            try
            {
                File.Copy(Environment.CurrentDirectory + @"\temp_with_data.db", EnergeticDbPath);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Получение состояния первого запуска и базы
        /// </summary>
        private void GetEnergy2Base()
        {
            // First-start flow: keep an existing database, or rename it aside with a timestamp,
            // then import from an old install or create an empty database.
            try
            {
                if (File.Exists(EnergeticDbPath))
                {
                    if (MessageBox.Show(Properties.Resources.EnergyViewModel_GetEnergy2Base_UseExistBase, Properties.Resources.EnergyViewModel_GetEnergy2Base_FindedDbEnergetic3,
                            MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        FirstStart = false;
                        return;
                    }

                    // The old file is kept as "database dd-MM-yyyy H-mm-ss.db" in the same folder,
                    // so the name "database.db" becomes free.
                    File.Move(EnergeticDbPath, EnergeticDbPath.Replace("database.db", "database " + DateTime.Now.ToString("dd-MM-yyyy H-mm-ss") + ".db"));
                }

                // A non-empty value means an old install exists. Its folder is expected to hold
                // database.mdb.
                var oldPath = Registr.GetRegistrValue("Rennodex\\Energy", "Activator");
                if (!oldPath.Equals(""))
                {
                    if (MessageBox.Show(Properties.Resources.EnergyViewModel_GetEnergy2Base_ImportEnergetic2,
                            Properties.Resources.EnergyViewModel_GetEnergy2Base_FindedEnergetic2, MessageBoxButton.YesNo,
                            MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    {
                        // Declining the import creates an empty database. FirstStart is cleared
                        // only when that copy succeeds.
                        if (CreateSqliteDb())
                        {
                            FirstStart = false;
                        }
                    }
                    else
                    {
                        CreateSqliteDb();
                        // Keeps everything up to the last backslash; for example, "D:\Old\app.exe"
                        // gives "D:\Old\database.mdb".
                        OldBasePath = oldPath.Substring(0, oldPath.LastIndexOf('\\') + 1) + "database.mdb";
                        _createNewDb = false;
                        MdbToDbConverter(EnergeticDbPath);
                        FirstStart = false;
                    }
                }
                else
                {
                    if (MessageBox.Show(Properties.Resources.EnergyViewModel_GetEnergy2Base_NotFoundEnergetic2, Properties.Resources.EnergyViewModel_GetEnergy2Base_CreateNewEnergetic3,
                            MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    {
                        // Declining keeps FirstStart true, so the same questions come back at the
                        // next start.
                        FirstStart = true;
                    }
                    else
                    {
                        if (CreateSqliteDb())
                        {
                            FirstStart = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Запуск программы с аргументами
        /// </summary>
        [SuppressMessage("ReSharper", "TailRecursiveCall")]
        private void RunWithArguments()
        {
            // Index 0 is the executable. An integer at index 1 becomes LastTransformer and is
            // saved. For example, "app.exe 42" reopens key 42. A non-number is logged and ignored.
            try
            {
                _args = Environment.GetCommandLineArgs();

                if (_args.Length >= 2 && !string.IsNullOrEmpty(_args[1]))
                {
                    LastTransformer = int.Parse(_args[1]);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }
        /// <summary>
        /// Команда вызова справки
        /// </summary>
        public ICommand HelpCommand { get; set; }

        /// <summary>
        /// Вызов справки
        /// </summary>
        public void HelpShow()
        {
            // On 64-bit Windows the key is read from the Wow6432Node view. Its AppProgram value is
            // started with the "/Energetic 3" argument.
            var myKey = Environment.Is64BitOperatingSystem ? Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Rennodex\\Browser") : Registry.LocalMachine.OpenSubKey("SOFTWARE\\Rennodex\\Browser");

            var path = myKey != null ? myKey.GetValue("AppProgram").ToString() : "";
            new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = path,
                    Arguments = "/Energetic 3"
                }
            }.Start();
        }

        /// <summary>
        /// Команда вывода информации о программе
        /// </summary>
        public ICommand AboutProgramCommand { get; set; }

        /// <summary>
        /// Вывод информации о программе
        /// </summary>
        public void AboutProgram()
        {
            // Shows the file version and a fixed checksum string, which is a literal and not
            // computed here.
            var versionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);

            var advancedAboutInfo = new AdvancedAboutInfo
            {
                Product = Properties.Resources.EnergyViewModel_AboutProgram_Taldavel_Энергетик_3_0,
            };

            advancedAboutInfo.AdvancedItems.Add(new AdvancedItem(Properties.Resources.EnergyViewModel_AboutProgram_Версия, versionInfo.FileVersion));
            advancedAboutInfo.AdvancedItems.Add(new AdvancedItem(Properties.Resources.EnergyViewModel_AboutProgram_Контрольная_сумма, "183CFADACAE1872240739164795EBCB4"));
            AboutDialog.Show(null, null, advancedAboutInfo);
        }

        /// <summary>
        /// Команда усреднения анализов
        /// </summary>
        public ICommand AverageAnalysisCommand { get; set; }

        /// <summary>
        /// Усреднение анализов и сохранение в базу
        /// </summary>
        public void AverageAnalysis(object sender)
        {
            // The sender is the list of selected analyses, and at least two are needed. Their
            // average is inserted as a new analysis, and the originals can be deleted afterwards.
            var checkedAnalysList = (IList)sender;
            if (checkedAnalysList.Count < 2)
            {
                MessageBox.Show(Properties.Resources.EnergyViewModel_AverageAnalysis_MinimalTwoAnalyses);
                return;
            }

            var dates = string.Empty;

            foreach (var item in checkedAnalysList)
            {
                dates += DateTime.Parse(((Analyse)item).AnalyseDate, _culture).ToShortDateString() + "\n";
            }

            if (MessageBox.Show(string.Format(Properties.Resources.EnergyViewModel_AverageAnalysis_ReallyAverage, dates),
                    Properties.Resources.EnergyViewModel_AverageAnalysis_Average, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
            {
                return;
            }

            // AverageAnalyses overwrites the values and key of the last selected analysis itself.
            // Its key is saved and restored so DeleteAnalyse can still find the original.
            var averagedSource = (Analyse)checkedAnalysList[checkedAnalysList.Count - 1];
            var sourceKey = averagedSource.Key;
            Connection.InsertAnalyseToBase(new List<Analyse> { AverageAnalyses(checkedAnalysList) }, SelectedTransformer.Key);
            averagedSource.Key = sourceKey;

            if (MessageBox.Show(Properties.Resources.EnergyViewModel_AverageAnalysis_DeleteAfterAverage, Properties.Resources.EnergyViewModel_DeleteItem_DeleteInDb,
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                DeleteAnalyse(sender);
            }

            GetDataFromSelectedNode();
        }

        /// <summary>
        /// Averages the first part of each component's value. For example, H2 values "10+5+1" and
        /// "20+7+1" give "15+0+0". The result takes its date and other fields from the last item
        /// and gets the next free key.
        /// </summary>
        private Analyse AverageAnalyses(IList analyses)
        {
            var newAnalyse = (Analyse)analyses[analyses.Count - 1];
            var count = analyses.Count;
            var ch4 = 0d;
            var c2h2 = 0d;
            var c2h4 = 0d;
            var c2h6 = 0d;
            var co = 0d;
            var co2 = 0d;
            var o2 = 0d;
            var n2 = 0d;
            var h2o = 0d;
            var ionol = 0d;
            var h2 = 0d;
            foreach (var item in analyses)
            {
                // Parsed with the Russian culture, so stored values must use that number format.
                h2 += double.Parse(((Analyse)item).H2.MeasuredValue.Split('+')[0], _culture);
                ch4 += double.Parse(((Analyse)item).CH4.MeasuredValue.Split('+')[0], _culture);
                c2h2 += double.Parse(((Analyse)item).C2H2.MeasuredValue.Split('+')[0], _culture);
                c2h4 += double.Parse(((Analyse)item).C2H4.MeasuredValue.Split('+')[0], _culture);
                c2h6 += double.Parse(((Analyse)item).C2H6.MeasuredValue.Split('+')[0], _culture);
                co += double.Parse(((Analyse)item).CO.MeasuredValue.Split('+')[0], _culture);
                co2 += double.Parse(((Analyse)item).CO2.MeasuredValue.Split('+')[0], _culture);
                o2 += double.Parse(((Analyse)item).O2.MeasuredValue.Split('+')[0], _culture);
                n2 += double.Parse(((Analyse)item).N2.MeasuredValue.Split('+')[0], _culture);
                h2o += double.Parse(((Analyse)item).H2O.MeasuredValue.Split('+')[0], _culture);
                ionol += double.Parse(((Analyse)item).Ionol.MeasuredValue.Split('+')[0], _culture);
            }

            newAnalyse.H2.MeasuredValue = (h2 / count) + "+" + "0" + "+" + "0";
            newAnalyse.CH4.MeasuredValue = (ch4 / count) + "+" + "0" + "+" + "0";
            newAnalyse.C2H2.MeasuredValue = (c2h2 / count) + "+" + "0" + "+" + "0";
            newAnalyse.C2H4.MeasuredValue = (c2h4 / count) + "+" + "0" + "+" + "0";
            newAnalyse.C2H6.MeasuredValue = (c2h6 / count) + "+" + "0" + "+" + "0";
            newAnalyse.CO.MeasuredValue = (co / count) + "+" + "0" + "+" + "0";
            newAnalyse.CO2.MeasuredValue = (co2 / count) + "+" + "0" + "+" + "0";
            newAnalyse.O2.MeasuredValue = (o2 / count) + "+" + "0" + "+" + "0";
            newAnalyse.N2.MeasuredValue = (n2 / count) + "+" + "0" + "+" + "0";
            newAnalyse.H2O.MeasuredValue = (h2o / count) + "+" + "0" + "+" + "0";
            newAnalyse.Ionol.MeasuredValue = (ionol / count) + "+" + "0" + "+" + "0";
            newAnalyse.Key = Connection.GetLastId("AnalysPassportTable", "AnalysPassportTableKey") + 1;
            return newAnalyse;
        }

        public ICommand ImportAnalysisCommand { get; set; }
        /// <summary>
        /// The import control serves as both view and data context. Checked analyses are added to
        /// the selected equipment, and the import connection is closed whatever the result.
        /// </summary>
        public void ImportAnalysis()
        {
            var newImportAnalyseContext = new Controls.ImportAnalyseControl();
            SysavanPlugin.Controls.WindowShower.Show(Properties.Resources.Ui_Import, Properties.Resources.Ui_Import_Analyses, newImportAnalyseContext,
                newImportAnalyseContext, a =>
                {
                    if (a.HasValue && a.Value)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        var selectedAnalysis =
                            newImportAnalyseContext.Analyses.Where(analyse => analyse.IsChecked).ToList();

                        AddAnalysesToEquipment(selectedAnalysis, SelectedTransformer.Key);
                        Mouse.OverrideCursor = Cursors.Arrow;
                        GetDataFromSelectedNode();
                    }

                    if (newImportAnalyseContext.Connection.IsConnectionState())
                    {
                        newImportAnalyseContext.Connection.Close();
                    }

                    newImportAnalyseContext = null;
                });
        }

        /// <summary>
        /// Gives consecutive keys starting after the highest stored key; for example, last key 40
        /// gives 41, 42 and 43 for three analyses.
        /// </summary>
        private void AddAnalysesToEquipment(List<Analyse> analyses, int transformerId)
        {
            int newKeyAnalyse = Connection.GetLastId("AnalysPassportTable", "AnalysPassportTableKey") + 1;
            foreach (var analyse in analyses)
            {
                analyse.Key = newKeyAnalyse;
                Connection.InsertAnalyseToBase(new List<Analyse> { analyse }, transformerId);
                newKeyAnalyse++;
            }
        }

        public ICommand ImportEquipmentsCommand { get; set; }
        /// <summary>
        /// The import control writes into the shared tree and connection. Any dialog result with a
        /// value, true or false, rebuilds the tree and reselects the last imported equipment when
        /// one is reported.
        /// </summary>
        public void ImportEquipments()
        {
            var newImportEquipControl = new Controls.ImportEquipmentsControl
            {
                TreeItemsConsumer = TreeItemsList,
                CurrentConnection = Connection
            };
            SysavanPlugin.Controls.WindowShower.Show("OK", Properties.Resources.Ui_Import_Equipments, 
                newImportEquipControl,
                newImportEquipControl, a =>
                {
                    if (a.HasValue)
                    {
                        if (newImportEquipControl.LastTransformer != 0)
                        {
                            LastTransformer = newImportEquipControl.LastTransformer;
                        }
                        UpdateTree();
                    }

                    if (newImportEquipControl.ExternalConnection.IsConnectionState())
                    {
                        newImportEquipControl.ExternalConnection.Close();
                    }

                    newImportEquipControl = null;
                });
        }

        private string _databasePath;
        /// <summary>
        /// Path opened by Connect when reconnecting. It is set by OpenDatabase and by the restore
        /// commands.
        /// </summary>
        public string DatabasePath
        {
            get { return _databasePath; }
            set
            {
                _databasePath = value;
                OnPropertyChanged("DatabasePath");
            }
        }

        private Visibility _dbSelectorIsEnabled;
        public Visibility DbSelectorIsEnabled
        {
            get { return _dbSelectorIsEnabled; }
            set
            {
                _dbSelectorIsEnabled = value;
                OnPropertyChanged("DbSelectorIsEnabled");
            }
        }

        public ICommand EnableDatabaseSelectorCommand { get; set; }
        public void EnableDatabaseSelector()
        {
            DbSelectorIsEnabled = DbSelectorIsEnabled == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
        }

        public ICommand OpenDatabaseCommand { get; set; }
        /// <summary>
        /// Opens another database file. Connect rebuilds the tree, then the last equipment is
        /// reselected.
        /// </summary>
        public void OpenDatabase()
        {
            var fileDialog = new OpenFileDialog
            {
                Filter = "SQLite Database (*.db)|*.db",
                RestoreDirectory = true
            };

            if (fileDialog.ShowDialog() == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                DatabasePath = fileDialog.FileName;

                if (Connect(true))
                {
                    GetLastTransformer();
                }
                else
                {
                    MessageBox.Show(Properties.Resources.EnergyViewModel_Initialization_ConnectionFailed,
                        Properties.Resources.EnergyViewModel_Initialization_ConnectionError, MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        public ICommand SaveComponentDicCommand { get; set; }
        /// <summary>
        /// Appends the typed synonym to the selected component's setting with a ";" separator. The
        /// duplicate check is a substring test over the whole stored string.
        /// </summary>
        private void SaveComponentDic()
        {
            if (string.IsNullOrEmpty(SelectedComponentFromDic))
            {
                return;
            }

            if (string.IsNullOrEmpty(AddedComponentSynonym))
            {
                return;
            }

            var setting = "Element" + SelectedComponentFromDic;

            if (!_config.AppSettings.Settings[setting].Value.Contains(AddedComponentSynonym))
            {
                _config.AppSettings.Settings[setting].Value += ";" + AddedComponentSynonym;
                _config.Save(ConfigurationSaveMode.Modified);
                AddedComponentSynonym = string.Empty;
                SetSynonymList(SelectedComponentFromDic);
            }
        }

        public ICommand DeleteComponentDiсCommand { get; set; }
        /// <summary>
        /// Removes the selected synonym and one adjacent separator. For example, in "H2;Hydrogen",
        /// removing "Hydrogen" gives "H2;", which becomes "H2" after the separator before it is
        /// removed. Removing "H2" (index 0) gives ";Hydrogen", which becomes "Hydrogen".
        /// </summary>
        private void DeleteComponentDic()
        {
            if (string.IsNullOrEmpty(SelectedComponentFromDic))
            {
                return;
            }

            if (string.IsNullOrEmpty(SelectedSynonymComponent))
            {
                return;
            }

            var setting = "Element" + SelectedComponentFromDic;

            var sourceString = _config.AppSettings.Settings[setting].Value;
            var synonymComponent = sourceString.IndexOf(SelectedSynonymComponent, StringComparison.InvariantCulture);
            string result;

            if (synonymComponent == 0)
            {
                result = sourceString.Replace(SelectedSynonymComponent, string.Empty).Remove(0, 1);
            }
            else
            {
                result = sourceString.Replace(SelectedSynonymComponent, string.Empty).Remove(synonymComponent - 1, 1);
            }

            _config.AppSettings.Settings[setting].Value = result;
            _config.Save(ConfigurationSaveMode.Modified);
            SetSynonymList(SelectedComponentFromDic);
        }

        private string _selectedSynonymComponent;
        public string SelectedSynonymComponent
        {
            get { return _selectedSynonymComponent; }
            set
            {
                _selectedSynonymComponent = value;
                OnPropertyChanged("SelectedSynonymComponent");
            }
        }

        public List<string> ComponentsDictionary { get; set; }

        private string _addedComponentSynonym;
        public string AddedComponentSynonym
        {
            get { return _addedComponentSynonym; }
            set
            {
                _addedComponentSynonym = value;
                OnPropertyChanged("AddedComponentSynonym");
            }
        }

        private ObservableCollection<string> _synonymList;
        public ObservableCollection<string> SynonymList
        {
            get { return _synonymList; }
            set
            {
                _synonymList = value;
                OnPropertyChanged("SynonymList");
            }
        }

        private string _selectedComponentFromDic;
        /// <summary>
        /// Selecting a component reloads its synonym list without raising its own change
        /// notification.
        /// </summary>
        public string SelectedComponentFromDic
        {
            get { return _selectedComponentFromDic; }
            set
            {
                _selectedComponentFromDic = value;
                SetSynonymList(value);
            }
        }

        /// <summary>
        /// Splits the "Element" + component setting on ';'; for example, component "CO" reads
        /// ElementCO.
        /// </summary>
        private void SetSynonymList(string component)
        {
            var setting = "Element" + component;
            SynonymList = new ObservableCollection<string>(_config.AppSettings.Settings[setting].Value.Split(';'));
        }

        public ICommand OpenInAnalyticCommand { get; set; }

        /// <summary>
        /// Opens the analysis's chromatogram file in the registered analysis program. This happens
        /// only when the file path starts with the first three characters of the data folder path,
        /// for example "C:\".
        /// </summary>
        private void OpenInAnalytic(object sender)
        {
            if (sender == null)
            {
                return;
            }

            var value = (Analyse)sender;

            if (!string.IsNullOrEmpty(value.ChromName))
            {
                var chromFolder = Registr.GetRegistrValue(@"Rennodex\Analytic30", "Data");
                if (value.ChromName.StartsWith(chromFolder.Substring(0, 3)))
                {
                    var proc = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = Registr.GetRegistrValue(@"Rennodex\Analytic31", "Path"),
                            UseShellExecute = false,
                            Arguments = "\"" + value.ChromName + "\""
                        }
                    };
                    proc.Start();
                }
            }

        }

        public ICommand BackupDatabaseCommand { get; set; }
        /// <summary>
        /// Writes a database copy to the chosen file through Connection.BackupDatabase.
        /// </summary>
        private void BackupDatabase()
        {
            var saveDbDialog = new SaveFileDialog
            {
                Filter = "SQLite Database (*.db)|*.db",
                RestoreDirectory = true,
                FileName = "database_backup"
            };

            if (saveDbDialog.ShowDialog() == true)
            {
                Connection.BackupDatabase(saveDbDialog.FileName);
            }
        }

        public ICommand RestoreDatabaseCommand { get; set; }
        /// <summary>
        /// Replaces the working database with a chosen file. The current file is renamed aside with
        /// a timestamp, and the application reconnects to the copy.
        /// </summary>
        private void RestoreDatabase()
        {
            var openDbDialog = new OpenFileDialog
            {
                Filter = "SQLite Database (*.db)|*.db",
                RestoreDirectory = true
            };

            if (openDbDialog.ShowDialog() == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if (File.Exists(EnergeticDbPath) && Connection.IsConnectionState())
                {
                    // Closes the connection, then forces a collection and waits for finalizers, so
                    // pending finalizers run before the file is moved.
                    Connection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    File.Move(EnergeticDbPath, EnergeticDbPath.Replace("database.db", "database " + DateTime.Now.ToString("dd-MM-yyyy H-mm-ss") + ".db"));
                }

                File.Copy(openDbDialog.FileName, EnergeticDbPath);
                DatabasePath = EnergeticDbPath;
                // Short pause between the file copy and reconnecting.
                Thread.Sleep(500);

                if (Connect(true))
                {
                    GetLastTransformer();
                }
                else
                {
                    MessageBox.Show(Properties.Resources.EnergyViewModel_Initialization_ConnectionFailed,
                        Properties.Resources.EnergyViewModel_Initialization_ConnectionError, MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// When true, Initialization makes one SQL dump per day through CheckBackup.
        /// </summary>
        public bool IsCreateDatabaseDump
        {
            get { return Properties.Settings.Default.IsCreateDatabaseDump; }
            set
            {
                Properties.Settings.Default.IsCreateDatabaseDump = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("IsCreateDailyDump");
            }
        }

        /// <summary>
        /// Deletes dumps older than 30 days, then writes "energy_dump_dd-MM-yyyy.sql" next to the
        /// database unless today's dump already exists.
        /// </summary>
        private void CheckBackup()
        {
            if (!IsCreateDatabaseDump)
            {
                return;
            }

            CleanOldDump();

            var folder = EnergeticDbPath.Replace("database.db", "");
            var date = DateTime.Now.ToString("dd-MM-yyyy");
            var fileName = folder + "energy_dump_" + date + ".sql";

            if (!File.Exists(fileName))
            {
                CreateDatabaseBackup(fileName);
            }
        }

        /// <summary>
        /// Runs the sqlite3 command-line tool through cmd with output redirected to the dump file.
        /// Anything written to the error stream is logged.
        /// </summary>
        private void CreateDatabaseBackup(string dumpPath)
        {
            var cmdStartInfo = new ProcessStartInfo("cmd.exe")
            {
                WindowStyle = ProcessWindowStyle.Normal,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Arguments = "/C sqlite3 \"" + EnergeticDbPath + "\" .dump > \"" + dumpPath + "\""
            };

            using (var process = Process.Start(cmdStartInfo))
            {
                // Reading the error stream to its end waits until the process closes it.
                var exception = process.StandardError.ReadToEnd();
                if (!string.IsNullOrEmpty(exception))
                {
                    Logger.Write(new Exception(exception));
                }
            }
        }

        public ICommand RestoreDbFromDumpCommand { get; set; }
        /// <summary>
        /// Rebuilds the database file from a chosen SQL dump with sqlite3, after closing the
        /// connection and moving the current file aside, then reconnects.
        /// </summary>
        private void RestoreDbFromDump()
        {
            var openDumpDialog = new OpenFileDialog
            {
                Filter = "SQLite Dump File (*.sql)|*.sql",
                RestoreDirectory = true
            };

            if (openDumpDialog.ShowDialog() == true)
            {
                if (File.Exists(EnergeticDbPath) && Connection.IsConnectionState())
                {
                    Connection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    File.Move(EnergeticDbPath, EnergeticDbPath.Replace("database.db", "database " + DateTime.Now.ToString("dd-MM-yyyy H-mm-ss") + ".db"));
                }

                var cmdStartInfo = new ProcessStartInfo("cmd.exe")
                {
                    WindowStyle = ProcessWindowStyle.Normal,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    Arguments = "/C sqlite3 \"" + EnergeticDbPath + "\" < \"" + openDumpDialog.FileName + "\""
                };

                using (var process = Process.Start(cmdStartInfo))
                {
                    var exception = process.StandardError.ReadToEnd();
                    if (!string.IsNullOrEmpty(exception))
                    {
                        Logger.Write(new Exception(exception));
                    }
                }

                DatabasePath = EnergeticDbPath;
                Thread.Sleep(500);

                if (Connect(true))
                {
                    GetLastTransformer();
                }
                else
                {
                    MessageBox.Show(Properties.Resources.EnergyViewModel_Initialization_ConnectionFailed,
                        Properties.Resources.EnergyViewModel_Initialization_ConnectionError, MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Scans the database folder for names containing "energy_dump_". The ten characters after
        /// the last underscore are parsed as dd-MM-yyyy, and files older than 30 days are deleted.
        /// </summary>
        private void CleanOldDump()
        {
            foreach (var file in Directory.GetFiles(EnergeticDbPath.Replace("database.db", "")).Where(s => s.Contains("energy_dump_")))
            {
                var date = DateTime.ParseExact(file.Substring(file.LastIndexOf('_') + 1, 10), "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture);

                if ((DateTime.Now - date).TotalDays > 30)
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// IPluginHost member. It returns true without storing or checking the plug-in.
        /// </summary>
        public bool Register(IPlugin plug)
        {
            return true;
        }
    }
}
