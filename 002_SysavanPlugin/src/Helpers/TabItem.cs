using System.Windows.Controls;
using PlugIn.Helpers;

namespace SysavanPlugin.Helpers
{
    /// <summary>
    /// Tab of a plug-in in the main window: its name and control.
    /// </summary>
    public class TabItem : BasePropertyChanged
    {
        private bool _isEnabled;

        public string TabName { get; set; }
        public UserControl TabControl { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }
    }
}
