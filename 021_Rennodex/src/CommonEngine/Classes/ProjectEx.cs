/*
 * Holds the current project's ChromatogramPackage together with its list of processing plugins,
 * and loads or saves their settings. The constructor hooks the plugin callback, creates the
 * package, sets the report template path and then builds the default processes, initialising each
 * plugin and overlaying the values saved in Process.xml. The LoadChrom, LoadZeroChrom and
 * LoadSupportChrom methods fill the package from the locations kept in Common.Settings, and
 * NotifySubscribers tells bound views to re-read it. Failures are caught and their text is kept in
 * LastError, which ClearLastError shows and clears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Rennodex.Chromatogram.Manager;
using Rennodex.Analytic3.UserControls;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.Converter.CommonTypes;
using Rennodex.Converter.Common;


namespace Rennodex.CommonEngine.Classes
{
    public class ProjectEx : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the catch blocks of PluginInit, LoadStoreSettings, Save and the load methods.
        /// Each failure overwrites the previous text until ClearLastError clears it.
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// Builds a new filtered list on each read and returns null when there is no package.
        /// Removing items from the returned list does not change the package.
        /// </summary>
        public IList<Chromatogram.Model.Chromatogram> CalculationChromatograms
        {
            get
            {
                return (!Common.IsNull(ChromatogramPackage)) ? ChromatogramPackage.GetChromatograms(ChromatogramPurpose.Calculation).ToList() : null;
            }
        }

        public IList<Chromatogram.Model.Chromatogram> CalibrationChromatograms
        {
            get
            {
                return (ChromatogramPackage != null) ? ChromatogramPackage.GetChromatograms(ChromatogramPurpose.Calibration).ToList() : null;
            }
        }

        public ChromatogramPackage ChromatogramPackage { get; private set; }

        /// <summary>
        /// The processes file is Process.xml in Common.ProjectPath, for example "Proj\Process.xml"
        /// for the project path "Proj".
        /// </summary>
        [Localizable(false)]
        public string SettingsFileName
        {
            get
            {
                return string.Format(@"{0}\{1}.xml", Common.ProjectPath, "Process");
            }
        }

        /// <summary>
        /// A single instance is handed to every plugin. The PluginData getter refreshes its fields
        /// before each use.
        /// </summary>
        private readonly PluginData _pluginData = new PluginData();

        /// <summary>
        /// The order matters. The package must exist before FillByProcess reads its processes, and
        /// ReportTemplatesPath must be set before FillByProcess so that plugins initialised there
        /// receive it through PluginData.
        /// </summary>
        public ProjectEx()
        {
            PluginHelper.ActionDelegate = PluginAction;
            ChromatogramPackage = new ChromatogramPackage();
            _pluginData.ReportTemplatesPath = GetReportTemplatePath(Common.TypeOfProject.ToString());
            FillByProcess(ChromatogramPackage);
            NotifySubscribers();
        }

        /// <summary>
        /// Combines the Templates root with the program name and creates that folder if it is
        /// missing, all inside the impersonation scope. For program "LiquidGas2" the result is
        /// root\LiquidGas2. Any exception gives null.
        /// </summary>
        public static string GetReportTemplatePath(string program)
        {
            try
            {
                using (SecureUser.TryImpersonate())
                {
                    var root = Analytic3DataPath.Templates;
                    var path = Path.Combine(root, program);

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    return path;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Each read re-registers templates and re-points Package and Processes at the current
        /// package. Plugins therefore see the chromatogram that LoadChrom swapped in.
        /// </summary>
        public PluginData PluginData
        {
            get
            {
                Common.RegisterTemplates(_pluginData);
                _pluginData.Package = ChromatogramPackage;
                _pluginData.Processes = ChromatogramPackage.Chromatogram.Processes;
                return _pluginData;
            }
        }

        /// <summary>
        /// Handles only ProcessAbout and always returns null. A non-empty string is checked on its
        /// own, and an empty string does nothing.
        /// </summary>
        private object PluginAction(PluginHelper.ActionType actionType, object param)
        {

            if (actionType == PluginHelper.ActionType.ProcessAbout)
            {
                try
                {
                    if (!string.IsNullOrEmpty(param as string))
                    {
                        AboutDialog.Check(param as string, null);
                    }
                    else
                    {
                        // For a sequence such as ["a","b","c"], first becomes "a" and rest becomes
                        // ["b","c"]. An empty sequence passes first as null with an empty rest.
                        var enums = param as IEnumerable<string>;
                        if (enums != null)
                        {
                            var rest = new List<string>();
                            string first = null;
                            var flag = true;
                            foreach (var item in enums)
                            {
                                if (flag)
                                {
                                    first = item;
                                    flag = false;
                                }
                                else
                                {
                                    rest.Add(item);
                                }
                            }
                            AboutDialog.Check(first, rest);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Returns without action if the process, the package or the process Extras are null, or if
        /// no registered plugin with the same Id implements IPluginInit. Exceptions from Init are
        /// stored in LastError.
        /// </summary>
        public void PluginInit(Process process)
        {
            try
            {
                if (Common.IsNull(process) || Common.IsNull(ChromatogramPackage))
                {
                    return;
                }
                if (Common.IsNull(process.Extras))
                {
                    return;
                }
                var p = PluginFactory.Processes.FirstOrDefault(a => a.Id == process.Id) as IPluginInit;
                if (Common.IsNull(p))
                {
                    return;
                }
                p.Init(PluginData, process.Extras);
            }
            catch (Exception e)
            {
                LastError = e.ToString();
            }
        }

        /// <summary>
        /// Rebuilds the process list with one new Process per id in Common.DefProcess, in that
        /// order. Each plugin is initialised with the freshly created Extras before
        /// LoadStoreSettings overlays the saved Extras and IsEnabled.
        /// </summary>
        private void FillByProcess(ChromatogramPackage package)
        {
            if (Common.IsNull(package))
            {
                return;
            }

            var processes = ChromatogramPackage.Chromatogram.Processes;
            processes.Clear();
            foreach (var id in Common.DefProcess)
            {
                var process = new Process { Id = id };
                PluginInit(process);
                processes.Add(process);
            }

            LoadStoreSettings();
        }

        /// <summary>
        /// Reads the first chromatogram marked ZeroChrom. Assigning a value removes every ZeroChrom
        /// entry, marks the new value as ZeroChrom and adds it. Assigning null only removes.
        /// </summary>
        public Chromatogram.Model.Chromatogram ZeroChromatogram
        {
            get
            {
                if (Common.IsNull(ChromatogramPackage))
                {
                    return null;
                }
                return ChromatogramPackage.Chromatograms.FirstOrDefault(a => a.Purpose == ChromatogramPurpose.ZeroChrom);
            }
            set
            {
                if (Common.IsNull(ChromatogramPackage))
                {
                    return;
                }
                // ToList takes a snapshot, so removing items does not change the sequence being
                // enumerated.
                foreach (var item in ChromatogramPackage.Chromatograms.Where(a => a.Purpose == ChromatogramPurpose.ZeroChrom).ToList())
                {
                    ChromatogramPackage.Chromatograms.Remove(item);
                }
                if (Common.IsNotNull(value))
                {
                    value.Purpose = ChromatogramPurpose.ZeroChrom;
                    ChromatogramPackage.Chromatograms.Add(value);
                }
                OnPropertyChanged("ZeroChromatogram");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Localizable(false)]
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string _comment;

        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

       /// <summary>
       /// обновить хроматографические данные
       /// </summary>
        public void NotifySubscribers()
        {
            OnPropertyChanged("CalculationChromatograms");
            OnPropertyChanged("CalibrationChromatograms");
            OnPropertyChanged("ChromatogramPackage");
            OnPropertyChanged("ZeroChromatogram");
        }

        /// <summary>
        /// Does nothing when Process.xml is missing. A saved process whose Id matches a default
        /// process has its Extras and IsEnabled copied over. Other saved entries are ignored,
        /// except the FakeProcessId entry, which restores UserInfo. Default processes absent from
        /// the file keep their initial values.
        /// </summary>
        private void LoadStoreSettings()
        {
            if (!File.Exists(SettingsFileName))
            {
                return;
            }

            try
            {
                // Must match the id that Save writes for the UserInfo entry.
                const string FakeProcessId = "FakeProcessId";

                var processes = Serializer.DeserializeFromXml<Processes>(SettingsFileName);
                var chromatogram = ChromatogramPackage.Chromatogram;
                var local = chromatogram.Processes;
                foreach (var process in processes)
                {
                    var target = local.FirstOrDefault(a => a.Id == process.Id);
                    if (target == null)
                    {
                        if (process.Id == FakeProcessId)
                        {
                            CopyExtrasToUserInfo(process.Extras, chromatogram.UserInfo);
                        }
                        continue;
                    }
                    target.Extras = process.Extras;
                    target.IsEnabled = process.IsEnabled;
                }
            }
            catch (Exception e)
            {
                LastError = e.ToString();
            }
        }

        /// <summary>
        /// Copies each public readable and writable property into an Extra keyed by the property
        /// name. For example, a property Operator with value "X" becomes Key "Operator" with Value
        /// "X".
        /// </summary>
        private void CopyUserInfoToExtras(Extras extras, UserInfo userInfo)
        {
            foreach (var property in userInfo.GetType().GetProperties())
            {
                if (property.CanRead && property.CanWrite)
                {
                    extras.Add(new Extra { Key = property.Name, Value = property.GetValue(userInfo, null) });
                }
            }
        }

        /// <summary>
        /// Looks up each readable and writable property by name. When the lookup gives null, the
        /// property keeps its value. A stored value that does not fit the property type throws, and
        /// LoadStoreSettings records the exception in LastError.
        /// </summary>
        private void CopyExtrasToUserInfo(Extras extras, UserInfo userInfo)
        {
            foreach (var property in userInfo.GetType().GetProperties())
            {
                if (!property.CanRead || !property.CanWrite)
                {
                    continue;
                }

                var value = extras[property.Name];
                if (value != null)
                {
                    property.SetValue(userInfo, value.Value, null);
                }
            }
        }

        /// <summary>
        /// Writes nothing when ProjectPath is empty, and creates the folder if needed. DeepClone
        /// lets the extra FakeProcessId entry go to the file without being added to the live
        /// Processes list.
        /// </summary>
        public void Save()
        {
            try
            {
                var projectPath = Common.ProjectPath;

                if (string.IsNullOrEmpty(projectPath))
                {
                    return;
                }

                if (!Directory.Exists(projectPath))
                {
                    Directory.CreateDirectory(projectPath);
                }

                var chromatogram = ChromatogramPackage.Chromatogram;
                var processes = Serializer.DeepClone(chromatogram.Processes);
                const string FakeProcessId = "FakeProcessId";
                var process = new Process(FakeProcessId);
                CopyUserInfoToExtras(process.Extras, chromatogram.UserInfo);
                processes.Add(process);
                Serializer.SerializeToXml(processes, SettingsFileName);
            }
            catch (Exception e)
            {
                LastError = global::CommonEngine.Properties.Resources.ProjectEx_Save_ + e;
            }
        }

        /// <summary>
        /// Finds the report plugin by its fixed process id, and returns null when it is absent or
        /// there is no package.
        /// </summary>
        public Process GetReportProcess()
        {
            if (ChromatogramPackage == null)
            {
                return null;
            }
            return ChromatogramPackage.Chromatogram.Processes.FirstOrDefault(a => a.Id == "Rennodex.Chromatogram.SmartReport.Process");
        }

        /// <summary>
        /// Loads only for LiquidGas2 projects whose zero chromatogram info has a chromatogram.
        /// Otherwise it returns true without change. LoadChrom clears Chromatograms, so this call
        /// must come after LoadChrom.
        /// </summary>
        public bool LoadZeroChrom()
        {
            try
            {
                if (Common.TypeOfProject == TypeOfProject.LiquidGas2 && Common.Settings.ZeroChromatogramInfo.HaveChromatogram)
                {
                    var chromPackage = Common.LoadChrom(Common.Settings.ZeroChromatogramInfo, false);
                    chromPackage.Chromatogram.Purpose = ChromatogramPurpose.ZeroChrom;
                    Common.Project.ZeroChromatogram = chromPackage.Chromatogram;
                }
                return true;
            }
            catch (Exception e)
            {
                LastError = global::CommonEngine.Properties.Resources.ProjectEx_LoadZeroChrom_ + e;
                return false;
            }
        }

        /// <summary>
        /// Replaces the channel list with one Channel per name, in the order LoadChannelsName
        /// returns them.
        /// </summary>
        public void LoadChannelsName()
        {
            var channels = Common.LoadChannelsName(Common.Settings.ChromatogramInfo);
            var channelDatas = ChromatogramPackage.Chromatogram.Channels;
            channelDatas.Clear();
            foreach (var channelData in channels)
            {
                channelDatas.Add(new Channel { Name = channelData });
            }
        }

        /// <summary>
        /// The second LoadChrom argument is true only for LiquidGas2 when graduations were not
        /// found to differ. In that case a loaded Calibration chromatogram is relabelled as
        /// Calculation.
        /// </summary>
        public bool LoadChrom()
        {
            try
            {
                var package = Common.LoadChrom(Common.Settings.ChromatogramInfo, Common.TypeOfProject == TypeOfProject.LiquidGas2 && !Common.Settings.IsGradDifferent);
                if (Common.TypeOfProject == TypeOfProject.LiquidGas2 && Common.Settings.IsGradDifferent && package.Chromatogram.Purpose == ChromatogramPurpose.Calibration)
                {
                    package.Chromatogram.Purpose = ChromatogramPurpose.Calculation;
                }
                // The existing Processes and UserInfo are kept and put back onto the new
                // chromatogram, so plugin settings and user info survive a reload.
                var proceesses = ChromatogramPackage.Chromatogram.Processes;
                var userInfo = ChromatogramPackage.Chromatogram.UserInfo;
                ChromatogramPackage.Chromatogram = package.Chromatogram;
                ChromatogramPackage.Chromatogram.UserInfo = userInfo;
                ChromatogramPackage.Chromatogram.Processes = proceesses;
                Common.SetComment(ChromatogramPackage, Comment);
                // Clearing drops any previous support, calibration and zero chromatograms. Only
                // calibration chromatograms from the loaded package are re-added, and only for
                // LiquidGas2.
                ChromatogramPackage.Chromatograms.Clear();
                if (Common.TypeOfProject == TypeOfProject.LiquidGas2)
                {
                    foreach (var chromatogram in package.Chromatograms)
                    {
                        if (chromatogram.Purpose != ChromatogramPurpose.Calibration)
                        {
                            continue;
                        }
                        ChromatogramPackage.Chromatograms.Add(chromatogram);
                    }
                }
            }
            catch (Exception e)
            {
                LastError = global::CommonEngine.Properties.Resources.ProjectEx_LoadChrom_ + e;
            }
            // The result reports only whether a package exists, not whether loading succeeded.
            // Callers should inspect LastError.
            return Common.IsNotNull(ChromatogramPackage);
        }

        /// <summary>
        /// Returns true when the package's calibration chromatograms match the current calculation
        /// chromatograms in count and every calibration Id appears among them. Ids {1,2} against
        /// {2,1} match. Ids {1,2} against {1,3} do not.
        /// </summary>
        private bool CheckGraduation(ChromatogramPackage package)
        {
            var sources = package.GetChromatograms(ChromatogramPurpose.Calibration).ToList();
            var targets = CalculationChromatograms;
            if (targets.Count != sources.Count)
            {
                return false;
            }
            foreach (var testChrom in sources)
            {
                if (!targets.Any(sourceChrom => testChrom.Id == sourceChrom.Id))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Graduation is compared only for an Analytic30 source in a LiquidGas2 project, and the
        /// flag is reset first. Each support package's main chromatogram is marked Calculation and
        /// selected. It is compared before it is added, so each check sees only the calculation
        /// chromatograms already in the package. Returns false when no packages come back or any
        /// step throws.
        /// </summary>
        public bool LoadSupportChrom(ProgressEventHandler eventHandler)
        {
            try
            {
                var graduationMustBeCheck = Common.Settings.ChromatogramInfo.TypeOfProject == "Analytic30" && Common.TypeOfProject == TypeOfProject.LiquidGas2;
                if (graduationMustBeCheck)
                {
                    Common.Settings.IsGradDifferent = false;
                }
                Common.SetIsSelected(ChromatogramPackage.Chromatogram, true);
                var packages = Common.LoadSupportChrom(Common.Settings.ChromatogramInfo, eventHandler);
                if (packages == null)
                {
                    return false;
                }
                foreach (var package in packages)
                {
                    if (package == null)
                    {
                        continue;
                    }
                    var chromatogram = package.Chromatogram;
                    Common.SetInfo(chromatogram, Common.Settings.ChromatogramInfo.ProjectPath);
                    chromatogram.Purpose = ChromatogramPurpose.Calculation;
                    Common.SetIsSelected(chromatogram, true);
                    // Once any package differs, the flag stays true for the rest of the loop.
                    if (graduationMustBeCheck && !Common.Settings.IsGradDifferent)
                    {
                        Common.Settings.IsGradDifferent = !CheckGraduation(package);
                    }
                    
                    ChromatogramPackage.Chromatograms.Add(chromatogram);
                }
                if (Common.Settings.IsGradDifferent)
                {

                    // CalibrationChromatograms returns a new list, so removing from Chromatograms
                    // inside this loop is allowed.
                    foreach (var chromatogram in CalibrationChromatograms)
                    {
                        ChromatogramPackage.Chromatograms.Remove(chromatogram);
                    }
                }

                // The final flag is also stored in the main chromatogram's Extras under
                // "IsGradDifferent".
                Common.SetExtra(ChromatogramPackage.Chromatogram.Extras, "IsGradDifferent", Common.Settings.IsGradDifferent);
                return true;
            }
            catch (Exception e)
            {
                LastError = global::CommonEngine.Properties.Resources.ProjectEx_LoadSupportChrom_ + e;
                return false;
            }
        }

        /// <summary>
        /// Shows the stored error in a message box owned by the main window, then clears it. When
        /// there is no error it does nothing.
        /// </summary>
        public void ClearLastError()
        {
            if (string.IsNullOrEmpty(LastError))
            {
                return;
            }
            MessageBox.Show(Common.MainMindow, global::CommonEngine.Properties.Resources.ProjectEx_ClearLastError_ + LastError, Common.MainMindow.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            LastError = null;
        }
    }
}
