/*
 * Exposes the chosen SetupTable entry as a bindable property of a setup control. The property
 * raises PropertyChanged on every assignment, even when the same value is set again.
 */
using System.ComponentModel;
using System.Windows.Controls;
using PlugIn;

namespace SysavanPlugin.Controls
{
    /// <summary>
    /// Логика взаимодействия для TransformerSetupControl.xaml
    /// </summary>
    public partial class TransformerSetupControl : UserControl, INotifyPropertyChanged {
        private SetupTable _selectedVoltageClass;
        public TransformerSetupControl()
        {
            InitializeComponent();
        }
        
        public SetupTable SelectedVoltageClass
        {
            get { return _selectedVoltageClass; }
            set
            {
                _selectedVoltageClass = value;
                OnPropertyChanged("SelectedVoltageClass");
            }
        }

        

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised while no handler is attached; the name passed in must match the
            // property for bindings to refresh.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }
}
