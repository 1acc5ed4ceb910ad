/*
 * Builds the report process's settings editor: a combo box of the host's report templates, shown
 * by name. Changing the selection writes the chosen template's name into the given settings
 * extras.
 */
using System.Linq;
using System.Windows.Controls;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;

namespace Rennodex.Chromatogram.FReport.Process.UI
{
    /// <summary>
    /// Settings editor of the report process: the choice of the report template among PluginData.ReportTemplates,
    /// kept in the settings under ReportProcess.TemplateKey.
    /// </summary>
    [PluginExport(Process.ReportProcess.ID)]
    public class ReportProcess : IEditPlugin, IPluginMetadata
    {
        public string Id { get { return Process.ReportProcess.ID; } }

        public object GetUserControl(PluginData data, Extras settings)
        {
            var templates = new ComboBox { ItemsSource = data.ReportTemplates, DisplayMemberPath = "Name" };
            var templateName = settings.GetExtraValue<string>(Process.ReportProcess.TemplateKey, null);
            // Preselects the saved template. When no name is saved, or the saved name is no longer
            // among the templates, the first template is shown. Nothing is written to the settings
            // until the user changes the selection.
            templates.SelectedItem = data.ReportTemplates.FirstOrDefault(t => t.Name == templateName) ??
                                     data.ReportTemplates.FirstOrDefault();
            templates.SelectionChanged += (sender, e) =>
            {
                var template = templates.SelectedItem as ReportTemplate;
                // A null selection, such as an empty template list, leaves the saved name
                // unchanged.
                if (template != null)
                {
                    settings.AddOrSet(Process.ReportProcess.TemplateKey, template.Name);
                }
            };
            return new UserControl { Content = templates };
        }
    }
}
