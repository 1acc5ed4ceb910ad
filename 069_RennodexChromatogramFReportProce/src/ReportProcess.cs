using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;

namespace Rennodex.Chromatogram.FReport.Process
{
    /// <summary>
    /// Report process: builds the report from the template chosen in the settings (the first template when none is
    /// chosen) over the host's objects (PluginData.ObjectTables, each registered under its key) and shows it.
    /// </summary>
    [PluginExport(ID)]
    public class ReportProcess : IProcessPlugin, IPluginMetadata
    {
        public const string ID = "Rennodex.Chromatogram.FReport.Process";

        public string Id { get { return ID; } }

        /// <summary>Settings key of the chosen template's name.</summary>
        public const string TemplateKey = "Template";

        public int Order { get { return 0; } }
        public string Name { get { return "FastReport"; } }
        public string Icon { get { return null; } }
        public string Group { get { return null; } }
        public string Description { get { return null; } }

        public void Run(PluginData data, Extras settings, ILog log, ParallelOptions parallelOptions)
        {
            try
            {
                var templateName = settings.GetExtraValue<string>(TemplateKey, null);
                var template = data.ReportTemplates.FirstOrDefault(t => t.Name == templateName) ??
                               data.ReportTemplates.FirstOrDefault();
                if (template == null)
                {
                    log.Error("No report template", null);
                    return;
                }

                using (var report = new RennodexReport<Extras> { Settings = settings })
                {
                    report.Load(new MemoryStream(template.Data));
                    foreach (var table in data.ObjectTables)
                    {
                        report.RegisterData(new[] { table.Value }, table.Key);
                    }
                    report.Show();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
        }
    }
}
