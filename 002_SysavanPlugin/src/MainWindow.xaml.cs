/*
 * Code-behind for the main window that binds it to an EnergyViewModel and turns wheel input over a
 * user control or grid into one-line scrolls of its parent ScrollViewer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SysavanPlugin
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {            
            InitializeComponent();
            DataContext = new EnergyViewModel();
        }

        private void UserContol_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer s_viewer;
            // The type match is exact, so senders derived from UserControl or Grid fall through to
            // return; the parent must be a ScrollViewer.
            if (sender.GetType() == typeof(UserControl))
                s_viewer = (ScrollViewer)((UserControl)sender).Parent;
            else if (sender.GetType() == typeof(Grid))
                s_viewer = (ScrollViewer)((Grid)sender).Parent;
            else return;

            if (e.Delta > 0)
                s_viewer.LineUp();
            else 
                s_viewer.LineDown();
            // Handling the preview event keeps the controls underneath from also processing this
            // wheel turn.
            e.Handled = true;
        }
    }
}
