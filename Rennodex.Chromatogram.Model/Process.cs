using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>A processing step set on a chromatogram: the plugin's Id, whether it runs, and its settings.</summary>
    [Serializable]
    public class Process
    {
        public string Id { get; set; }
        public bool IsEnabled { get; set; } = true;
        public Extras Extras { get; set; } = new Extras();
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
        public ObservableCollection<ReportTemplate> ReportTemplates { get; set; } = new ObservableCollection<ReportTemplate>();
        public Dictionary<string, object> ObjectTables { get; } = new Dictionary<string, object>();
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
