/*
 * Holds the application's shared state as static properties and ties it together. Init sets the
 * title, plugin ids and project id, and can check the license. It then loads Settings from the
 * project folder under common application data and builds one Process per plugin. Last, it loads
 * the main chromatogram and restores the saved process settings. The shared ChromatogramPackage is
 * the hub: its chromatogram gets the Processes list and the UserInfo, and LoadMainChrom swaps in
 * the first chromatogram of the first visible project that has one. Save and Load round-trip
 * Settings and an XML file of process extras, with user info carried in a pseudo-process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Rennodex.Analytic3.UserControls;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.Converter.ChromatogramOpener;
using Rennodex.Converter.CommonTypes;
using Microsoft.Win32;

namespace CommonEngineEx.Classes
{
    public static class Common
    {
       public const string Report = "Rennodex.Chromatogram.SmartReport.Process";
        public static Progress Progress { get; private set; }
        public static ProcessWatcher ProcessWatcher { get; private set; }

        public static ChromatogramPackage ChromatogramPackage{ get; private set; }

        // данные о пользователе
        public static UserInfo UserInfo { get; private set; }

        // моделт пакетного расчета 
        public static Model Model { get; private set; }

        // настройки
        public static Settings Settings { get; private set; }

        /// <summary>
        /// Assigning ProjectId also recomputes the plugin report template path.
        /// </summary>
        private static string _projectId;

        private static string _title;

        /// <summary>
        /// One instance for the whole application; the PluginData getter refreshes its contents on
        /// every read.
        /// </summary>
        private static readonly PluginData _pluginData;

        /// <summary>
        /// Registers PluginAction so plugins can ask the host to show the about dialog.
        /// </summary>
        static Common()
        {
            _pluginData = new PluginData();
            Rennodex.Chromatogram.Model.PluginHelper.ActionDelegate = PluginAction;
        }

        public static string RootFolder
        {
            get
            {
                // With ProjectId still null, an empty part is passed and Path.Combine skips it,
                // yielding just the shared Rennodex folder, so settings would land outside any project folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rennodex", ProjectId ?? string.Empty);
            }
        }

        public static string ProcessSettingsFileName
        {
            get
            {
                return Path.Combine(RootFolder, "Process.xml");
            }
        }

        public static IEnumerable<string> Plugins { get; private set; }
        public static Processes Processes { get; private set; }

        public static string ProjectId
        {
            get
            {
                return _projectId;
            }
            private set
            {
                _projectId = value;
                // Every assignment, including Init's and CheckLicense's, computes the template
                // folder and may create it as a side effect.
                _pluginData.ReportTemplatesPath = GetReportTemplatePath(value);
            }
        }

        /// <summary>
        /// A null program makes Path.Combine throw ArgumentNullException, which is caught, so the
        /// result is null.
        /// </summary>
        public static string GetReportTemplatePath(string program)
        {
            try
            {
                // The folder is created under impersonation, and any failure returns null instead
                // of throwing.
                using (SecureUser.TryImpersonate())
                {
                    var scriptsPath = Path.Combine(Analytic3DataPath.Templates, program);
                    if (!Directory.Exists(scriptsPath))
                    {
                        Directory.CreateDirectory(scriptsPath);
                    }
                    return scriptsPath;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        public static string Title
        {
            get
            {
                // With no title set, or an empty one, the project id serves as the title.
                if (!string.IsNullOrEmpty(_title))
                    return _title;

                return ProjectId;
            }
            set
            {
                _title = value;
            }
        }

        /// <summary>
        /// An empty id shows a warning and calls Shutdown with exit code 3; a failed check calls
        /// Shutdown with code 2. Init still goes on once this returns, whichever way it ends.
        /// </summary>
        public static void CheckLicense(string projectId, string projectId1 = null, string projectId2 = null)
        {
            ProjectId = projectId;

            if (string.IsNullOrEmpty(projectId))
            {
              
                    MessageBox.Show(Application.Current.MainWindow, Properties.Resources .Common_CheckLicense_, Properties.Resources.Common_CheckLicense_Внимание, MessageBoxButton.OK, MessageBoxImage.Hand);
                    Application.Current.Shutdown(3);
                return;
                
            }

            // The extra ids are passed as alternatives, with null and empty ones dropped, so the
            // list may be empty.
            var projects = new List<string> { projectId1, projectId2 }.Where(a => !string.IsNullOrEmpty(a)).ToList();
            if (!AboutDialog.Check(projectId, projects))
            {
                Application.Current.Shutdown(2);
            }
        }

        /// <summary>
        /// Order matters. ProjectId must be set before Settings uses RootFolder, and Plugins and
        /// Processes must exist before InitPackage fills them. Processes must exist before
        /// LoadProcessSettings can match saved entries by Id. InitModel should run first, since
        /// LoadMainChrom and PluginData read Model, and the null-reference errors that follow are
        /// swallowed.
        /// </summary>
        public static void Init(string title, IEnumerable<string> plugins, bool checkLicence, string projectId, string projectId1 = null, string projectId2 = null)
        {
            ProcessWatcher = new ProcessWatcher();
            Progress = new Progress();
            Title = title;
            Plugins = plugins;
            ProjectId = projectId;
            if (checkLicence)
            {
                CheckLicense(projectId, projectId1, projectId2);
            }
            // RootFolder is built from ProjectId, so Settings are kept per project.
            Settings = new Settings { Path = RootFolder };
            Settings.Load();
            Processes = new Processes();
            InitPackage();
            LoadMainChrom();
            LoadProcessSettings();
        }

        private static void InitPackage()
        {
            ChromatogramPackage = new ChromatogramPackage();
            UserInfo = new UserInfo();
            SetupUserInfo(ChromatogramPackage);
            FillByProcess(ChromatogramPackage);
        }

        private static void SetupUserInfo(ChromatogramPackage chromatogramPackage)
        {
            // The same shared UserInfo object is attached, so this must run again each time the
            // package's chromatogram is replaced.
            chromatogramPackage.Chromatogram.UserInfo = UserInfo;
        }

        /// <summary>
        /// Each call adds one new Process per plugin id to the shared list and to the watcher.
        /// Plugins must be non-null, since this loop has no catch.
        /// </summary>
        public static void FillByProcess(ChromatogramPackage package)
        {
            package.Chromatogram.Processes = Processes;

            foreach (var plugin in Plugins)
            {
                var process = new Process { Id = plugin };
                Processes.Add(process);
                PluginInit(process);

                ProcessWatcher.Add(process);
            }
        }

        /// <summary>
        /// Returns quietly if the process, the package or the extras are null, or if no registered
        /// plugin with a matching Id implements IPluginInit. Any exception, such as one from
        /// reading PluginData while Model is null, is swallowed, and the plugin is then left
        /// uninitialised.
        /// </summary>
        public static void PluginInit(Process process)
        {
            try
            {
                if (process.IsNull() || ChromatogramPackage.IsNull())
                    return;

                if ( process.Extras.IsNull())
                    return;


                var plugin = PluginFactory.Processes.FirstOrDefault(a => a.Id == process.Id) as IPluginInit;
                if (plugin.IsNull())
                    return;


                plugin.Init(PluginData, process.Extras);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Each read also writes Processes and the model comments into the package's chromatogram.
        /// It throws NullReferenceException if Model or ChromatogramPackage is null.
        /// </summary>
        public static PluginData PluginData
        {
            get
            {
                _pluginData.Package = ChromatogramPackage;
                _pluginData.Program = Program.ExpertAn;
                ChromatogramPackage.Chromatogram.Processes = Processes;
                ChromatogramPackage.Chromatogram.Comment = Model.Comments;
                _pluginData.Processes = Processes;
                return _pluginData;
            }
        }

        /// <summary>
        /// Only the about-with-dongle-list action is handled; every action returns null.
        /// </summary>
        private static object PluginAction(PluginHelper.ActionType actionType, object param)
        {
            switch (actionType)
            {
                case PluginHelper.ActionType.ShowAboutWithDongleList:
                    AboutDialog.Check(param);
                    break;
            }

            return null;
        }

        public static void InitModel(int counstSelect)
        {
            Model = new Model(counstSelect);

            foreach (var projectInfo in Model.Projects)
            {
                // Removing the handler before adding it keeps exactly one subscription per project
                // object, even if the same object is met twice.
                projectInfo.PropertyChanged -= projectInfo_PropertyChanged;
                projectInfo.PropertyChanged += projectInfo_PropertyChanged;
            }
        }

        private static void projectInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to a project's chromatogram list reloads the main chromatogram.
            if(e.PropertyName=="Chromatograms")
            {
                LoadMainChrom();
            }
        }

        public static void ShowAboutDialog()
        {
            AboutDialog.Show(ProjectId);
        }
        
        public static void ShowAboutDialogEx()
        {
            AboutDialog.Show(ProjectId, null, new AdvancedAboutInfo { Product = Title });
        }

        [Localizable(false)]
        public const string HelpDir = @"Rennodex\Browser\docs\extension";

        public static string HelpFileName { get; private set; }

        public static string BrowserHelpKey { get; private set; }

        public static string HelpFile
        {
            get
            {
                // InitHelp must run first, because Path.Combine rejects a null HelpFileName.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), HelpDir, HelpFileName);
            }
        }

        public static string BrowserHelp
        {
            get
            {
                // For example, the key "Peaks" gives "/Calculation_Peaks".
                return "/Calculation_" + BrowserHelpKey;
            }
        }

        public static void ShowHelp()
        {
            // The browser-based help comes first and the local file second; if neither exists,
            // nothing happens.
            if (File.Exists(AboutDialog.BrowserPath))
            {
                AboutDialog.RunBrowser(BrowserHelp);
            }
            else if (File.Exists(HelpFile))
            {
                System.Diagnostics.Process.Start(HelpFile);
            }
        }

        public static bool ShowHelpCanExecute(object param)
        {
            return File.Exists(HelpFile) || File.Exists(AboutDialog.BrowserPath);
        }
        static List<ChromatogramPackage> LoadPackages(string projectPath, List<string> chromatograms, ProgressEventHandler progressEventHandler=null)
        {
            // The project type id defaults to 0 when no plugin matches the path or the lookup
            // throws, and it is stamped into every loaded chromatogram's Tag.
            var program = 0;
            try
            {
                program = Rennodex.Converter.CommonTypes.CommonPlugins.PluginsManager.Instance.GetPluginById(projectPath).ProjectTypeId;
            }
            catch (Exception)
            {
            }

            var chromatogramPackages = ChromatogramOpener.GetChromatograms<ChromatogramPackage>(projectPath,
                    chromatograms,
                    false,
                    false,
                    progressEventHandler
                    );
            // The opener may return null, so callers must check for it.
            if (chromatogramPackages != null)
            {
                foreach (var t in chromatogramPackages)
                {
                    t.Chromatogram.Tag = program;
                }
            }
            return chromatogramPackages;

        }

        public static void SetExtra(
            this Extras extras,
            string key,
            object value)
        {
            if (extras.IsNull())
                return;

            // A missing key gets a new entry first, so the assignment below always has a target;
            // null extras make the call a no-op.
            if (extras[key].IsNull())
            {
                extras.Add(
                    new Extra
                    {
                        Key = key
                    });
            }

            extras[key].Value = value;
        }

        public static T GetExtra<T>(
            this Extras extras,
            string key,
            T defValue)
        {
            if (extras.IsNull())
                return defValue;

            var item = extras[key];

            // The stored value is cast directly, so a type mismatch throws. For example, a boxed
            // bool true read with GetExtra<int> throws InvalidCastException, while GetExtra<bool>
            // returns true.
            return item != null ? (T)item.Value : defValue;
        }

        public static void SetIsSelected(this Chromatogram chromatogram,
           bool value)
        {
            if (chromatogram == null)
                return;
            SetExtra(chromatogram.Extras, "IsSelected", value);
        }

        public static void SetGroupBase(this Chromatogram chromatogram,
          string value)
        {
            if (chromatogram == null)
                return;
            SetExtra(chromatogram.Extras, "GroupBase", value);
        }
        public static void SetGroup(this Chromatogram chromatogram,
       string value)
        {
            if (chromatogram == null)
                return;
            SetExtra(chromatogram.Extras, "Group", value);
        }

        public static void SetTitle(this Chromatogram chromatogram,
       string value)
        {
            if (chromatogram == null)
                return;
            SetExtra(chromatogram.Extras, "Title", value);
        }

        public static List<ChromatogramPackage> ToChromatogramPackages(
            this ProjectInfo projectInfo, 
            ProgressEventHandler progressEventHandler)
        {
            return LoadPackages(projectInfo.Path, projectInfo.Chromatograms, progressEventHandler);
        }

        /// <summary>
        /// A plain delegate field, not an event; it is invoked after every install, whether a real
        /// chromatogram was loaded or the empty fallback was used.
        /// </summary>
        public static Action MainChromLoaded;

        private static void OnMainChromLoaded()
        {

            Action handler = MainChromLoaded;
            if (handler != null) handler();
        }

        /// <summary>
        /// The name of the chromatogram now installed, or null after the fallback; it lets repeat
        /// calls skip reloading.
        /// </summary>
        private static string _loadedChrom;
        /// <summary>
        /// Scans the first CountVisible projects. For example, if project A has no chromatograms
        /// and B's first is "x", then "x" is loaded and installed. A later call that again finds
        /// "x" returns at once without raising MainChromLoaded. If no project yields a package, an
        /// empty Chromatogram is installed instead. If Model is null, or if Projects is shorter
        /// than CountVisible, the exception is swallowed and the package stays as it was.
        /// </summary>
        public static void LoadMainChrom()
        {
            try
            {
                var count = Common.Model.CountVisible;
                for (int i = 0; i < count; i++)
                {
                    var project = Common.Model.Projects[i];
                    if (project == null)
                        continue;
                    var chromatogram = project.Chromatograms.FirstOrDefault();
                    if (string.IsNullOrEmpty(chromatogram))
                        continue;

                    // Stops at the first usable name even when it matches, so later projects are
                    // not checked.
                    if (chromatogram == _loadedChrom)
                        return;

                    var packages = LoadPackages(project.Path, new List<string> { chromatogram });

                    // A failed or empty load moves on to the next project.
                    if ((packages != null) && packages.Any())
                    {
                        var chrom = packages.First().Chromatogram;
                        chrom.Processes = Processes;
                        ChromatogramPackage.Chromatogram = chrom;
                         
                        SetupUserInfo(ChromatogramPackage);
                        _loadedChrom = chromatogram;
                        OnMainChromLoaded();
                        return;
                    }
                }

                var chrom1 = new Chromatogram();
                chrom1.Processes = Processes;
                ChromatogramPackage.Chromatogram = chrom1;
                SetupUserInfo(ChromatogramPackage);
                _loadedChrom = null;
                OnMainChromLoaded();
            }
            catch (Exception)
            {
            }            
        }

        /// <summary>
        /// Writes the general settings and then the per-process settings file.
        /// </summary>
        public static void Save()
        {
            Settings.Save();
            SaveProcessSettings();
        }

        public static void Load()
        {
            Settings.Load();
            LoadProcessSettings();
        }

        /// <summary>
        /// Id of the pseudo-process that carries the UserInfo properties in the settings file; it
        /// never matches a plugin.
        /// </summary>
        private const string FakeProcessId = "FakeProcessId";

        private static void LoadProcessSettings()
        {
            var fileName = ProcessSettingsFileName;

            // Attaches the user info before the file check, so the chromatogram has it even when
            // no settings were saved.
            SetupUserInfo(ChromatogramPackage);
            if (!File.Exists(fileName))
                return;

            try
            {
                Processes process = Serializer.DeserializeFromXml<Processes>(fileName);

                var processes = Processes;
                // Saved entries whose Id matches a current process replace its Extras object and
                // enabled flag. Entries for plugins no longer present are dropped, and only the
                // fake entry is turned back into user info.
                foreach (var oldProcess in process)
                {
                    var newProcess = processes.FirstOrDefault(a => a.Id == oldProcess.Id);
                    if (newProcess == null)
                    {
                        if (oldProcess.Id == FakeProcessId)
                        {
                            CopyExtrasToUserInfo(oldProcess.Extras, ChromatogramPackage.Chromatogram.UserInfo);
                        }
                    }
                    else
                    {
                        newProcess.Extras = oldProcess.Extras;
                        newProcess.IsEnabled = oldProcess.IsEnabled;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        static void CopyUserInfoToExtras(Extras extras, UserInfo userInfo)
        {
            foreach (var propertyInfo in userInfo.GetType().GetProperties())
            {
                if (!propertyInfo.CanRead || !propertyInfo.CanWrite)
                    continue;
                extras.Add(new Extra
                {
                    Key = propertyInfo.Name,
                    Value = propertyInfo.GetValue(userInfo,null)
                });
            }
        }
        /// <summary>
        /// Properties with no matching key keep their current values; a value of the wrong type
        /// makes SetValue throw, which ends the copy and is caught in LoadProcessSettings.
        /// </summary>
        static void CopyExtrasToUserInfo(Extras extras, UserInfo userInfo)
        {
            foreach (var propertyInfo in userInfo.GetType().GetProperties())
            {
                if (!propertyInfo.CanRead || !propertyInfo.CanWrite)
                    continue;

                var item= extras[propertyInfo.Name];
                if (item == null) continue;
                propertyInfo.SetValue(userInfo,item.Value,null);
            }
        }
        private static void SaveProcessSettings()
        {
            try
            {
                var path = RootFolder;
                if (string.IsNullOrEmpty(path))
                    return;

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                var chrom = ChromatogramPackage.Chromatogram;

                // The fake process is added to a deep clone so it never enters the live list that
                // plugins see; any save failure is swallowed.
                var newProcesses = Serializer.DeepClone<Processes>(Processes);
                var fakeProcess= new Process(FakeProcessId);
                CopyUserInfoToExtras(fakeProcess.Extras, chrom.UserInfo);
                newProcesses.Add(fakeProcess);
                Serializer.SerializeToXml(newProcesses, ProcessSettingsFileName);
            }
            catch (Exception)
            {
            }
        }




        /// <summary>
        /// Must be called before HelpFile, ShowHelp or ShowHelpCanExecute are used.
        /// </summary>
        public static void InitHelp(string value, string browserHelpKey)
        {
            HelpFileName = value;
            BrowserHelpKey = browserHelpKey;
        }
    }
}
