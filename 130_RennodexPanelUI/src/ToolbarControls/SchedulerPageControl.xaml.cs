/*
 * Toolbar entry whose localized name is the periphery-page navigation text, published as a plugin
 * shown by default at index 950, just before ModBus at 1000. GetControl returns a new instance on
 * each call.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using Rennodex.Panel.Common.Primitives;
    using Rennodex.Panel.Plugin.Common;

    #region Using Directives

    #endregion

    /// <summary>
    ///     Interaction logic for SchedulerPageControl.xaml
    /// </summary>
    public partial class SchedulerPageControl : IToolbarControl, IPluginMetadata
    {
        public SchedulerPageControl()
        {
            this.InitializeComponent();
        }

        public string Id => "SchedulerPageControl";

        public string ControlName => Properties.Resources.GlobalCommands_NavigateToPeripheryPage;

        public IToolbarControl GetControl()
        {
            return new SchedulerPageControl();
        }

        public bool DefaultVisibility => true;

        public int Index => 950;
    }
}
