/*
 * Fills the toolbar's item list once, on construction, from the toolbar control plugins ordered by
 * Index. Each item takes the plugin's metadata Id, or null when the plugin has none, and its
 * control, or null when that control is not a FrameworkElement.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using Rennodex.Panel.Common.Helpers;
    using Rennodex.Panel.Plugin.Common;

    /// <summary>
    ///     The items of the toolbar: one per toolbar control found, in the order of their Index.
    /// </summary>
    public class ToolbarSettings : NotifyPropertyChanged
    {
        public ToolbarSettings()
        {
            // Positions count from 0 without gaps, so Index values 3, 7, 7 give positions 0, 1, 2.
            var position = 0;
            foreach (var plugin in ToolBarControlPluginManager.Instance.Plugins.OrderBy(p => p.Index))
            {
                Items.Add(new ToolbarItem
                {
                    ControlId = (plugin as IPluginMetadata)?.Id,
                    Position = position++,
                    Control = plugin.GetControl() as FrameworkElement
                });
            }
        }

        public ObservableCollection<ToolbarItem> Items { get; } = new ObservableCollection<ToolbarItem>();
    }
}
