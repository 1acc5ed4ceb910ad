/*
 * Toolbar entry for the profiles page, shown by default at index 100. It is marked as a permanent
 * control, which IsCheckableConverter turns into a non-checkable toolbar item, and dropping
 * anything onto its button toggles the global GodMode flag.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using Rennodex.Panel.Common.Primitives;
    using Rennodex.Panel.UI.Common.Helpers;
    using Rectangle = System.Windows.Shapes.Rectangle;
    using Rennodex.Panel.Plugin.Common;
    using Rennodex.Panel.UI.Properties;
    using Rennodex.Panel.Common.Helpers;
    using System;

    /// <summary>
    /// Interaction logic for ConnectionPageControl.xaml
    /// </summary>
    public partial class ConnectionPageControl : IPermanentToolbarControl, IToolbarControl, IPluginMetadata
    {
        public ConnectionPageControl()
        {
            this.InitializeComponent();
        }

        public string Id => "ConnectionPageControl";

        public string ControlName => Properties.Resources.GlobalCommands_NavigateToProfiles;

        public IToolbarControl GetControl()
        {
            return new ConnectionPageControl();
        }

        public bool DefaultVisibility => true;

        public int Index => 100;

        /// <summary>
        /// Toggles on every drop regardless of what was dragged, so two drops restore the original
        /// flag value.
        /// </summary>
        private void ButtonDrop(object sender, DragEventArgs e)
        {
            GlobalFlagsManager.Instance.GodMode = !GlobalFlagsManager.Instance.GodMode;
        }
    }
}
