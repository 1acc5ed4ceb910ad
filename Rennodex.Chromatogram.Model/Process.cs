using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rennodex.Chromatogram.Model.Helpers;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>A processing step set on a chromatogram: the plugin's Id, whether it runs, and its settings.</summary>
    [Serializable]
    public class Process : NotifyPropertyChanged, IPluginMetadata
    {
        private bool _isEnabled = true;
        private Extras _extras;

        public Process()
        {
            Extras = new Extras();
        }

        public Process(string id) : this()
        {
            Id = id;
        }

        public string Id { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>The step's settings; the process becomes their owner.</summary>
        public Extras Extras
        {
            get { return _extras; }
            set
            {
                _extras = value;
                if (value != null) value.Owner = this;
                OnPropertyChanged("Extras");
            }
        }
    }

    [Serializable]
    public class Processes : List<Process>
    {
    }

    /// <summary>
    /// What a plugin is handed: the chromatogram package, the processes to run, the report templates and the
    /// host's objects by name (for report plugins).
    /// </summary>
    public class PluginData
    {
        public ChromatogramPackage Package { get; set; }
        public IEnumerable<Process> Processes { get; set; }
        /// <summary>The program the plugin runs in.</summary>
        public Program Program { get; set; }
        /// <summary>Folder of the program's report templates.</summary>
        public string ReportTemplatesPath { get; set; }
        public ObservableCollection<ReportTemplate> ReportTemplates { get; set; } = new ObservableCollection<ReportTemplate>();
        public Dictionary<string, object> ObjectTables { get; } = new Dictionary<string, object>();
    }

    /// <summary>Programs of the data system that run processing plugins.</summary>
    public enum Program
    {
        ExpertAn
    }

    /// <summary>A report template: its name and the template file's bytes.</summary>
    public class ReportTemplate
    {
        public ReportTemplate(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; private set; }
        public byte[] Data { get; private set; }
    }
}
