/*
 * Toolbar button for starting analysis. It reports its toolbar identity (identifier, localized
 * name, hidden by default, index 1300) and handles a routed command that starts every session of
 * the currently active profile.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using Rennodex.Panel.Profile;
    using Rennodex.Panel.Common.Primitives;
    using Rennodex.Panel.Common.Helpers;
    using Path = System.Windows.Shapes.Path;
    using Rectangle = System.Windows.Shapes.Rectangle;

    /// <summary>
    /// Interaction logic for AnalyticControl.xaml
    /// </summary>
    public partial class AnalyticControl
    {
        public AnalyticControl()
        {
            InitializeComponent();
        }

        public string Id => "AnalyticControl";

        public string ControlName => Properties.Resources.ShowAnalytic;

        public bool DefaultVisibility => false;

        public int Index => 1300;

        private void CommandStartAnalyticCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is enabled only while a profile is active, so it is greyed out when no
            // profile is loaded.
            e.CanExecute = (ProfileManager.Instance.ActiveProfile != null);
        }

        private void CommandStartAnalyticExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The profile is read again rather than taken from the enable check, and a null
            // profile ends the command without doing anything.
            var profile = ProfileManager.Instance.ActiveProfile;
            if (profile == null)
            {
                return;
            }

            profile.Sessions.Items.ProcessAll(s => profile.StartSession(s));
        }
    }
}
