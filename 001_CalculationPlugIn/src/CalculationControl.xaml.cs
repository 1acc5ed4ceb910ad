/*
 * Code-behind for a WPF control that is its own data context. It turns a list of gas analyses into
 * per-component and per-ratio chart series, runs the calculation for the selected transformer and
 * exposes the results through bound properties. SetSettings is the entry point: setting Analyses
 * rebuilds the chart collections, and SelectedTransformer decides, through IsTransform, which
 * ratio direction and headers apply. StartCalculation feeds SelectedTransformer, Analyses and the
 * setup tables from Connection into Calculation, then writes changed defect keys and the next
 * analyse date back through Connection. The conclusion text is kept in step with the selected
 * analyse by a one-shot _autoConclusion flag. Text loaded from an analyse is only displayed; any
 * other assignment is saved as a new operator record and passed to the plug-in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalculationPlugIn.Chart;
using SysavanPlugin;
using SysavanPlugin.Controls;
using SysavanPlugin.Helpers;
using SysavanPlugin.Properties;
using OxyPlot;
using OxyPlot.Series;
using PlugIn;
using PlugIn.Connections;
using PlugIn.Helpers;

namespace CalculationPlugIn
{
    /// <summary>
    /// Логика взаимодействия для CalculationControl.xaml
    /// </summary>
    public partial class CalculationControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Host plug-in. It is assigned in the constructor after Initialization, and SetConclusion
        /// uses it to pass on every saved conclusion.
        /// </summary>
        private PlugIn _plugin;
        /// <summary>
        /// Culture used to parse measured values, limit values and dates. With ru-RU the decimal
        /// separator is a comma, so "12,5" parses to 12.5 and "12.5" does not parse as that number.
        /// </summary>
        private IFormatProvider _culture = new CultureInfo("ru-RU", true);

        private Analyse _selectedAnalyse;

        private Transformer _selectedTransformer;

        private TreeNode _selectedTreeNode;

        private ObservableCollection<CalculationAnalyse> _calculationAnalysesCollection;

        private ObservableCollection<Analyse> _analyses;

        private ObservableCollection<SetupTable> _voltageClasses;

        private int _accuracy;

        private bool _showNotAnalysedComponent;

        private bool _recommendedOneAndHalf;

        private bool _showMainGasDefectWithoutExceeding;

        private bool _isTransform;

        private bool _rowVisibility;

        private bool _freeVisibility;

        private string _absValueHeaderOne;

        private string _absValueHeaderTwo;

        private string _attitudeHeaderCH4DivH2;

        private string _attitudeHeaderC2H4DivC2H6;

        private ObservableCollection<Attitude> _attitudeGas;

        private string _conclusion;

        private bool _focusableConclusion;

        /// <summary>
        /// One-shot flag set by ValidateConclusion. With it set, the next Conclusion assignment
        /// only displays text loaded from the analyse and is not saved; SetConclusion clears it.
        /// </summary>
        private bool _autoConclusion;

        private ObservableCollection<ChartConcentration> _chartConcentrations;

        private ObservableCollection<ChartConcentration> _chartAttitudes;

        private int _selectedComponentIndex;

        private bool _isPpm;

        private ConcentrationUnit _unitConcentrationTransformer;

        private ConcentrationUnit _unitConcentrationEnter;

        private string _conclusionOfDate;

        private string _defectTransform;

        private bool _conclusionIsDisabled;

        /// <summary>
        /// Display names of the charted components, in the same order as the IndexComponent values
        /// 0 to 10 built by GetComponentAnalyses. SelectedComponentIndex therefore selects both a
        /// series and its chart title.
        /// </summary>
        private readonly List<string> _components = new List<string>
        {
            "H2", "CH4",
            "C2H2", "C2H4",
            "C2H6", "CO",
            "CO2", "O2",
            "N2", "H20",
            SysavanPlugin.Properties.Resources.Calculation_AnalysisCalculation_Ionol
        };

        private bool _isSolutionEquationVisibility;

        public CalculationControl(PlugIn plugin)
        {
            // DataContext is set to the control itself before the markup is loaded, so bindings in
            // the XAML resolve against these properties from the start.
            DataContext = this;
            InitializeComponent();
            // Initialization creates the collections that the Analyses setter and the chart
            // methods clear and fill, so it must run before any settings are applied.
            Initialization();
            _plugin = plugin;
        }

        /// <summary>
        /// Database access used for setup tables, defect keys, next analyse dates and conclusions;
        /// it is set only by SetSettings.
        /// </summary>
        public EnergyConnection Connection { get; private set; }

        /// <summary>
        /// Выбраный анализ
        /// </summary>
        public Analyse SelectedAnalyse
        {
            get { return _selectedAnalyse; }
            set
            {
                _selectedAnalyse = value;
                // Loads the stored operator text of the new analyse into Conclusion, using the
                // _autoConclusion flag so the text is not saved back.
                ValidateConclusion();
                OnPropertyChanged("SelectedAnalyse");
            }
        }

        /// <summary>
        /// Выбраный трансформатор
        /// </summary>
        public Transformer SelectedTransformer
        {
            get { return _selectedTransformer; }
            set
            {
                // A null transformer is ignored, so the previous selection and IsTransform stay in
                // place.
                if (value == null) return;
                _selectedTransformer = value;
                // IsTransform is true only for the Transformer device type. Its setter swaps the
                // ratio headers, and the value is also passed to each Attitude built afterwards.
                IsTransform = SelectedTransformer.DeviceType == DeviceType.Transformer;
                OnPropertyChanged("SelectedTransformer");
            }
        }

        /// <summary>
        /// Выбранный узел в дереве настройки объекта
        /// </summary>
        public TreeNode SelectedTreeNode
        {
            get { return _selectedTreeNode; }
            set
            {
                _selectedTreeNode = value;
                OnPropertyChanged("SelectedTreeNode");
            }
        }

        /// <summary>
        /// Колекция расчетов
        /// </summary>
        
        public ObservableCollection<CalculationAnalyse> CalculationAnalysesCollection
        {
            get { return _calculationAnalysesCollection; }
            set
            {
                _calculationAnalysesCollection = value;
                OnPropertyChanged("CalculationAnalysesCollection");
            }
        }

        /// <summary>
        /// Коллекция всех анализов
        /// </summary>
        public ObservableCollection<Analyse> Analyses
        {
            get { return _analyses; }
            set
            {
                _analyses = value;
                // Both chart collections are rebuilt from the new list; the attitude series use
                // the IsTransform value current at this moment.
                GetComponentAnalyses();
                GetAttitudeAnalyses();
                OnPropertyChanged("Analyses");
            }
        }

        /// <summary>
        /// Коллекция классов напряжений
        /// </summary>
        public ObservableCollection<SetupTable> VoltageClasses
        {
            get { return _voltageClasses; }
            set
            {
                _voltageClasses = value;
                OnPropertyChanged("VoltageClasses");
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

        public bool ShowNotAnalysedComponent
        {
            get { return _showNotAnalysedComponent; }
            set
            {
                _showNotAnalysedComponent = value;
                OnPropertyChanged("ShowNotAnalysedComponent");
            }
        }

        public bool RecommendedOneAndHalf
        {
            get { return _recommendedOneAndHalf; }
            set
            {
                _recommendedOneAndHalf = value;
                OnPropertyChanged("RecommendedOneAndHalf");
            }
        }

        public bool ShowMainGasDefectWithoutExceeding
        {
            get { return _showMainGasDefectWithoutExceeding; }
            set
            {
                _showMainGasDefectWithoutExceeding = value;
                OnPropertyChanged("ShowMainGasDefectWithoutExceeding");
            }
        }

        public bool IsTransform
        {
            get { return _isTransform; }
            set
            {
                _isTransform = value;
                HeaderChanged();
                OnPropertyChanged("IsTransform");
            }
        }

        private void HeaderChanged()
        {
            // For a transformer the ratios read CH4/H2 and C2H4/C2H6; for any other device type
            // the numerator and denominator are swapped in both headers.
            AttitudeHeaderC2H4DivC2H6 = IsTransform ? "C2H4/C2H6" : "C2H6/C2H4";
            AttitudeHeaderCH4DivH2 = IsTransform ? "CH4/H2" : "H2/CH4";
        }

        public bool RowVisibility
        {
            get { return _rowVisibility; }
            set
            {
                _rowVisibility = value;
                OnPropertyChanged("RowVisibility");
            }
        }

        public bool FreeVisibility
        {
            get { return _freeVisibility; }
            set
            {
                _freeVisibility = value;
                OnPropertyChanged("FreeVisibility");
            }
        }

        public string AbsValueHeaderOne
        {
            get { return _absValueHeaderOne; }
            set
            {
                _absValueHeaderOne = value;
                OnPropertyChanged("AbsValueHeaderOne");
            }
        }

        public string AbsValueHeaderTwo
        {
            get { return _absValueHeaderTwo; }
            set
            {
                _absValueHeaderTwo = value;
                OnPropertyChanged("AbsValueHeaderTwo");
            }
        }

        public string AttitudeHeaderCH4DivH2
        {
            get { return _attitudeHeaderCH4DivH2; }
            set
            {
                _attitudeHeaderCH4DivH2 = value;
                OnPropertyChanged("AttitudeHeaderCH4DivH2");
            }
        }

        public string AttitudeHeaderC2H4DivC2H6
        {
            get { return _attitudeHeaderC2H4DivC2H6; }
            set
            {
                _attitudeHeaderC2H4DivC2H6 = value;
                OnPropertyChanged("AttitudeHeaderC2H4DivC2H6");
            }
        }

        public ObservableCollection<Attitude> AttitudeGas
        {
            get { return _attitudeGas; }
            set
            {
                _attitudeGas = value;
                OnPropertyChanged("AttitudeGas");
            }
        }

        public string Conclusion
        {
            get { return _conclusion; }
            set
            {
                _conclusion = value;
                // SetConclusion either consumes the one-shot flag or saves the text, so any
                // database write happens before PropertyChanged is raised.
                SetConclusion();
                OnPropertyChanged("Conclusion");
            }
        }

        public bool FocusableConclusion
        {
            get { return _focusableConclusion; }
            set
            {
                _focusableConclusion = value;
                OnPropertyChanged("FocusableConclusion");
            }
        }

        private void SetConclusion()
        {
            // Text loaded by ValidateConclusion arrives with the flag set; clearing it here means
            // only that single assignment skips saving.
            if (_autoConclusion)
            {
                _autoConclusion = false;
                return;
            }
            // Any other assignment, whether typed by the user or made by DragConclusion, is stored
            // as a new operator record and then passed to the host plug-in.
            SaveConclusion();
            _plugin.OnConclusionData(Conclusion);
        }

        private void ValidateConclusion()
        {
            // The flag is raised before the assignment. If SelectedAnalyse is null, no assignment
            // follows, and the flag stays set until the next Conclusion assignment consumes it.
            _autoConclusion = true;
            if (SelectedAnalyse != null) Conclusion = SelectedAnalyse.AnalyseOperator;
        }

        /// <summary>
        /// Shared point buffers for the chart being opened; both chart handlers clear and refill
        /// them before building a view.
        /// </summary>
        public List<DataPoint> Points { get; set; }

        public List<DataPoint> LimitPoints { get; set; }

        public ObservableCollection<ChartConcentration> ChartConcentrations
        {
            get { return _chartConcentrations; }
            set
            {
                _chartConcentrations = value;
                OnPropertyChanged("ChartConcentrations");
            }
        }

        public ObservableCollection<ChartConcentration> ChartAttitudes
        {
            get { return _chartAttitudes; }
            set
            {
                _chartAttitudes = value;
                OnPropertyChanged("ChartAttitudes");
            }
        }



        /// <summary>
        /// Index into both ChartConcentrations and _components; it is valid from 0 to 10 after a
        /// rebuild from a non-empty Analyses.
        /// </summary>
        public int SelectedComponentIndex
        {
            get { return _selectedComponentIndex; }
            set
            {
                _selectedComponentIndex = value;
                OnPropertyChanged("SelectedComponentIndex");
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

        public ConcentrationUnit UnitConcentrationTransformer
        {
            get { return _unitConcentrationTransformer; }
            set
            {
                // Notification is raised only when the unit actually changes, and the same holds
                // for UnitConcentrationEnter below.
                if (_unitConcentrationTransformer != value)
                {
                    _unitConcentrationTransformer = value;
                    OnPropertyChanged("UnitConcentrationTransformer");
                }
            }
        }

        public ConcentrationUnit UnitConcentrationEnter
        {
            get { return _unitConcentrationEnter; }
            set
            {
                if (_unitConcentrationEnter != value)
                {
                    _unitConcentrationEnter = value;
                    OnPropertyChanged("UnitConcentrationEnter");
                }
            }
        }

        /// <summary>
        /// Filled by the DefectTransform setter rather than assigned on its own.
        /// </summary>
        public string ConclusionOfDate
        {
            get { return _conclusionOfDate; }
            set
            {
                _conclusionOfDate = value;
                OnPropertyChanged("ConclusionOfDate");
            }
        }

        public string DefectTransform
        {
            get { return _defectTransform; }
            set
            {
                _defectTransform = value;
                Analyse analyseChecked = null;
                // The loop ends on the last checked analyse in list order, not the first one.
                foreach (var analyse in Analyses.Where(analyse => analyse.IsChecked)) analyseChecked = analyse;
                // With a checked analyse, the heading is the resource text, a space and that
                // analyse's date in short date form; without one, it is the resource text alone.
                // AnalyseDate must parse under ru-RU, or the setter throws.
                ConclusionOfDate = analyseChecked != null ? SysavanPlugin.Properties.Resources.Ui_ConclusionOf + " " + DateTime.Parse(analyseChecked.AnalyseDate, new CultureInfo("ru-RU")).ToShortDateString() : SysavanPlugin.Properties.Resources.Ui_ConclusionOf;
                OnPropertyChanged("DefectTransform");
            }
        }

        /// <summary>
        /// Fills the backing fields directly, so no PropertyChanged fires and the Analyses setter's
        /// chart rebuild does not run on the empty list.
        /// </summary>
        private void Initialization()
        {
            _calculationAnalysesCollection = new ObservableCollection<CalculationAnalyse>();
            _attitudeGas = new ObservableCollection<Attitude>();
            _analyses = new ObservableCollection<Analyse>();
            _chartConcentrations = new ObservableCollection<ChartConcentration>();
            _chartAttitudes = new ObservableCollection<ChartConcentration>();
            Points = new List<DataPoint>();
            LimitPoints = new List<DataPoint>();
            IsSolutionEquationVisibility = false;
            // Both commands are created here for the markup to bind to. GetSolutionEquation
            // receives the command parameter; EnableSolutionEquation ignores it.
            GetSolutionEquationCommand = new SelectionCommand(GetSolutionEquation);
            EnableSolutionEquationCommand = new RelayCommand(arg => EnableSolutionEquation());
            _culture = new CultureInfo("ru-RU", true);
        }

        /// <summary>
        /// The order of these steps matters. Analyses builds the charts before SelectedTransformer
        /// changes IsTransform, so GetAttitudeAnalyses is called again once the device type is
        /// known. ConclusionIsDisabled is computed last because it reads both Analyses and
        /// SelectedAnalyse.
        /// </summary>
        public void SetSettings(PluginSettings settings)
        {
            Accuracy = settings.Accuracy;
            RecommendedOneAndHalf = settings.RecommendedOneAndHalf;
            ShowNotAnalysedComponent = settings.ShowNotAnalysedComponent;
            ShowMainGasDefectWithoutExceeding = settings.ShowMainGasDefectWithoutExceeding;
            Analyses = settings.Analyses;
            // Setting SelectedAnalyse loads its operator text into Conclusion through the one-shot
            // flag, so nothing is saved here. This matters because Connection is only assigned
            // further down.
            SelectedAnalyse = settings.SelectedAnalyse;
            SelectedTransformer = settings.SelectedTransformer;
            // Rebuilds the ratio series with the IsTransform value that SelectedTransformer has
            // just set.
            GetAttitudeAnalyses();
            UnitConcentrationTransformer = settings.UnitConcentrationForTransformer;
            UnitConcentrationEnter = settings.UnitConcentrationForEnter;
            SelectedTreeNode = settings.SelectedTreeNode;
            VoltageClasses = settings.VoltageClasses;
            Connection = settings.Connection;
            ConclusionIsDisabled = IsEnabledConclusion();
        }

        public bool ConclusionIsDisabled
        {
            get { return _conclusionIsDisabled; }
            set
            {
                _conclusionIsDisabled = value;
                OnPropertyChanged("ConclusionIsDisabled");
            }
        }

        /// <summary>
        /// The result is bound to IsEnabled of the conclusion box, so true means editable. It is
        /// true only for the last checked analyse, or for the first analyse when that one is
        /// checked. This needs a non-null SelectedAnalyse and a non-empty Analyses list; with no
        /// checked analyse the first test is false.
        /// </summary>
        private bool IsEnabledConclusion()
        {
            if (Analyses.Where(analyse => analyse.IsChecked).ToList().LastOrDefault()?.Key.Equals(SelectedAnalyse.Key) == true || (Analyses.First().Key.Equals(SelectedAnalyse.Key) && Analyses.First().IsChecked))
                return true;
            return false;
        }

        public bool IsSolutionEquationVisibility
        {
            get { return _isSolutionEquationVisibility; }
            set
            {
                _isSolutionEquationVisibility = value;
                OnPropertyChanged("IsSolutionEquationVisibility");
            }
        }


        public ICommand GetSolutionEquationCommand { get; set; }

        /// <summary>
        /// Shows the command parameter's text in a message box; a null parameter throws at
        /// ToString.
        /// </summary>
        public void GetSolutionEquation(object sender)
        {
            MessageBox.Show(sender.ToString());
        }


        public ICommand EnableSolutionEquationCommand { get; set; }

        public void EnableSolutionEquation()
        {
            // Each call flips the visibility flag, so the same command both shows and hides the
            // section.
            IsSolutionEquationVisibility = !IsSolutionEquationVisibility;
        }

        /// <summary>
        /// The button's Tag must hold an integer index 0 to 3 into ChartAttitudes, in the order
        /// C2H2/C2H4, CH4/H2, C2H4/C2H6, CO2/CO. The button's content is appended to the window
        /// title.
        /// </summary>
        private void ViewAttitudeChart(object sender, RoutedEventArgs e)
        {
            if (SelectedTransformer == null) return;
            var button = (Button)sender;
            int tag = int.Parse(button.Tag.ToString());
            // Points is shared with ViewComponentChart and is emptied before each chart is built.
            Points.Clear();
            for (var i = 0; i < ChartAttitudes[tag].DateConcentrationPairs.Count; i++)
            {
                var pair = ChartAttitudes[tag].DateConcentrationPairs[i];
                // Attitude points use the zero-based Index set in GetAttitudeAnalyses, so the
                // first analyse sits at x = 0.
                Points.Add(new DataPoint(pair.Index, pair.Concentration));
            }
            var chartComponentControlView = new ChartComponentControl { Points = Points, OxyPlotModel = new PlotModel() };
            chartComponentControlView.SetupPlotModel();
            WindowShower.Show("OK", Properties.Resources.CalculationControl_ViewAttitudeChart_График_изменения + button.Content, new ChartComponentControl(), chartComponentControlView, b => { });
        }

        /// <summary>
        /// Builds four ratio series, one point per analyse, from the measured values of seven
        /// gases. The ratios themselves are computed inside Attitude, which also receives
        /// IsTransform.
        /// </summary>
        private void GetAttitudeAnalyses()
        {
            // The old series are removed first, so a null or empty Analyses leaves ChartAttitudes
            // empty.
            ChartAttitudes.Clear();
            if (Analyses == null || Analyses.Count == 0) return;
            var attitudeChartPoints = new List<Attitude>();
            for (var i = 0; i < Analyses.Count; i++)
            {
                // Only the text before the first '+' is parsed, so "12,5+0,3" gives 12.5 under
                // ru-RU. A value that does not parse throws and stops the whole rebuild.
                attitudeChartPoints.Add(new Attitude(
                    double.Parse(Analyses[i].H2.MeasuredValue.Split('+')[0], _culture),
                    double.Parse(Analyses[i].CH4.MeasuredValue.Split('+')[0], _culture),
                    double.Parse(Analyses[i].C2H2.MeasuredValue.Split('+')[0], _culture),
                    double.Parse(Analyses[i].C2H4.MeasuredValue.Split('+')[0], _culture),
                    double.Parse(Analyses[i].C2H6.MeasuredValue.Split('+')[0], _culture),
                    double.Parse(Analyses[i].CO.MeasuredValue.Split('+')[0], _culture),
                    double.Parse(Analyses[i].CO2.MeasuredValue.Split('+')[0], _culture),
                    IsTransform
                ));
            }
            var dateConcentrationPairsC2H2DivC2H4 = new List<DateConcentrationPair>();
            var dateConcentrationPairsCH4DivH2 = new List<DateConcentrationPair>();
            var dateConcentrationPairsC2H4DivC2H6 = new List<DateConcentrationPair>();
            var dateConcentrationPairsCO2DivCO = new List<DateConcentrationPair>();
            for (int i = 0; i < attitudeChartPoints.Count; i++)
            {
                dateConcentrationPairsC2H2DivC2H4.Add(new DateConcentrationPair { Index = i, Concentration = attitudeChartPoints[i].C2H2DivC2H4 });
                dateConcentrationPairsCH4DivH2.Add(new DateConcentrationPair { Index = i, Concentration = attitudeChartPoints[i].CH4DivH2 });
                dateConcentrationPairsC2H4DivC2H6.Add(new DateConcentrationPair { Index = i, Concentration = attitudeChartPoints[i].C2H4DivC2H6 });
                dateConcentrationPairsCO2DivCO.Add(new DateConcentrationPair { Index = i, Concentration = attitudeChartPoints[i].CO2DivCO });
            }
            // IndexComponent values 0 to 3 match the integer Tag expected by ViewAttitudeChart.
            ChartAttitudes.Add(new ChartConcentration { IndexComponent = 0, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsC2H2DivC2H4) });
            ChartAttitudes.Add(new ChartConcentration { IndexComponent = 1, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsCH4DivH2) });
            ChartAttitudes.Add(new ChartConcentration { IndexComponent = 2, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsC2H4DivC2H6) });
            ChartAttitudes.Add(new ChartConcentration { IndexComponent = 3, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsCO2DivCO) });
        }

        /// <summary>
        /// Plots the series picked by SelectedComponentIndex together with its limit line. Any
        /// failure, such as an index outside 0 to 10 or an empty ChartConcentrations, is written to
        /// the log instead of propagating.
        /// </summary>
        public void ViewComponentChart(object sender, RoutedEventArgs e)
        {
            try
            {
                Points.Clear();
                LimitPoints.Clear();
                for (var i = 0; i < ChartConcentrations[SelectedComponentIndex].DateConcentrationPairs.Count; i++)
                {
                    var pair = ChartConcentrations[SelectedComponentIndex].DateConcentrationPairs[i];
                    Points.Add(new DataPoint(pair.Index, pair.Concentration));
                    // Each measured point has a limit point at the same x, so the two lines match
                    // analyse by analyse.
                    LimitPoints.Add(new DataPoint(pair.Index, pair.LimitValue));
                }

                var chartComponentControlView = new ChartComponentControl { Points = Points, LimitPoints = LimitPoints, OxyPlotModel = new PlotModel() };
                chartComponentControlView.SetupPlotModel();
                // The title takes the component name from _components at the same index as the
                // series.
                WindowShower.Show("OK", Properties.Resources.CalculationControl_ViewComponentChart_График_изменения_концентрации + _components[SelectedComponentIndex], new ChartComponentControl(), chartComponentControlView, b => { });
            }
            catch (Exception exception)
            {
                Logger.Write(exception);
            }
        }

        /// <summary>
        /// Builds eleven series, one per component. Each holds one point per analyse, with its
        /// date, measured value and limit value.
        /// </summary>
        private void GetComponentAnalyses()
        {
            // The return comes before the Clear, so with a null or empty Analyses the previous
            // concentration series stay in place.
            if (Analyses == null || Analyses.Count == 0) return;
            ChartConcentrations.Clear();
            var dateConcentrationPairsH2 = new List<DateConcentrationPair>();
            var dateConcentrationPairsCH4 = new List<DateConcentrationPair>();
            var dateConcentrationPairsC2H2 = new List<DateConcentrationPair>();
            var dateConcentrationPairsC2H4 = new List<DateConcentrationPair>();
            var dateConcentrationPairsC2H6 = new List<DateConcentrationPair>();
            var dateConcentrationPairsCO = new List<DateConcentrationPair>();
            var dateConcentrationPairsCO2 = new List<DateConcentrationPair>();
            var dateConcentrationPairsO2 = new List<DateConcentrationPair>();
            var dateConcentrationPairsN2 = new List<DateConcentrationPair>();
            var dateConcentrationPairsH2O = new List<DateConcentrationPair>();
            var dateConcentrationPairsIonol = new List<DateConcentrationPair>();
            for (var i = 0; i < Analyses.Count; i++)
            {
                var analysis = Analyses[i];
                // Index starts at 1 here, unlike the attitude series. Dates and limits are parsed
                // with _culture, and only the part of the measured value before the first '+' is
                // used. One unparsable value throws and leaves ChartConcentrations cleared but
                // unfilled.
                dateConcentrationPairsH2.Add(new DateConcentrationPair { Index = i + 1, AnalyseDate = DateTime.Parse(analysis.AnalyseDate, _culture), Concentration = double.Parse(analysis.H2.MeasuredValue.Split('+')[0], _culture), LimitValue = double.Parse(analysis.H2.LimitValue, _culture) });
                dateConcentrationPairsCH4.Add(new DateConcentrationPair { Index = i + 1, AnalyseDate = DateTime.Parse(analysis.AnalyseDate, _culture), Concentration = double.Parse(analysis.CH4.MeasuredValue.Split('+')[0], _culture), LimitValue = double.Parse(analysis.CH4.LimitValue, _culture) });
                dateConcentrationPairsC2H2.Add(new DateConcentrationPair { Index = i + 1, AnalyseDate = DateTime.Parse(analysis.AnalyseDate, _culture), Concentration = double.Parse(analysis.C2H2.MeasuredValue.Split('+')[0], _culture), LimitValue = double.Parse(analysis.C2H2.LimitValue, _culture) });
                dateConcentrationPairsC2H4.Add(new DateConcentrationPair { Index = i + 1, AnalyseDate = DateTime.Parse(analysis.AnalyseDate, _culture), Concentration = double.Parse(analysis.C2H4.MeasuredValue.Split('+')[0], _culture), LimitValue = double.Parse(analysis.C2H4.LimitValue, _culture) });
                dateConcentrationPairsC2H6.Add(new DateConcentrationPair { Index = i + 1, AnalyseDate = DateTime.Parse(analysis.AnalyseDate, _culture), Concentration = double.Parse(analysis.C2H6.MeasuredValue.Split('+')[0], _culture), LimitValue = double.Parse(analysis.C2H6.LimitValue, _culture) });
                dateConcentrationPairsCO.Add(new DateConcentrationPair { Index = i + 1, AnalyseDate = DateTime.Parse(analysis.AnalyseDate, _culture), Concentration = double.Parse(analysis.CO.MeasuredValue.Split('+')[0], _culture), LimitValue = double.Parse(analysis.CO.LimitValue, _culture) });
                dateConcentrationPairsCO2.Add(new DateConcentrationPair { Index = i + 1, AnalyseDate = DateTime.Parse(analysis.AnalyseDate, _culture), Concentration = double.Parse(analysis.CO2.MeasuredValue.Split('+')[0], _culture), LimitValue = double.Parse(analysis.CO2.LimitValue, _culture) });
                dateConcentrationPairsO2.Add(new DateConcentrationPair { Index = i + 1, AnalyseDate = DateTime.Parse(analysis.AnalyseDate, _culture), Concentration = double.Parse(analysis.O2.MeasuredValue.Split('+')[0], _culture), LimitValue = double.Parse(analysis.O2.LimitValue, _culture) });
                dateConcentrationPairsN2.Add(new DateConcentrationPair { Index = i + 1, AnalyseDate = DateTime.Parse(analysis.AnalyseDate, _culture), Concentration = double.Parse(analysis.N2.MeasuredValue.Split('+')[0], _culture), LimitValue = double.Parse(analysis.N2.LimitValue, _culture) });
                dateConcentrationPairsH2O.Add(new DateConcentrationPair { Index = i + 1, AnalyseDate = DateTime.Parse(analysis.AnalyseDate, _culture), Concentration = double.Parse(analysis.H2O.MeasuredValue.Split('+')[0], _culture), LimitValue = double.Parse(analysis.H2O.LimitValue, _culture) });
                dateConcentrationPairsIonol.Add(new DateConcentrationPair { Index = i + 1, AnalyseDate = DateTime.Parse(analysis.AnalyseDate, _culture), Concentration = double.Parse(analysis.Ionol.MeasuredValue.Split('+')[0], _culture), LimitValue = double.Parse(analysis.Ionol.LimitValue, _culture) });
            }
            // IndexComponent values 0 to 10 follow the order of _components.
            ChartConcentrations.Add(new ChartConcentration { IndexComponent = 0, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsH2) });
            ChartConcentrations.Add(new ChartConcentration { IndexComponent = 1, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsCH4) });
            ChartConcentrations.Add(new ChartConcentration { IndexComponent = 2, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsC2H2) });
            ChartConcentrations.Add(new ChartConcentration { IndexComponent = 3, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsC2H4) });
            ChartConcentrations.Add(new ChartConcentration { IndexComponent = 4, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsC2H6) });
            ChartConcentrations.Add(new ChartConcentration { IndexComponent = 5, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsCO) });
            ChartConcentrations.Add(new ChartConcentration { IndexComponent = 6, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsCO2) });
            ChartConcentrations.Add(new ChartConcentration { IndexComponent = 7, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsO2) });
            ChartConcentrations.Add(new ChartConcentration { IndexComponent = 8, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsN2) });
            ChartConcentrations.Add(new ChartConcentration { IndexComponent = 9, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsH2O) });
            ChartConcentrations.Add(new ChartConcentration { IndexComponent = 10, DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(dateConcentrationPairsIonol) });
        }

        /// <summary>
        /// Runs the calculation for the selected transformer with the current settings. It
        /// publishes the result rows, visibility flags, ratios and column headers, then stores
        /// derived defect keys and the next analyse date. Any exception is logged, and the steps
        /// after the failing one are skipped.
        /// </summary>
        public void StartCalculation()
        {
            // Without a selected transformer nothing is calculated, and all previous results stay.
            if (SelectedTransformer == null) return;
            try
            {
                var calculation = new Calculation(RecommendedOneAndHalf, Accuracy, ShowNotAnalysedComponent, ShowMainGasDefectWithoutExceeding);
                bool rowVisibility, freeVisibility;
                ObservableCollection<Attitude> attitudeGas;
                // AnalysisCalculation reads setup tables through Connection, so SetSettings must
                // have run first; the out values are copied to the bound properties right after.
                CalculationAnalysesCollection = new ObservableCollection<CalculationAnalyse>(
                    calculation.AnalysisCalculation(SelectedTransformer, Analyses, Connection.GetSetupTables(), out rowVisibility, out freeVisibility, out attitudeGas));
                RowVisibility = rowVisibility;
                FreeVisibility = freeVisibility;
                AttitudeGas = attitudeGas;
                // IndexFreeGas picks which of the two date headers gets the conversion suffix: 1
                // marks the second, 2 the first, and any other value neither.
                if (calculation.IndexFreeGas == 1)
                {
                    // The custom format uses a literal dot, so the header text does not depend on
                    // the current culture.
                    AbsValueHeaderOne = calculation.AbsValueHeaderOne.ToString("dd.MM.yyyy");
                    AbsValueHeaderTwo = calculation.AbsValueHeaderTwo.ToString("dd.MM.yyyy") + SysavanPlugin.Properties.Resources.EnergyViewModel_StartCalculation_Conversion;
                }
                else if (calculation.IndexFreeGas == 2)
                {
                    AbsValueHeaderOne = calculation.AbsValueHeaderOne.ToString("dd.MM.yyyy") + SysavanPlugin.Properties.Resources.EnergyViewModel_StartCalculation_Conversion;
                    AbsValueHeaderTwo = calculation.AbsValueHeaderTwo.ToString("dd.MM.yyyy");
                }
                else
                {
                    AbsValueHeaderOne = calculation.AbsValueHeaderOne.ToString("dd.MM.yyyy");
                    AbsValueHeaderTwo = calculation.AbsValueHeaderTwo.ToString("dd.MM.yyyy");
                }
                // Defect keys are written back only for devices of the Transformer type.
                if (IsTransform)
                {
                    if (attitudeGas.Count > 0)
                    {
                        // Keys come from the first ratio row. A computed key is written only when
                        // it differs from the value held by SelectedTransformer, and a zero is
                        // replaced by a fixed key just before writing.
                        var keyDefect = attitudeGas.First().AttitudeDefect;
                        if (SelectedTransformer.KeyDefect != keyDefect)
                        {
                            if (keyDefect == 0) keyDefect = 14;
                            // UpdateFieldTransformer changes only the database row;
                            // SelectedTransformer keeps its old value in memory.
                            UpdateFieldTransformer("KeyDefect", keyDefect);
                        }

                        var keyViewDefect = attitudeGas.First().ViewDefect;
                        if (SelectedTransformer.ViewDefect != keyViewDefect)
                        {
                            if (keyViewDefect == 0) keyViewDefect = 5;
                            UpdateFieldTransformer("KeyViewDefect", keyViewDefect);
                        }

                        var keyElaborationDefect = attitudeGas.First().ElaborationDefect;
                        if (SelectedTransformer.ElaborationDefect != keyElaborationDefect)
                        {
                            if (keyElaborationDefect == 0) keyElaborationDefect = 17;
                            UpdateFieldTransformer("KeyElaboration", keyElaborationDefect);
                        }
                    }

                    // Main-gas and relative-speed keys come from the first result row and are
                    // handled only when its Diagnostic is present.
                    if (CalculationAnalysesCollection.Count > 0 && CalculationAnalysesCollection.First().Diagnostic != null)
                    {
                        var keyMainGasDefect = CalculationAnalysesCollection.First().Diagnostic.MainGasKey;
                        if (SelectedTransformer.MainGasDefect != keyMainGasDefect)
                        {
                            if (keyMainGasDefect == 0) keyMainGasDefect = 28;
                            UpdateFieldTransformer("KeyMainGasDefect", keyMainGasDefect);
                        }

                        var keyRelativeSpeedDefect = CalculationAnalysesCollection.First().Diagnostic.RelativeSpeedKey;
                        if (SelectedTransformer.RelativeSpeedDefect != keyRelativeSpeedDefect)
                        {
                            if (keyRelativeSpeedDefect == 0) keyRelativeSpeedDefect = 29;
                            UpdateFieldTransformer("KeyRelativeSpeedDefect", keyRelativeSpeedDefect);
                        }
                    }
                }
                // Setting DefectTransform also refreshes ConclusionOfDate from the last checked
                // analyse.
                DefectTransform = calculation.DefectsTransformer;
                // MinTime is turned into the next analyse date and stored; a null value skips this
                // step.
                SetNextAnalyseDate(calculation.MinTime);
            }
            catch (Exception e)
            {
                Logger.Write(e);
            }
        }

        /// <summary>
        /// Writes one integer column of the passport row whose TransformerKey equals the selected
        /// transformer's key; nameField is placed into the statement as the column name.
        /// </summary>
        private void UpdateFieldTransformer(string nameField, int keyField)
        {
            string query = "UPDATE TransformerPassportTable SET " + nameField + "=" + keyField + " WHERE TransformerKey=" + SelectedTransformer.Key;
            Connection.NonExecuteQuery(query);
        }

        /// <summary>
        /// The count is taken from the text after the last '=', with the unit word removed. For
        /// example, a value ending in the month resource whose number part is 6 sets
        /// NextAnalyseDate to six months after MaxAnalyseDate.
        /// </summary>
        private void SetNextAnalyseDate(string minTime)
        {
            if (minTime == null) return;
            try
            {
                if (minTime.EndsWith(SysavanPlugin.Properties.Resources.Calculation_MinimalTimeInDefect_Month))
                {
                    string strCount = minTime.Substring(minTime.LastIndexOf('=') + 1).Replace(SysavanPlugin.Properties.Resources.Calculation_MinimalTimeInDefect_Month, "");
                    SelectedTransformer.NextAnalyseDate = SelectedTransformer.MaxAnalyseDate.AddMonths(int.Parse(strCount));
                }
                else
                {
                    // Any text without the month suffix is treated as a day count. If the
                    // remainder is not an integer, int.Parse throws and the error is logged with
                    // nothing stored.
                    string strCount = minTime.Substring(minTime.LastIndexOf('=') + 1).Replace(SysavanPlugin.Properties.Resources.Calculation_MinimalTimeInDefect_Day, "");
                    SelectedTransformer.NextAnalyseDate = SelectedTransformer.MaxAnalyseDate.AddDays(int.Parse(strCount));
                }
                // The stored value is the ru-RU text form of NextAnalyseDate; the in-memory value
                // is already updated even if this write fails.
                string strQuery = "UPDATE TransformerPassportTable SET NextAnalysDate='" + SelectedTransformer.NextAnalyseDate.ToString(new CultureInfo("ru-RU")) + "' WHERE TransformerKey=" + SelectedTransformer.Key;
                Connection.NonExecuteQuery(strQuery);
            }
            catch (Exception e)
            {
                Logger.Write(e);
            }
        }

        /// <summary>
        /// Marks the transformer red when any result row exceeds either absolute value, and black
        /// otherwise, then stores that colour in FrequentlyControlled. When the colour already
        /// matches, it returns before touching the tree node or the database.
        /// </summary>
        private void GetColorTransform()
        {
            if (SelectedTransformer == null) return;
            var isRed = false;
            foreach (var calculationAnalyse in CalculationAnalysesCollection)
            {
                if (calculationAnalyse.AbsValueOne.Excess || calculationAnalyse.AbsValueTwo.Excess) isRed = true;
            }
            if (isRed)
            {
                if (SelectedTransformer.Color.Equals("Red")) return;
                SelectedTransformer.Color = "Red";
                // The tree node is recoloured together with the transformer, so SelectedTreeNode
                // must be set whenever the colour changes.
                SelectedTreeNode.Color = "Red";
            }
            else
            {
                if (SelectedTransformer.Color.Equals("Black")) return;
                SelectedTransformer.Color = "Black";
                SelectedTreeNode.Color = "Black";
            }
            var str = "UPDATE TransformerPassportTable SET FrequentlyControlled='" + SelectedTransformer.Color + "' WHERE TransformerKey=" + SelectedTransformer.Key + ";";
            Connection.NonExecuteQuery(str);
        }

        /// <summary>
        /// Each save inserts a new operator record rather than updating the old one. It then points
        /// the selected analyse at that record and marks the analyse verified.
        /// </summary>
        private void SaveConclusion()
        {
            // The new key is the largest existing key plus one. With an empty table or a failed
            // read, GetLastId returns 0, so the first key is 1.
            var lastId = GetLastId("AnalysOperator", "AnalysOperatorKey") + 1;
            // A null conclusion is saved as empty text, and each single quote is doubled so the
            // text stays one SQL string literal; for example, it's becomes it''s.
            var safeConclusion = (Conclusion ?? string.Empty).Replace("'", "''");
            var strQuery1 = "INSERT INTO AnalysOperator(AnalysOperatorKey, AnalysOperator) VALUES('" + lastId + "','" + safeConclusion + "');";
            Connection.NonExecuteQuery(strQuery1);
            // Runs after the insert, so the analyse row refers to a key that already exists.
            var strQuery2 = "UPDATE AnalysPassportTable SET AnalysOperatorKey=" + lastId + ", IsVerified=1 WHERE AnalysPassportTableKey=" + SelectedAnalyse.Key + ";";
            Connection.NonExecuteQuery(strQuery2);
        }

        /// <summary>
        /// Reads all rows of the table and returns the largest value of the idName column.
        /// </summary>
        private int GetLastId(string table, string idName)
        {
            var lastId = new ObservableCollection<int>();
            try
            {
                var strQuery = "SELECT * FROM " + table;
                lastId = Connection.GetIdCollection(strQuery, idName);
            }
            catch (Exception e)
            {
                Logger.Write(e);
            }
            // Appending 0 keeps Max from throwing on an empty collection and makes 0 the smallest
            // possible result.
            return lastId.Concat(new[] { 0 }).Max();
        }

        /// <summary>
        /// Copies the computed defect text into the conclusion. Because the one-shot flag is not
        /// set, this assignment is saved and sent to the plug-in. Nothing happens without a
        /// selected analyse.
        /// </summary>
        public void DragConclusion(object sender, RoutedEventArgs e)
        {
            if (SelectedAnalyse == null) return;
            FocusableConclusion = true;
            Conclusion = DefectTransform;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
