/*
 * Plugin that, when asked for an editor, wraps the passed settings in an AirSettings and gives
 * them to a new control. The control raises a change notification for Settings so that its
 * bindings pick up the new object.
 */
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Rennodex.Chromatogram.Air.Process.UI
{
    [PluginExport("Rennodex.Chromatogram.Air.Process")]
    public class Process : IEditPlugin, IPluginMetadata
    {
        string IPluginMetadata.Id
        {
            // The same id string as the PluginExport attribute above.
            get { return "Rennodex.Chromatogram.Air.Process"; }
        }
        object IEditPlugin.GetUserControl(PluginData data, Extras settings)
        {
            return new ProcessUserInterface { Settings = new AirSettings(settings) };
        }
    }
    [DesignTimeVisible(false)]
    public partial class ProcessUserInterface : UserControl, INotifyPropertyChanged
    {
        private AirSettings _settings;
        public AirSettings Settings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                // Raised on every assignment, even when the same instance is set again, so
                // bindings to Settings always read it again.
                PropertyChanged.Raise(this, "Settings");
            }
        }
        public ProcessUserInterface()
        {
            InitializeComponent();
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
