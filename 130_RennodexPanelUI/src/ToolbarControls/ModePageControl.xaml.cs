/*
 * Toolbar entry for the mode page, published as a plugin that is shown by default at index 300,
 * between the state page (200) and the configuration page (400). GetControl returns a new instance
 * on each call.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using Rennodex.Panel.Common.Primitives;
    using Rennodex.Panel.Plugin.Common;
    using Path = System.Windows.Shapes.Path;
    using Rectangle = System.Windows.Shapes.Rectangle;

    /// <summary>
    /// Interaction logic for ModePageControl.xaml
    /// </summary>
    public partial class ModePageControl : IToolbarControl, IPluginMetadata
    {
        public ModePageControl()
        {
            InitializeComponent();
        }

        public string Id => "ModePageControl";

        public string ControlName => Properties.Resources.GlobalCommands_NavigateToMode;

        public IToolbarControl GetControl()
        {
            return new ModePageControl();
        }

        public bool DefaultVisibility => true;

        public int Index => 300;
    }
}
