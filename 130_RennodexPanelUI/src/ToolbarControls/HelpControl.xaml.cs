/*
 * Toolbar entry for the help command, published as a plugin that is visible by default. Its index
 * of 10000 is the largest among these toolbar controls, and GetControl hands out a fresh
 * HelpControl on each call.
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
    /// Interaction logic for HelpControl.xaml
    /// </summary>
    public partial class HelpControl : IToolbarControl, IPluginMetadata
    {
        public HelpControl()
        {
            InitializeComponent();
        }

        public string Id => "HelpControl";

        public string ControlName => Properties.Resources.GlobalCommands_CommandHelp;

        public IToolbarControl GetControl()
        {
            return new HelpControl();
        }

        public bool DefaultVisibility => true;

        public int Index => 10000;
    }
}
