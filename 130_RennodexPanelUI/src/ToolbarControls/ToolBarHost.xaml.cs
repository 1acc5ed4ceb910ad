/*
 * Toolbar host control with two dependency properties: ToolbarSettings (default null) and
 * Orientation (default Horizontal). Its handlers hand the settings to the context menu when it
 * opens and permit every drag and drop in the item list.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System.Windows;
    using System.Windows.Controls;
    using Rennodex.Panel.UI.Common.Helpers;

    /// <summary>
    /// Interaction logic for ToolBarHost.xaml
    /// </summary>
    public partial class ToolBarHost
    {
        public static readonly DependencyProperty ToolbarSettingsProperty = DependencyProperty.Register(
            "ToolbarSettings",
            typeof(ToolbarSettings),
            typeof(ToolBarHost),
            new PropertyMetadata(null));

        public ToolbarSettings ToolbarSettings
        {
            get { return (ToolbarSettings)GetValue(ToolbarSettingsProperty); }
            set { SetValue(ToolbarSettingsProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation",
            typeof(Orientation),
            typeof(ToolBarHost),
            new PropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public ToolBarHost()
        {
            InitializeComponent();
        }

        private void ContextMenuOpened(object sender, RoutedEventArgs e)
        {
            var contexMenu = sender as ContextMenu;
            if (contexMenu == null)
            {
                return;
            }

            // A context menu lives in its own visual tree and does not inherit the host's
            // DataContext, so it receives the settings each time it opens. A menu opened before
            // ToolbarSettings is set gets null.
            contexMenu.DataContext = ToolbarSettings;
        }

        private void AllowDrag(object sender, DragDropListEventArgs e)
        {
            // Every drag is allowed, as is every drop in AllowDrop, with no check on the item.
            e.CanDo = true;
        }

        private void AllowDrop(object sender, DragDropListEventArgs e)
        {
            e.CanDo = true;
        }
    }
}
