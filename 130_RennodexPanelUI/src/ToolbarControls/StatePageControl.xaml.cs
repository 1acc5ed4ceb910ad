/*
 * Toolbar entry for the state page, published as a plugin shown by default at index 200, next
 * after the profiles page's 100. Its display name is localized, and GetControl returns a new
 * instance on each call.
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
    /// Interaction logic for StatePageControl.xaml
    /// </summary>
    public partial class StatePageControl : IToolbarControl, IPluginMetadata
    {
        public StatePageControl()
        {
            InitializeComponent();
        }

        public string Id => "StatePageControl";

        public string ControlName => Properties.Resources.GlobalCommands_NavigateToState;

        public IToolbarControl GetControl()
        {
            return new StatePageControl();
        }

        public bool DefaultVisibility => true;

        public int Index => 200;
    }
}
