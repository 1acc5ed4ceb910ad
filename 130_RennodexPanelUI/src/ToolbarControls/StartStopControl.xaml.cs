/*
 * Toolbar plugin for the start/stop control, hidden by default at index 900. GetControl is
 * implemented explicitly, so a new StartStopControl can be obtained only through an
 * IToolbarControl reference, as PreviewConverter does.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using Rennodex.Panel.Common.Primitives;
    using Rennodex.Panel.Plugin.Common;
    using Rectangle = System.Windows.Shapes.Rectangle;
    using Path = System.Windows.Shapes.Path;

    /// <summary>
    /// Interaction logic for StartStopControl.xaml
    /// </summary>
    public partial class StartStopControl : IToolbarControl, IPluginMetadata
    {
        public StartStopControl()
        {
            InitializeComponent();
        }

        public string Id => "StartStopControl";

        public bool DefaultVisibility => false;

        public int Index => 900;

        public string ControlName => Properties.Resources.StartStopControl;

        IToolbarControl IToolbarControl.GetControl()
        {
            return new StartStopControl();
        }
    }
}
