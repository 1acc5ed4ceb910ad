using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Rennodex.Converter.Common.CommonControls;
using Rennodex.Converter.Common.Utils;
using Rennodex.Converter.CommonTypes;
using Rennodex.Converter.CommonTypes.CommonPlugins;
using Control = System.Windows.Controls.Control;

namespace Rennodex.Converter.ChromatogramManager
{
    /// <summary>
    /// COM-visible manager that owns a single dialog window and reuses it for every open and save
    /// call, so settings from one call can carry over to the next unless that call sets them again.
    /// </summary>
    [Guid("6BE12F4D-0702-46AB-81C6-4407351B5F3E")]
    [ComVisible(true)]
    public class ChromatogramsManager : IChromatogramsManager, IDialogManage
    {
        /// <summary>
        /// Показывает диалог открытия хроматограмма, автоматически выделяя в дереве заданную хроматограмму
        /// </summary>
        /// <param name="initialChromatogramPath">путь к хроматограмме, которую надо выделить в дереве</param>
        /// <param name="title">Заголовок окна. У каждого клиента будет свой заголовок</param>
        /// <param name="isSingleChromatogramNeeded">Если тру, то одиночный выбор, если фолс то множественный.</param>
        /// <param name="isMethodFilterEnabled">Если тру отфильтровывает в поиске только файлы методов</param>
        /// <param name="projectTypeId">Задает тип проекта</param>
        /// <param name="initialProjectPath">Задает путь к проикту, который нужно открыть при загрузке</param>
        /// <param name="onlyThisProject">Не дает переключаться на другие проекты</param>
        public bool ShowOpenDailog(string initialChromatogramPath, string title = "", bool isSingleChromatogramNeeded = true, bool isMethodFilterEnabled=false, int projectTypeId = 3, string initialProjectPath = null, bool onlyThisProject = false)
        {
            // Wraps the single path in a one-element list, so a null path still gives a list
            // holding one null entry.
            return ShowOpenDailog(new List<string>() { initialChromatogramPath }, title, isSingleChromatogramNeeded, isMethodFilterEnabled, projectTypeId, initialProjectPath,onlyThisProject);
        }

        /// <summary>
        /// Показывает диалог открытия хроматограмма, автоматически выделяя в дереве заданные хроматограмму
        /// </summary>
        /// <param name="initialChromatogramsPath">пути к хроматограммам, которые надо выделить в дереве</param>
        /// <param name="title">Заголовок окна. У каждого клиента будет свой заголовок</param>
        /// <param name="isSingleChromatogramNeeded">Если тру, то одиночный выбор, если фолс то множественный.</param>
        /// <param name="isMethodFilterEnabled">Если тру отфильтровывает в поиске только файлы методов</param>
        /// <param name="projectTypeId">Задает тип проекта</param>
        /// <param name="initialProjectPath">Задает путь к проикту, который нужно открыть при загрузке</param>
        /// <param name="onlyThisProject">Не дает переключаться на другие проекты</param>
        public bool ShowOpenDailog(List<string> initialChromatogramsPath, string title = "", bool isSingleChromatogramNeeded = true, bool isMethodFilterEnabled=false, int projectTypeId = 3, string initialProjectPath=null, bool onlyThisProject=false)
        {
            // The results are reset before the dialog is shown, so a caller reading them after a
            // cancelled dialog does not see values from an earlier call.
            PluginsManager.Clear();
            ProjectPath = "";
            Chromatograms = null;
            _dialog.DialogMode = DialogMode.Open;
            // An empty title keeps whatever title the window already has, which may be one left
            // over from an earlier call.
            if (title != "")
                _dialog.Title = title;
            _dialog.InitialChromatogramsPath = initialChromatogramsPath;
            _dialog.InitialProjectPath = initialProjectPath;
            _dialog.IsSingleChromatogramNeeded = isSingleChromatogramNeeded;
            _dialog.IsMethodFilterEnabled = isMethodFilterEnabled;
            _dialog.ProjectTypeId = projectTypeId;
            _dialog.ShowInTaskbar = false;
            // With no running WPF application the dialog has no owner.
            _dialog.Owner = Application.Current == null ? null : Application.Current.MainWindow;
            _dialog.IsOnlyThisProject = onlyThisProject;
            _dialog.SetValue(WindowCustomizer.CanMinimize, false);

            // This blocks until the dialog closes, and only then are the results copied from it.
            _dialog.ShowDialog();
            OriginalProjectPath = _dialog.OriginalProjectPath;
            OriginalChromatograms = _dialog.OriginalChromatograms;
            ProjectPath = _dialog.ProjectPath;
            Chromatograms = _dialog.Chromatograms;
            // A null DialogResult, for example when the window is closed without choosing, counts
            // as false.
            return _dialog.DialogResult ?? false;
        }

        public string[] OriginalChromatograms { get;  set; }

        public string OriginalProjectPath { get;  set; }

        public string Chromatogram
        {
            get
            {
                // Gives the first selected path, or null when there is no selection or it is
                // empty.
                if (Chromatograms != null && Chromatograms.Any()) return Chromatograms[0];
                return null;
            }
        }

        /// <summary>
        /// Save mode does not set the single-choice flag, method filter, project type, initial
        /// project or project lock, so the values from the last open call stay on the reused
        /// window.
        /// </summary>
        public bool ShowSaveDialog(string initialChromatogramPath, string title = "", bool isMethod=false)
        {
            PluginsManager.Clear();
            ProjectPath = "";
            Chromatograms = null;
            _dialog.DialogMode = DialogMode.Save;
            _dialog.InitialChromatogramsPath = new List<string>() {initialChromatogramPath};
            _dialog.IsSaveAsMethod = isMethod;
            if (title != "")
                _dialog.Title = title;
            _dialog.ShowInTaskbar = false;
            _dialog.Owner = Application.Current == null ? null : Application.Current.MainWindow;
            _dialog.SetValue(WindowCustomizer.CanMinimize, false);

            // Unlike the open dialog, the original project and chromatogram values are not
            // refreshed here, so they keep the values from the last open call.
            _dialog.ShowDialog();
            ProjectPath = _dialog.ProjectPath;
            Chromatograms = _dialog.Chromatograms;
            return _dialog.DialogResult ?? false;
        }

        public string ProjectPath { get;  set; }

        public string [] Chromatograms { get; private set; }


        ICommand IDialogManage.CommandOpen
        {
            // Each command is looked up by resource key from the window's resources on every read,
            // and it is null if that key holds something that is not an ICommand.
            get { return _dialog.FindResource("openCommand") as ICommand; }
        }

        ICommand IDialogManage.CommandAdd
        {
            get { return _dialog.FindResource("addCommand") as ICommand; }
        }

        ICommand IDialogManage.CommandCancel
        {
            get { return _dialog.FindResource("cancelCommand") as ICommand; }
        }

        public ICommand CommandSave
        {
            get { return _dialog.FindResource("saveCommand") as ICommand; }
        }

        Control IDialogManage.ExternalControl
        {
            get { return _dialog.ExternalControl; }
            set { _dialog.ExternalControl = value; }
        }

        IEnumerable<ChromatogramBase> IDialogManage.SelectedChromatograms
        {
            get { return _dialog.SelectedChromatograms; }
        }

        private readonly DialogWindow _dialog = new DialogWindow();
    }
}
