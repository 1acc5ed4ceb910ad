/*
 * Toolbar entry for the service operations page, published as a plugin that is hidden by default
 * at index 1100, between ModBus (1000) and the analysis-time control (1200). GetControl returns a
 * new instance on each call.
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
    ///     Interaction logic for ServiceOperationsPageControl.xaml
    /// </summary>
    public partial class ServiceOperationsPageControl : IToolbarControl, IPluginMetadata
    {
        public ServiceOperationsPageControl()
        {
            this.InitializeComponent();
        }

        public string Id => "ServiceOperationsPageControl";

        public string ControlName => Properties.Resources.GlobalCommands_NavigateToServiceOperationsCommand;

        public IToolbarControl GetControl()
        {
            return new ServiceOperationsPageControl();
        }

        public bool DefaultVisibility => false;

        public int Index => 1100;
    }
}
