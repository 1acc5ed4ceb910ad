/*
 * Supplies the editor control for a DHA processing plugin. The host calls GetUserControl, which
 * builds a new control holding a DhaSettings and a DetectorsPresenter, both made from the
 * package's chromatogram. An edit-reference command is enabled only for admins when a reference
 * name is set. For embedded references it opens the editor with SaveReference as the save
 * callback. SaveReference writes only the components and tables that differ from the copy loaded
 * from the given path, and deletes the saved file when nothing differs. A folder browser sets the
 * results XML path.
 */
#pragma warning disable 1591

namespace Rennodex.Chromatogram.DHA.Process.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Rennodex.Account;
    using Rennodex.Chromatogram.DHA.Process.Helpers;
    using Rennodex.Chromatogram.DHA.Process.ReferenceLoader;
    using Rennodex.Chromatogram.DHA.Process.UI.Properties;
    using Rennodex.Chromatogram.Manager;
    using Rennodex.Chromatogram.Model;
    using Rennodex.Chromatogram.Model.Helpers;
    using Rennodex.Reference;
    using Rennodex.Reference.Dialog;
    using Rennodex.Reference.Helpers;

    using Component = Rennodex.Reference.Component;
    using WinForms = System.Windows.Forms;

    [PluginExport("Rennodex.Chromatogram.DHA.Process")]
    public partial class DHAProcessUI : UserControl, IEditPlugin, IPluginMetadata, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Backing fields for the two bindable properties; they change only through the property
        /// setters, which raise PropertyChanged.
        /// </summary>
        private DhaSettings _settings;
        private DetectorsPresenter _detectorsPresenter;

        #endregion // Fields

        #region Constructors and Destructors

        public DHAProcessUI()
        {
            this.InitializeComponent();
        }

        #endregion // Constructors and Destructors

        #region Explicit Interface Methods

        string IPluginMetadata.Id
        {
            get { return "Rennodex.Chromatogram.DHA.Process"; }
        }

        /// <summary>
        /// Each call returns a new control rather than this instance, so each edit session gets its
        /// own settings and detector list; data.Package is dereferenced directly, so it must not be
        /// null.
        /// </summary>
        object IEditPlugin.GetUserControl(PluginData data, Extras settings)
        {
            ChromatogramPackage package = data.Package;
            return new DHAProcessUI { Settings = new DhaSettings(settings, package.Chromatogram), DetectorsPresenter = new DetectorsPresenter(package.Chromatogram) };
        }

        #endregion

        #region Public Properties

        public DhaSettings Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
                // The string passed here must match the property name or bindings to Settings will
                // not refresh.
                PropertyChanged.Raise(this, "Settings");
            }
        }

        public DetectorsPresenter DetectorsPresenter
        {
            get
            {
                return _detectorsPresenter;
            }
            set
            {
                _detectorsPresenter = value;
                PropertyChanged.Raise(this, "DetectorsPresenter");
            }
        }
        #endregion // Public Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// CanExecute is false when Settings is null, when ReferenceName is null or empty, or when
        /// the current account fails the Admin permission check.
        /// </summary>
        private void CommandEditReferenceCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Settings != null
                && (!string.IsNullOrEmpty(Settings.ReferenceName)
                    && AccountManager.Instance.CheckPermissions(Permissions.Admin));
        }

        private void CommandEditReferenceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            bool isEmbedded;
            // Loads the reference by name; isEmbedded decides which editor overload is used below.
            ReferencePackage package = ReferenceLoader.GetReference(Settings.ReferenceName, out isEmbedded, true);
            Window mainWindow = Application.Current == null ? null : Application.Current.MainWindow;
            if (isEmbedded)
            {
                // Looks up the component whose name is this fixed GUID string and removes it from
                // the loaded package before the editor sees it; the captured result feeds the
                // predicate below.
                Component isChangedComponent = package.Components.FirstOrDefault(c => c.Name == "{2F0E14FC-D185-4723-B4C5-D0E55304DF1F}");
                package.Components.Remove(isChangedComponent);
                // The final argument is a predicate handed to the editor; it yields true only when
                // the reference is embedded and the GUID-named component was not found, so
                // isChangedComponent is null.
                EditorDialog.OpenDialog(Settings.ReferenceName, package, SaveReference, mainWindow, () => isEmbedded && isChangedComponent == null);
                return;
            }
            // Non-embedded references are opened by name alone, with no save callback from this
            // control.
            EditorDialog.OpenDialog(Settings.ReferenceName, mainWindow);
        }

        private void SaveReference(ReferencePackage package, string path)
        {
            // If any non-empty command-line argument contains "AdminSave", the edited package and
            // path are ignored. MergeSavedWithEmbedded runs for "DHA" with false and then true,
            // and the method returns.
            if (Environment.GetCommandLineArgs().Where(a => !string.IsNullOrEmpty(a)).Any(a => a.Contains("AdminSave")))
            {
                ReferenceManipulator.MergeSavedWithEmbedded("DHA", false);
                ReferenceManipulator.MergeSavedWithEmbedded("DHA", true);
                return;
            }

            // Loading, merging, writing and deleting all run inside the scope returned by
            // SecureUser.Impersonate(false), which is disposed when the using block ends.
            using (SecureUser.Impersonate(false))
            {
                bool isEmbedded;
                // The copy currently stored at path is the baseline that the edited package is
                // diffed against.
                ReferencePackage saved = ReferenceLoader.GetReference(path, out isEmbedded, false);

                ReferencePackage editedReference = package;
                ReferencePackage mergedPackage = new ReferencePackage();

                foreach (Component component in editedReference.Components)
                {
                    // A null result from the name indexer means the component is new, so it is
                    // kept whole.
                    Component savedComponent = saved.Components[component.Name];
                    if (savedComponent == null)
                    {
                        mergedPackage.Components.Add(component);
                        continue;
                    }
                    // Components present in both packages are compared by their XML serialization
                    // and kept only when the streams differ. For example, with A unchanged, B
                    // edited and C new, the merged package holds B and C.
                    using (MemoryStream savedStream = new MemoryStream())
                    {
                        using (MemoryStream componentStream = new MemoryStream())
                        {
                            Serializer.SerializeToXml(savedComponent, savedStream);
                            Serializer.SerializeToXml(component, componentStream);
                            if (!StreamHelper.IsEquals(savedStream, componentStream))
                            {
                                mergedPackage.Components.Add(component);
                            }
                        }
                    }
                }
                // Name and table pairs are captured into an array before the loop starts.
                foreach (var tableset in editedReference.TableNames.Select(tn => new { Name = tn, Table = editedReference.GetTable(tn, null) }).ToArray())
                {
                    // Each table is compared whole, in the same way as components. A changed table
                    // has all its rows and column names copied into the merged package's table of
                    // the same name.
                    TabRows savedTable = saved.GetTable(tableset.Name, null);
                    using (MemoryStream savedStream = new MemoryStream())
                    {
                        using (MemoryStream tableStream = new MemoryStream())
                        {
                            Serializer.SerializeToXml(savedTable, savedStream);
                            Serializer.SerializeToXml(tableset.Table, tableStream);
                            if (!StreamHelper.IsEquals(savedStream, tableStream))
                            {
                                TabRows mergedTable = mergedPackage.GetTable(tableset.Name, null);
                                foreach (TabRow row in tableset.Table)
                                {
                                    mergedTable.Add(row);
                                }
                                foreach (string colName in tableset.Table.ColNames)
                                {
                                    mergedTable.ColNames.Add(colName);
                                }
                            }
                        }
                    }
                }

                // When at least one component or table differs, the merged package is serialized
                // to path together with the saved baseline. Otherwise the file named by
                // GetReferenceFileName(path) is deleted if it exists, and any exception from that
                // step is swallowed.
                if (mergedPackage.Components.Any() || mergedPackage.TableNames.Any())
                {
                    ReferenceLoader.Serialize(mergedPackage, path, saved);
                }
                else
                {
                    try
                    {
                        string savedReferenceName = ReferenceLoader.GetReferenceFileName(path);
                        if (File.Exists(savedReferenceName))
                        {
                            File.Delete(savedReferenceName);
                        }
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// The dialog starts at the current ResultsXmlPath, and only an OK result updates it;
        /// Settings must not be null here.
        /// </summary>
        private void SelectXmlFolder(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog dlg = new WinForms.FolderBrowserDialog
                                                   {
                                                       ShowNewFolderButton = true,
                                                       Description = Properties.Resources.CheckResultsFolder,
                                                       SelectedPath = Settings.ResultsXmlPath
                                                   };
            if (dlg.ShowDialog() == WinForms.DialogResult.OK)
            {
                Settings.ResultsXmlPath = dlg.SelectedPath;
            }
        }

        #endregion // Methods
    }

    /// <summary>
    /// Exposes the detector names offered to the UI: the fixed GUID string first, then the names of
    /// integrable channels in channel order.
    /// </summary>
    public class DetectorsPresenter : IEnumerable<string>
    {
        #region Fields

        private readonly global::Rennodex.Chromatogram.Model.Chromatogram _chromatogram;
        private IEnumerable<string> _detectors;

        #endregion // Fields

        #region Constructors and Destructors

        public DetectorsPresenter(global::Rennodex.Chromatogram.Model.Chromatogram chromatogram)
        {
            _chromatogram = chromatogram;
        }

        #endregion // Constructors and Destructors

        #region Explicit Interface Methods

        public IEnumerator<string> GetEnumerator()
        {
            // The list is built on the first enumeration and cached, so channel changes made later
            // are not reflected.
            if (_detectors == null)
            {
                List<string> detectors = new List<string> { "{BFD55419-97FA-42E1-B038-476C82552E31}" };
                detectors.AddRange(_chromatogram.Channels.Where(ch => ch.IsIntegrable).Select(ch => ch.Name));
                _detectors = detectors;
            }
            return _detectors.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator delegates to the generic one and shares the same cached list.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion // Explicit Interface Methods
    }
}
