/*
 * Toolbar entry for the ModBus page, published as a plugin that is hidden by default at index
 * 1000. Unlike its siblings, its display name is a fixed string rather than a localized resource,
 * and GetControl returns a new instance on each call.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using Rennodex.Panel.Common.Primitives;
    using Rennodex.Panel.Plugin.Common;
    using Path = System.Windows.Shapes.Path;

    /// <summary>
    /// Interaction logic for ModBusPageControl.xaml
    /// </summary>
    public partial class ModBusPageControl : IToolbarControl, IPluginMetadata
    {
        public ModBusPageControl()
        {
            InitializeComponent();
        }

        public string Id => "ModBusPageControl";

        public string ControlName => "ModBus";

        public IToolbarControl GetControl()
        {
            return new ModBusPageControl();
        }

        public bool DefaultVisibility => false;

        public int Index => 1000;
    }
}
