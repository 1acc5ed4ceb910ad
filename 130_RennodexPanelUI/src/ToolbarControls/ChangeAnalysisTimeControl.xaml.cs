/*
 * Toolbar entry for changing the analysis time, published as a plugin with an identifier, a
 * localized name, hidden-by-default visibility and index 1200.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using Rennodex.Panel.Common.Primitives;
    using Rennodex.Panel.Plugin.Common;
    using Rectangle = System.Windows.Shapes.Rectangle;

    /// <summary>
    /// Interaction logic for ChangeAnalysisTimeControl.xaml
    /// </summary>
    public partial class ChangeAnalysisTimeControl : IToolbarControl, IPluginMetadata
    {
        public ChangeAnalysisTimeControl()
        {
            InitializeComponent();
        }

        public string Id => "ChangeAnalysisTimeControl";

        public string ControlName => Properties.Resources.ModePageEx_ChangeAalysisTime;

        /// <summary>
        /// Returns a new instance on each call, so the plugin object acts as a factory and every
        /// caller gets its own element.
        /// </summary>
        public IToolbarControl GetControl()
        {
            return new ChangeAnalysisTimeControl();
        }

        public bool DefaultVisibility => false;

        public int Index => 1200;
    }
}
