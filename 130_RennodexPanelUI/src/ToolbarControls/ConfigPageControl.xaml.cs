/*
 * Toolbar entry for the configuration page, shown by default at index 400. Its button handler also
 * toggles the global GodMode flag when the button is clicked rapidly three or more times.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Rennodex.Panel.Common.Primitives;
    using Rennodex.Panel.Plugin.Common;
    using Rennodex.Panel.UI.Properties;
    using Path = System.Windows.Shapes.Path;
    using Rectangle = System.Windows.Shapes.Rectangle;
    using Rennodex.Panel.Common.Helpers;
    using System;

    /// <summary>
    /// Interaction logic for ConfigPageControl.xaml
    /// </summary>
    public partial class ConfigPageControl : IToolbarControl, IPluginMetadata
    {
        public ConfigPageControl()
        {
            this.InitializeComponent();
        }

        public string Id => "ConfigPageControl";

        public string ControlName => Properties.Resources.GlobalCommands_NavigateToConfig;

        public IToolbarControl GetControl()
        {
            return new ConfigPageControl();
        }

        public bool DefaultVisibility => true;

        public int Index => 400;

        /// <summary>
        /// Clicks 1 and 2 of a rapid sequence are ignored and click 3 toggles GodMode. Because
        /// ClickCount keeps rising, a fourth rapid click (count 4) toggles it back.
        /// </summary>
        private void ButtonClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount < 3)
            {
                return;
            }

            GlobalFlagsManager.Instance.GodMode = !GlobalFlagsManager.Instance.GodMode;
        }
    }
}
