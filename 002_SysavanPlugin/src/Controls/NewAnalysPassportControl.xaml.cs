/*
 * Holds the state behind a passport input control as public properties that raise PropertyChanged,
 * so WPF bindings on it can read them and refresh. Callers supply the analysis object, the option
 * lists, and the unit, ppm and precision settings through the setters. Each setter stores the
 * value and announces it under the property's own name; the unit setter does so only when the
 * value differs. Three read-only labels are built on each read and never announce changes. Until a
 * setter runs, the lists and the analysis are null, the flags are false and the accuracy is zero.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using PlugIn;

namespace SysavanPlugin.Controls
{
    /// <summary>
    /// Логика взаимодействия для NewAnalysPassportControl.xaml
    /// </summary>
    public partial class NewAnalysPassportControl : UserControl, INotifyPropertyChanged
    {
        private Analyse _analyse;
        /// <summary>
        /// Backing fields for the option lists. Replacing a whole list notifies through its
        /// property, while adds and removes inside an ObservableCollection are reported by the
        /// collection itself.
        /// </summary>
        private ObservableCollection<string> _samplingPlaces;
        private ObservableCollection<string> _increaseFactorsList;
        private ObservableCollection<string> _decreaseFactorsList;
        private ObservableCollection<string> _operatorList;
        private ObservableCollection<string> _operatorAnalysisList;
        private ObservableCollection<string> _reasonsList;
        private ObservableCollection<string> _capacityList;
        private bool _isPpm;
        private bool _isConvertFromPpm;
        private ConcentrationUnit _unitConcentration;
        private int _accuracy;

        public NewAnalysPassportControl()
        {
            // Loads the content declared in this control's XAML markup; the named elements of that
            // markup exist only after this call.
            InitializeComponent();
        }

        public Analyse Analyse
        {
            get { return _analyse; }
            set
            {
                _analyse = value;
                // The string must match the property name exactly, or bindings to Analyse will not
                // refresh, so renaming the property means changing this literal too.
                OnPropertyChanged("Analyse");
            }
        }

        public ObservableCollection<string> SamplingPlaces
        {
            get { return _samplingPlaces; }
            set
            {
                _samplingPlaces = value;
                OnPropertyChanged("SamplingPlaces");
            }
        }

        public ObservableCollection<string> IncreaseFactorsList
        {
            get { return _increaseFactorsList; }
            set
            {
                _increaseFactorsList = value;
                OnPropertyChanged("IncreaseFactorsList");
            }
        }

        public ObservableCollection<string> DecreaseFactorsList
        {
            get { return _decreaseFactorsList; }
            set
            {
                _decreaseFactorsList = value;
                OnPropertyChanged("DecreaseFactorsList");
            }
        }

        public ObservableCollection<string> OperatorList
        {
            get { return _operatorList; }
            set
            {
                _operatorList = value;
                OnPropertyChanged("OperatorList");
            }
        }

        public ObservableCollection<string> OperatorAnalysisList
        {
            get { return _operatorAnalysisList; }
            set
            {
                _operatorAnalysisList = value;
                OnPropertyChanged("OperatorAnalysisList");
            }
        }

        public ObservableCollection<string> ReasonsList
        {
            get { return _reasonsList; }
            set
            {
                _reasonsList = value;
                OnPropertyChanged("ReasonsList");
            }
        }

        public ObservableCollection<string> CapacityList
        {
            get { return _capacityList; }
            set
            {
                _capacityList = value;
                OnPropertyChanged("CapacityList");
            }
        }

        public bool IsPpm
        {
            get { return _isPpm; }
            set
            {
                _isPpm = value;
                OnPropertyChanged("IsPpm");
            }
        }

        public bool IsConvertFromPpm
        {
            get { return _isConvertFromPpm; }
            set
            {
                _isConvertFromPpm = value;
                OnPropertyChanged("IsConvertFromPpm");
            }
        }

        public ConcentrationUnit UnitConcentration
        {
            get { return _unitConcentration; }
            set
            {
                // Unlike the other setters, assigning the current unit again raises no event, so
                // listeners react only to a real change of unit.
                if (_unitConcentration != value)
                {
                    _unitConcentration = value;
                    OnPropertyChanged("UnitConcentration");
                }
            }
        }

        public int Accuracy
        {
            get { return _accuracy; }
            set
            {
                _accuracy = value;
                OnPropertyChanged("Accuracy");
            }
        }

        public string DeltaVg
        {
            // Built on every read from a delta sign and a localized resource string. It never
            // raises PropertyChanged, so a binding keeps the text it first read.
            get { return "Δ" + Properties.Resources.Ui_Vг; }
        }

        public string DeltaVm
        {
            get { return "Δ" + Properties.Resources.Ui_Vм; }
        }

        public string DeltaYi
        {
            // Fixed text with no resource lookup, unlike the two labels above.
            get { return "ΔYi"; }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // When no handler is subscribed the event is null and nothing is raised; otherwise the
            // handlers get this control as the sender.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }
}
