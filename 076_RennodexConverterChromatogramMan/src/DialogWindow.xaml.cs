using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;
using Rennodex.Converter.CommonTypes;
using Rennodex.Converter.CommonTypes.CommonPlugins;

namespace Rennodex.Converter.ChromatogramManager
{
    /// <summary>What the chromatogram dialog is shown for.</summary>
    public enum DialogMode
    {
        Open,
        Save
    }

    /// <summary>
    /// The chromatogram dialog: a project folder of packages and its chromatograms. Open (and Add) take the chosen
    /// chromatograms; Save takes the name typed for a new chromatogram in the project. The project opened is registered
    /// with its project type in PluginsManager. The window is hidden, not closed, so it can be shown again.
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// This extension is appended to the name typed when saving.
        /// </summary>
        private const string PackageExtension = ".fhrx";

        public DialogWindow()
        {
            InitializeComponent();
            // Open and Add run the same action and are enabled only in Open mode with at least one
            // chromatogram selected.
            Resources["openCommand"] = new DialogCommand(Choose, () => DialogMode == DialogMode.Open && SelectedChromatograms.Any());
            Resources["addCommand"] = new DialogCommand(Choose, () => DialogMode == DialogMode.Open && SelectedChromatograms.Any());
            // A blank or whitespace name keeps Save disabled. The name is trimmed when the path is
            // built.
            Resources["saveCommand"] = new DialogCommand(Save, () => DialogMode == DialogMode.Save && !string.IsNullOrWhiteSpace(saveName.Text));
            // Cancel is always enabled and ends the dialog with false.
            Resources["cancelCommand"] = new DialogCommand(() => Close(false), () => true);
            // Every text change reloads the project and registers it again whenever the folder
            // exists.
            projectPath.TextChanged += (sender, e) => ShowProject(projectPath.Text);
        }

        public DialogMode DialogMode { get; set; }
        public List<string> InitialChromatogramsPath { get; set; }
        public string InitialProjectPath { get; set; }
        public bool IsSingleChromatogramNeeded { get; set; }
        public bool IsMethodFilterEnabled { get; set; }
        public int ProjectTypeId { get; set; }
        public bool IsOnlyThisProject { get; set; }
        public bool IsSaveAsMethod { get; set; }

        public string OriginalProjectPath { get; private set; }
        public string[] OriginalChromatograms { get; private set; }
        public string ProjectPath { get; private set; }
        public string[] Chromatograms { get; private set; }

        public Control ExternalControl
        {
            get { return external.Content as Control; }
            set { external.Content = value; }
        }

        public IEnumerable<ChromatogramBase> SelectedChromatograms
        {
            // A list is returned, so callers get a snapshot of the selection.
            get { return selector.SelectedItems.Cast<ChromatogramBase>().ToList(); }
        }

        /// <summary>Shows the dialog for the settings made, starting at the initial project and chromatograms.</summary>
        public new bool? ShowDialog()
        {
            // A null list means no initial chromatograms. Empty paths are dropped.
            var initial = (InitialChromatogramsPath ?? new List<string>()).Where(p => !string.IsNullOrEmpty(p)).ToArray();
            selector.SelectionMode = IsSingleChromatogramNeeded ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
            projectPath.IsReadOnly = IsOnlyThisProject;
            openButton.Visibility = addButton.Visibility = DialogMode == DialogMode.Open ? Visibility.Visible : Visibility.Collapsed;
            saveButton.Visibility = saveName.Visibility = DialogMode == DialogMode.Save ? Visibility.Visible : Visibility.Collapsed;
            // In Save mode the name is prefilled from the first initial path without its
            // extension: "C:\p\run1.fhrx" gives "run1".
            saveName.Text = DialogMode == DialogMode.Save && initial.Any() ? Path.GetFileNameWithoutExtension(initial[0]) : "";
            // An explicit project path wins. Otherwise the folder of the first initial
            // chromatogram is used, otherwise an empty path.
            projectPath.Text = InitialProjectPath ?? (initial.Any() ? Path.GetDirectoryName(initial[0]) : "");
            // This runs explicitly so the current filter and project type apply even when the text
            // did not change and no TextChanged is raised.
            ShowProject(projectPath.Text);
            // Selection comes after the project is shown, so the items to select are already
            // loaded.
            selector.SelectChromatogramsByPath(initial);
            return base.ShowDialog();
        }

        private void ShowProject(string path)
        {
            selector.ProjectPath = path;
            // The method filter opens every package as the list is filtered.
            selector.Items.Filter = IsMethodFilterEnabled ? (c => IsMethod((ChromatogramBase)c)) : null;
            if (Directory.Exists(path)) PluginsManager.Instance.Register(new ProjectPlugin(path, ProjectTypeId));
        }

        private static bool IsMethod(ChromatogramBase chromatogram)
        {
            // A package that fails to load is treated as not a method, so it is hidden and the
            // list still fills.
            try
            {
                return ChromatogramPackageSerializer.Deserialize(chromatogram.Path, (ChromatogramPackageDepth)28687).Chromatogram.IsMethod;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Choose()
        {
            // The Original values are set only here. Save leaves them as a previous Open set them.
            ProjectPath = OriginalProjectPath = projectPath.Text;
            Chromatograms = OriginalChromatograms = SelectedChromatograms.Select(c => c.Path).ToArray();
            Close(true);
        }

        private void Save()
        {
            ProjectPath = projectPath.Text;
            // The file's existence is not checked. The result is the project folder, the trimmed
            // name and the package extension.
            Chromatograms = new[] { Path.Combine(ProjectPath, saveName.Text.Trim() + PackageExtension) };
            Close(true);
        }

        private void Close(bool result)
        {
            // Setting DialogResult ends the modal ShowDialog. OnClosing then hides the window
            // instead of closing it.
            DialogResult = result;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Hidden instead of closed: the manager shows the same window again.
            e.Cancel = true;
            Hide();
        }

        private class DialogCommand : ICommand
        {
            private readonly Action _execute;
            private readonly Func<bool> _canExecute;

            public DialogCommand(Action execute, Func<bool> canExecute)
            {
                _execute = execute;
                _canExecute = canExecute;
            }

            /// <summary>
            /// Buttons re-evaluate on WPF's requery, not when DialogMode or the selection changes
            /// by themselves.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return _canExecute();
            }

            public void Execute(object parameter)
            {
                _execute();
            }
        }
    }
}
