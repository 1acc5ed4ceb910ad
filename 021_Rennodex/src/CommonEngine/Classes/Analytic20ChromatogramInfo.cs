/*
 * Holds the current chromatogram selection: a project path, an ordered list of injection
 * identifiers, a number and a project type, raising PropertyChanged so WPF bindings re-read them.
 * Each SetInfo overload replaces the whole selection in one call. The first injection is treated
 * as the main one and the rest as support injections. HaveChromatogram is true only when both a
 * path and at least one injection entry are present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rennodex.CommonEngine.Classes
{
    public enum TypeOfProject
    {
        None,
        LiquidGas2,
        Distilation,
        DHA,
        Gasoline,
        Checkup,
        Distillation7169
    }

    public class Analytic20ChromatogramInfo : INotifyPropertyChanged
    {
        private readonly List<string> _allInjections = new List<string>();
        private string _number;
        private string _typeOfProject;

        public string Number
        {
            get => _number;
            set
            {
                _number = value;
                OnPropertyChanged(nameof(Number));
            }
        }

        public string TypeOfProject
        {
            get => _typeOfProject;
            set
            {
                // The incoming value is stored only after passing through
                // Common.GetValidTypeOfProject. Number is notified as well, so anything bound to
                // Number re-reads it whenever the type changes.
                _typeOfProject = Common.GetValidTypeOfProject(value);
                OnPropertyChanged(nameof(TypeOfProject));
                OnPropertyChanged(nameof(Number));
            }
        }

        /// <summary>
        /// Any counts entries, not their values, so a null id added by the single-injection SetInfo
        /// still counts as an injection here.
        /// </summary>
        public bool HaveChromatogram => _allInjections.Any() && !String.IsNullOrEmpty(ProjectPath);
        public string ProjectPath { get; private set; }

        /// <summary>
        /// Null when the list is empty.
        /// </summary>
        public string InjectionId => _allInjections.FirstOrDefault();

        public IEnumerable<string> AllInjections => _allInjections;

        /// <summary>
        /// Empty when there are zero or one injections.
        /// </summary>
        public IEnumerable<string> SupportInjection => _allInjections.Skip(1);

        public void SetInfo(string projectPath, string injectionId, string number = null, string projectType = null)
        {
            ProjectPath = projectPath;
            _allInjections.Clear();
            _allInjections.Add(injectionId);
            // The field is written directly and notified by hand. TypeOfProject is assigned last,
            // and its setter raises Number a second time.
            _number = number;
            OnPropertyChanged(nameof(Number));
            TypeOfProject = projectType;
        }

        public void SetInfo(string projectPath, IEnumerable<string> injectionsId, string number = null)
        {
            ProjectPath = projectPath;
            _allInjections.Clear();
            // A null sequence leaves the list empty, which makes HaveChromatogram false.
            if (Common.IsNotNull(injectionsId))
            {
                _allInjections.AddRange(injectionsId);
            }
            Number = number;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Localizable(false)]
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, 
                new PropertyChangedEventArgs(propertyName));
        }
    }
}
