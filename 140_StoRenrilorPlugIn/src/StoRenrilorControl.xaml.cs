/*
 * Drives a WPF control that is bound to itself and shows a transformer's gas analyses, chart
 * series built from them, calculation results and an operator conclusion. SetSettings passes in
 * the analyses, selections and connection. The Analyses setter rebuilds eleven component series
 * and four ratio series from strings parsed with the ru-RU culture. StartCalculation fills the
 * result rows, headers and DefectTransform, then writes a next-analysis date through Connection.
 * Conclusion assignments are saved to the database and passed to the plugin, except the one that
 * follows a change of SelectedAnalyse, which a one-shot flag suppresses.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using PlugIn;
using PlugIn.Connections;
using PlugIn.Helpers;
using CalculationPlugIn.Chart;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DateTime = System.DateTime;

namespace StoRenrilorPlugIn
{
    /// <summary>
    /// Interaction logic for StoRenrilorControl.xaml
    /// </summary>
    public partial class StoRenrilorControl : UserControl, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Every number and date in this control is parsed or formatted with the ru-RU culture, so
        /// a comma is the decimal separator: "1,5" parses as 1.5, and "1.5" does not parse as that
        /// value.
        /// </summary>
        private readonly IFormatProvider _culture = new CultureInfo("ru-RU", true);
        /// <summary>
        /// Assigned only after Initialization has run, and read only by SetConclusion to pass the
        /// saved conclusion text on.
        /// </summary>
        private PlugIn _plugin;
        private Analyse _selectedAnalyse;
        private Transformer _selectedTransformer;
        private TreeNode _selectedTreeNode;


        private ObservableCollection<CalculationAnalyse>
            _calculationAnalysesCollection;

        private ObservableCollection<Analyse> _analyses;
        private ObservableCollection<SetupTable> _voltageClasses;

        private int _accuracy;
        private bool _showNotAnalysedComponent;
        private bool _recommendedOneAndHalf;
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
        /// One-shot flag. ValidateConclusion sets it, and the next Conclusion assignment clears it
        /// instead of saving. If SelectedAnalyse is null, the flag stays set, so the next
        /// assignment from any source is the one that is skipped.
        /// </summary>
        private bool _autoConclusion;
        private bool _isPpm = false;
        private bool _conclusionIsDisabled;

        #endregion

        #region ObservableCollections

        private ObservableCollection<ChartConcentration> _chartConcentrations;
        private ObservableCollection<ChartConcentration> _chartAttitudes;

        #endregion

        #region Concentration

        private int _selectedComponentIndex;
        private ConcentrationUnit _unitConcentrationTransformer;
        private ConcentrationUnit _unitConcentrationEnter;
        private string _conclusionOfDate;
        private string _defectTransform;
        /// <summary>
        /// The order matches IndexComponent 0..10 in GetComponentAnalyses, so
        /// SelectedComponentIndex picks both the series and its title text from the same position.
        /// </summary>
        private readonly List<string> _components = new List<string>
        {
            "H2", "CH4", "C2H2", "C2H4", "C2H6", "CO", "CO2", "O2", "N2", "H20", SysavanPlugin.Properties.Resources
                .Calculation_AnalysisCalculation_Ionol
        };

        #endregion

        #region Constructors

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="plugin"></param>
        public StoRenrilorControl(PlugIn plugin)
        {
            // Set before InitializeComponent so that the XAML bindings resolve against this
            // control's own properties from the start.
            DataContext = this;
            InitializeComponent();
            // Creates the collections before any setter can run, because GetComponentAnalyses and
            // GetAttitudeAnalyses call Clear on them rather than creating new ones.
            Initialization();
            _plugin = plugin;
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Инициализация
        /// </summary>
        private void Initialization()
        {
            _calculationAnalysesCollection = new ObservableCollection<CalculationAnalyse>();
            _attitudeGas = new ObservableCollection<Attitude>();
            _analyses = new ObservableCollection<Analyse>();

            #region Chart

            _chartConcentrations = new ObservableCollection<ChartConcentration>();
            _chartAttitudes = new ObservableCollection<ChartConcentration>();
            // Both chart buttons share these two lists, and each button clears them before filling
            // them again.
            Points = new List<DataPoint>();
            LimitPoints = new List<DataPoint>();

            #endregion

            #region RUO

            IsSolutionEquationVisibility = false;
            GetSolutionEquationCommand = new SysavanPlugin.Helpers.SelectionCommand(GetSolutionEquation);
            // The lambda ignores the command argument and only toggles
            // IsSolutionEquationVisibility.
            EnableSolutionEquationCommand =
                new SysavanPlugin.Helpers.RelayCommand(arg => { EnableSolutionEquation(); });

            #endregion
        }

        #endregion

        #region Properties

        #region Include

        public EnergyConnection Connection { get; private set; }

        public Analyse SelectedAnalyse
        {
            get => _selectedAnalyse;
            set
            {
                _selectedAnalyse = value;
                // Runs before the notification, so the conclusion of the newly selected analysis
                // is loaded without being written back to the database.
                ValidateConclusion();
                OnPropertyChanged(nameof(SelectedAnalyse));
            }
        }

        public Transformer SelectedTransformer
        {
            get => _selectedTransformer;
            set
            {
                // A null value is ignored: the previous transformer stays selected and IsTransform
                // is not recomputed.
                if (value == null)
                    return;

                _selectedTransformer = value;
                // Setting IsTransform also swaps the ratio headers through HeaderChanged.
                IsTransform = SelectedTransformer.DeviceType == DeviceType.Transformer;
                OnPropertyChanged(nameof(SelectedTransformer));
            }
        }

        public TreeNode SelectedTreeNode
        {
            get => _selectedTreeNode;
            set
            {
                _selectedTreeNode = value;
                OnPropertyChanged(nameof(SelectedTreeNode));
            }
        }

        public ObservableCollection<CalculationAnalyse> CalculationAnalysesCollection
        {
            get => _calculationAnalysesCollection;
            set
            {
                _calculationAnalysesCollection = value;
                OnPropertyChanged(nameof(CalculationAnalysesCollection));
            }
        }

        public ObservableCollection<Analyse> Analyses
        {
            get => _analyses;
            set
            {
                _analyses = value;
                // Both series sets are rebuilt here, and the ratios use whatever IsTransform holds
                // at this moment. For that reason SetSettings rebuilds the ratios again after it
                // sets the transformer.
                GetComponentAnalyses();
                GetAttitudeAnalyses();
                OnPropertyChanged(nameof(Analyses));
            }
        }

        public ObservableCollection<SetupTable> VoltageClasses
        {
            get => _voltageClasses;
            set
            {
                _voltageClasses = value;
                OnPropertyChanged(nameof(VoltageClasses));
            }
        }

        public int Accuracy
        {
            get => _accuracy;
            set
            {
                _accuracy = value;
                OnPropertyChanged(nameof(Accuracy));
            }
        }

        public bool ShowNotAnalysedComponent
        {
            get => _showNotAnalysedComponent;
            set
            {
                _showNotAnalysedComponent = value;
                OnPropertyChanged(nameof(ShowNotAnalysedComponent));
            }
        }

        public bool RecommendedOneAndHalf
        {
            get => _recommendedOneAndHalf;
            set
            {
                _recommendedOneAndHalf = value;
                OnPropertyChanged(nameof(RecommendedOneAndHalf));
            }
        }

        public bool IsTransform
        {
            get => _isTransform;
            set
            {
                _isTransform = value;
                HeaderChanged();
                OnPropertyChanged(nameof(IsTransform));
            }
        }

        /// <summary>
        /// Заголовок поменялся
        /// </summary>
        private void HeaderChanged()
        {
            // For a transformer the headers read C2H4/C2H6 and CH4/H2. For any other device type
            // they read the inverse, C2H6/C2H4 and H2/CH4.
            AttitudeHeaderC2H4DivC2H6 = IsTransform ? "C2H4/C2H6" : "C2H6/C2H4";
            AttitudeHeaderCH4DivH2 = IsTransform ? "CH4/H2" : "H2/CH4";
        }

        //Показывать/скрывать ряд для заефиксированных параметров
        public bool RowVisibility
        {
            get => _rowVisibility;
            set
            {
                _rowVisibility = value;
                OnPropertyChanged(nameof(RowVisibility));
            }
        }

        //Показывать/скрывать для колонки не измеренной
        public bool FreeVisibility
        {
            get => _freeVisibility;
            set
            {
                _freeVisibility = value;
                OnPropertyChanged(nameof(FreeVisibility));
            }
        }

        public string AbsValueHeaderOne
        {
            get => _absValueHeaderOne;
            set
            {
                _absValueHeaderOne = value;
                OnPropertyChanged(nameof(AbsValueHeaderOne));
            }
        }

        public string AbsValueHeaderTwo
        {
            get => _absValueHeaderTwo;
            set
            {
                _absValueHeaderTwo = value;
                OnPropertyChanged(nameof(AbsValueHeaderTwo));
            }
        }

        //Отношение CH4/H2
        public string AttitudeHeaderCH4DivH2
        {
            get => _attitudeHeaderCH4DivH2;
            set
            {
                _attitudeHeaderCH4DivH2 = value;
                OnPropertyChanged(nameof(AttitudeHeaderCH4DivH2));
            }
        }

        //Отношение C2H4/C2H6
        public string AttitudeHeaderC2H4DivC2H6
        {
            get => _attitudeHeaderC2H4DivC2H6;
            set
            {
                _attitudeHeaderC2H4DivC2H6 = value;
                OnPropertyChanged(nameof(AttitudeHeaderC2H4DivC2H6));
            }
        }

        //Отношения газов
        public ObservableCollection<Attitude> AttitudeGas
        {
            get => _attitudeGas;
            set
            {
                _attitudeGas = value;
                OnPropertyChanged(nameof(AttitudeGas));
            }
        }

        //Заключение оператора
        public string Conclusion
        {
            get => _conclusion;
            set
            {
                _conclusion = value;
                // Runs before the notification. It either consumes the pending auto flag or saves
                // the text and informs the plugin.
                SetConclusion();
                OnPropertyChanged(nameof(Conclusion));
            }
        }

        /// <summary>
        /// Доступность комментария
        /// </summary>
        public bool FocusableConclusion
        {
            get => _focusableConclusion;
            set
            {
                _focusableConclusion = value;
                OnPropertyChanged(nameof(FocusableConclusion));
            }
        }

        /// <summary>
        ///     Сохранение заключения
        /// </summary>
        private void SetConclusion()
        {
            if (_autoConclusion)
            {
                _autoConclusion = false;
                return;
            }

            // Requires SelectedAnalyse and Connection to be non-null, because SaveConclusion uses
            // both.
            SaveConclusion();

            // The plugin receives the text only after both database statements have run.
            _plugin.OnConclusionData(Conclusion);
        }

        /// <summary>
        /// Заключение оператора
        /// </summary>
        private void ValidateConclusion()
        {
            // Must be set before the assignment below, because the Conclusion setter calls
            // SetConclusion synchronously and checks this flag there.
            _autoConclusion = true;
            if (SelectedAnalyse != null)
            {
                Conclusion = SelectedAnalyse.AnalyseOperator;
            }
        }

        #endregion

        #region Chart

        /// <summary>
        /// Точки графика
        /// </summary>
        public List<DataPoint> Points { get; set; }

        /// <summary>
        /// Точки графика предельного значения
        /// </summary>
        public List<DataPoint> LimitPoints { get; set; }

        /// <summary>
        /// Для графиков выделенных газов
        /// </summary>
        public ObservableCollection<ChartConcentration> ChartConcentrations
        {
            get => _chartConcentrations;
            set
            {
                _chartConcentrations = value;
                OnPropertyChanged(nameof(ChartConcentrations));
            }
        }

        /// <summary>
        /// Для графиков отношения
        /// </summary>
        public ObservableCollection<ChartConcentration> ChartAttitudes
        {
            get => _chartAttitudes;
            set
            {
                _chartAttitudes = value;
                OnPropertyChanged(nameof(ChartAttitudes));
            }
        }

        #endregion

        #region Concentration

        /// <summary>
        /// Индекс комонетнта для которого будет написан график
        /// </summary>
        public int SelectedComponentIndex
        {
            get => _selectedComponentIndex;
            set
            {
                _selectedComponentIndex = value;
                OnPropertyChanged(nameof(SelectedComponentIndex));
            }
        }

        //Единица измерения в ППМ или нет ?
        public bool IsPpm
        {
            get => _isPpm;
            set
            {
                _isPpm = value;
                OnPropertyChanged(nameof(IsPpm));
            }
        }

        /// <summary>
        /// Единицы измерения для трансформатора
        /// </summary>
        public ConcentrationUnit UnitConcentrationTransformer
        {
            get => _unitConcentrationTransformer;
            set
            {
                // Notifies only on a real change, so assigning the same unit again does not
                // refresh the bindings.
                if (_unitConcentrationTransformer != value)
                {
                    _unitConcentrationTransformer = value;
                    OnPropertyChanged(nameof(UnitConcentrationTransformer));
                }
            }
        }

        /// <summary>
        /// Единицы измерения для введенного анализа
        /// </summary>
        public ConcentrationUnit UnitConcentrationEnter
        {
            get => _unitConcentrationEnter;
            set
            {
                if (_unitConcentrationEnter != value)
                {
                    _unitConcentrationEnter = value;
                    OnPropertyChanged(nameof(UnitConcentrationEnter));
                }
            }
        }

        public string ConclusionOfDate
        {
            get => _conclusionOfDate;
            set
            {
                _conclusionOfDate = value;
                OnPropertyChanged(nameof(ConclusionOfDate));
            }
        }

        /// <summary>
        /// Заключение по трансы
        /// </summary>
        public string DefectTransform
        {
            get => _defectTransform;
            set
            {
                _defectTransform = value;
                Analyse selectedAnalyse = null;
                // Keeps the last checked analysis in list order. With analyses at positions 1 and
                // 3 checked, position 3 wins.
                foreach (var analyse in Analyses.Where(analyse => analyse.IsChecked))
                {
                    selectedAnalyse = analyse;
                }
                // The date is parsed with ru-RU but printed with ToShortDateString, which uses the
                // current thread culture. With no checked analysis, only the resource text is
                // shown, without the trailing space.
                ConclusionOfDate = selectedAnalyse != null
                    ? SysavanPlugin.Properties.Resources.Ui_ConclusionOf + " " +
                      DateTime.Parse(selectedAnalyse.AnalyseDate, _culture).ToShortDateString()
                    : SysavanPlugin.Properties.Resources.Ui_ConclusionOf;
                OnPropertyChanged(nameof(DefectTransform));
            }
        }

        #endregion

        #endregion

        #region Settings

        /// <summary>
        /// Закрузка настроек
        /// </summary>
        /// <param name="settings"></param>
        public void SetSettings(PluginSettings settings)
        {
            // The order of these assignments matters. Analyses comes before SelectedAnalyse, and
            // SelectedTransformer comes before the second ratio rebuild, so the ratios use the
            // correct IsTransform.
            Accuracy = settings.Accuracy;
            RecommendedOneAndHalf = settings.RecommendedOneAndHalf;
            ShowNotAnalysedComponent = settings.ShowNotAnalysedComponent;
            // Builds both series sets, still using the IsTransform of the previous transformer.
            Analyses = settings.Analyses;
            // Loads the stored operator text into Conclusion. The auto flag keeps this from
            // reaching the database, which matters because Connection is not assigned until later.
            SelectedAnalyse = settings.SelectedAnalyse;
            SelectedTransformer = settings.SelectedTransformer;
            // Rebuilds the ratios now that SelectedTransformer may have changed IsTransform.
            GetAttitudeAnalyses();
            UnitConcentrationTransformer = settings.UnitConcentrationForTransformer;
            UnitConcentrationEnter = settings.UnitConcentrationForEnter;
            SelectedTreeNode = settings.SelectedTreeNode;
            VoltageClasses = settings.VoltageClasses;
            Connection = settings.Connection;
            // Receives IsEnabledConclusion's result unchanged. It is evaluated only here, so
            // checking or unchecking analyses later does not update it.
            ConclusionIsDisabled = IsEnabledConclusion();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Доступность возможности выставления заключения
        /// </summary>
        public bool ConclusionIsDisabled
        {
            get => _conclusionIsDisabled;
            set
            {
                _conclusionIsDisabled = value;
                OnPropertyChanged(nameof(ConclusionIsDisabled));
            }
        }

        /// <summary>
        /// Включен ли последний анализ (Проверяем можно ли выставить вердик)
        /// </summary>
        /// <returns></returns>
        private bool IsEnabledConclusion()
        {
            // && binds tighter than ||, so this is true when the selected analysis is the last
            // checked one, or when it is the first analysis in the list and that one is checked.
            // It needs non-null Analyses and SelectedAnalyse and a non-empty Analyses list; with
            // no checked analysis the first test is false.
            if (Analyses.Where(analyse => analyse.IsChecked).ToList().LastOrDefault()?.Key.Equals(SelectedAnalyse.Key) == true
                || Analyses.First().Key.Equals(SelectedAnalyse.Key)
                && Analyses.First().IsChecked)
            {
                // Example: analyses with keys A, B and C, where A and B are checked. Selecting B
                // gives true because B is the last checked one. Selecting A also gives true
                // through the second test. Selecting C gives false.
                return true;
            }

            return false;
        }

        #endregion

        #region RUO

        private bool _isSolutionEquationVisibility;

        /// <summary>
        /// Показывать обоснование или нет
        /// </summary>
        public bool IsSolutionEquationVisibility
        {
            get => _isSolutionEquationVisibility;
            set
            {
                _isSolutionEquationVisibility = value;
                OnPropertyChanged(nameof(IsSolutionEquationVisibility));
            }
        }

        /// <summary>
        ///     Команда
        /// </summary>
        public ICommand GetSolutionEquationCommand { get; set; }

        /// <summary>
        ///     Вывод решения уравнения
        /// </summary>
        public void GetSolutionEquation(object sender)
        {
            // Shows the command parameter's text in a message box. It needs a non-null parameter.
            MessageBox.Show(sender.ToString());
        }

        /// <summary>
        ///     Команда
        /// </summary>
        public ICommand EnableSolutionEquationCommand { get; set; }

        /// <summary>
        ///     Вывод решения уравнения
        /// </summary>
        public void EnableSolutionEquation()
        {
            // Each call flips the flag, so repeated executions of the command alternate between
            // shown and hidden.
            IsSolutionEquationVisibility = !IsSolutionEquationVisibility;
        }

        #endregion

        #region Event PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot leave the call targeting null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Кнопка открытия окна для просмотра графика для отношений
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewAttitudeChart(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // The sender must be a Button whose Tag holds an integer string. That integer selects
            // a ChartAttitudes entry by position, 0 to 3.
            var index = int.Parse(button.Tag.ToString());
            // X is the pair's 0-based Index and Y is the ratio. Ratio charts have no limit series,
            // so LimitPoints is left as it was.
            Points.Clear();
            for (var i = 0; i < ChartAttitudes[index].DateConcentrationPairs.Count; i++)
            {
                var dateConcentrationPair = ChartAttitudes[index].DateConcentrationPairs[i];
                Points.Add(new DataPoint(dateConcentrationPair.Index, dateConcentrationPair.Concentration));
            }

            var chart = new ChartComponentControl
            {
                Points = Points,
                OxyPlotModel = new PlotModel()
            };
            // Points must be assigned before SetupPlotModel runs, because the model is prepared
            // here, before the window opens.
            chart.SetupPlotModel();
            // The title joins the fixed text and the button content with no separator between
            // them.
            SysavanPlugin.Controls.WindowShower.Show("OK", "График изменения концентрации" + button.Content,
                new ChartComponentControl(), chart,
                delegate { });
        }


        /// <summary>
        /// Рассчитываем отношения для графиков
        /// </summary>
        private void GetAttitudeAnalyses()
        {
            // With no analyses, the previous ratio series are left unchanged.
            if (Analyses == null || Analyses.Count == 0) return;
            // Cleared first so that repeated rebuilds replace the series instead of appending to
            // them.
            ChartAttitudes.Clear();
            var masterAttitude = new List<Attitude>();
            for (var index = 0; index < Analyses.Count; index++)
            {
                // Only the text before the first '+' is parsed. For example, "0,5+0,1" gives 0.5
                // and "12,3" gives 12.3. IsTransform is passed to each Attitude as well.
                masterAttitude.Add(new Attitude(
                    double.Parse(Analyses[index].H2.MeasuredValue.Split('+')[0], _culture),
                    double.Parse(Analyses[index].CH4.MeasuredValue.Split('+')[0], _culture),
                    double.Parse(Analyses[index].C2H2.MeasuredValue.Split('+')[0], _culture),
                    double.Parse(Analyses[index].C2H4.MeasuredValue.Split('+')[0], _culture),
                    double.Parse(Analyses[index].C2H6.MeasuredValue.Split('+')[0], _culture),
                    double.Parse(Analyses[index].CO.MeasuredValue.Split('+')[0], _culture),
                    double.Parse(Analyses[index].CO2.MeasuredValue.Split('+')[0], _culture),
                    IsTransform));
            }

            // Four parallel lists with one point per analysis. Index is 0-based here, while the
            // component series start at 1.
            var listAttitude1 = new List<DateConcentrationPair>();
            var listAttitude2 = new List<DateConcentrationPair>();
            var listAttitude3 = new List<DateConcentrationPair>();
            var listAttitude4 = new List<DateConcentrationPair>();
            for (var index = 0; index < masterAttitude.Count; index++)
            {
                listAttitude1.Add(new DateConcentrationPair
                {
                    Index = index,
                    Concentration = masterAttitude[index].C2H2DivC2H4
                });
                listAttitude2.Add(new DateConcentrationPair
                {
                    Index = index,
                    Concentration = masterAttitude[index].CH4DivH2
                });
                listAttitude3.Add(new DateConcentrationPair
                {
                    Index = index,
                    Concentration = masterAttitude[index].C2H4DivC2H6
                });
                listAttitude4.Add(new DateConcentrationPair
                {
                    Index = index,
                    Concentration = masterAttitude[index].CO2DivCO
                });
            }

            // Added in the order C2H2DivC2H4, CH4DivH2, C2H4DivC2H6, CO2DivCO. ViewAttitudeChart
            // indexes by this position, not by IndexComponent.
            ChartAttitudes.Add(new ChartConcentration
            {
                IndexComponent = 0,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listAttitude1)
            });
            ChartAttitudes.Add(new ChartConcentration
            {
                IndexComponent = 1,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listAttitude2)
            });
            ChartAttitudes.Add(new ChartConcentration
            {
                IndexComponent = 2,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listAttitude3)
            });
            ChartAttitudes.Add(new ChartConcentration
            {
                IndexComponent = 3,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listAttitude4)
            });
        }

        /// <summary>
        /// Кнопка открытия окна для просмотра графика для компонентов
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ViewComponentChart(object sender, RoutedEventArgs e)
        {
            // Any exception, such as an index out of range or a parse failure, is logged and no
            // window opens.
            try
            {
                Points.Clear();
                LimitPoints.Clear();
                // SelectedComponentIndex indexes ChartConcentrations by position and _components
                // for the title. Both hold eleven entries in the same order.
                for (var i = 0; i < ChartConcentrations[SelectedComponentIndex].DateConcentrationPairs.Count; i++)
                {
                    var dateConcentrationPair =
                        ChartConcentrations[SelectedComponentIndex].DateConcentrationPairs[i];

                    Points.Add(new DataPoint(dateConcentrationPair.Index, dateConcentrationPair.Concentration));
                    // The limit line shares its X values with the concentration points, so the two
                    // series align point for point.
                    LimitPoints.Add(new DataPoint(dateConcentrationPair.Index, dateConcentrationPair.LimitValue));
                }

                var chart = new ChartComponentControl
                {
                    Points = Points,
                    LimitPoints = LimitPoints,
                    OxyPlotModel = new PlotModel()
                };
                chart.SetupPlotModel();
                SysavanPlugin.Controls.WindowShower.Show("OK", "График изменения концентрации" + _components[SelectedComponentIndex],
                    new ChartComponentControl(), chart,
                    delegate { });
            }
            catch (Exception exception)
            {
                global::PlugIn.Helpers.Logger.Write(exception);
            }
        }

        /// <summary>
        /// Получаем точки для графика
        /// </summary>
        private void GetComponentAnalyses()
        {
            // Same guard as the ratio rebuild: with no analyses, the old component series stay in
            // place.
            if (Analyses == null || Analyses.Count == 0) return;
            ChartConcentrations.Clear();
            var listH2 = new List<DateConcentrationPair>();
            var listCH4 = new List<DateConcentrationPair>();
            var listC2H2 = new List<DateConcentrationPair>();
            var listC2H4 = new List<DateConcentrationPair>();
            var listC2H6 = new List<DateConcentrationPair>();
            var listCo = new List<DateConcentrationPair>();
            var listCo2 = new List<DateConcentrationPair>();
            var listO2 = new List<DateConcentrationPair>();
            var listN2 = new List<DateConcentrationPair>();
            var listH2O = new List<DateConcentrationPair>();
            var listIonol = new List<DateConcentrationPair>();
            // Each analysis adds one point to every component list, with a 1-based Index.
            // LimitValue is parsed whole, without the '+' split. A value that does not parse
            // throws out of the Analyses setter after the collection has already been cleared.
            for (var index = 0; index < Analyses.Count; index++)
            {
                var analyse = Analyses[index];
                listH2.Add(new DateConcentrationPair
                {
                    Index = index + 1,
                    AnalyseDate = DateTime.Parse(analyse.AnalyseDate, _culture),
                    Concentration = double.Parse(analyse.H2.MeasuredValue.Split('+')[0], _culture),
                    LimitValue = double.Parse(analyse.H2.LimitValue, _culture)
                });
                listCH4.Add(new DateConcentrationPair
                {
                    Index = index + 1,
                    AnalyseDate = DateTime.Parse(analyse.AnalyseDate, _culture),
                    Concentration = double.Parse(analyse.CH4.MeasuredValue.Split('+')[0], _culture),
                    LimitValue = double.Parse(analyse.CH4.LimitValue, _culture)
                });
                listC2H2.Add(new DateConcentrationPair
                {
                    Index = index + 1,
                    AnalyseDate = DateTime.Parse(analyse.AnalyseDate, _culture),
                    Concentration = double.Parse(analyse.C2H2.MeasuredValue.Split('+')[0], _culture),
                    LimitValue = double.Parse(analyse.C2H2.LimitValue, _culture)
                });
                listC2H4.Add(new DateConcentrationPair
                {
                    Index = index + 1,
                    AnalyseDate = DateTime.Parse(analyse.AnalyseDate, _culture),
                    Concentration = double.Parse(analyse.C2H4.MeasuredValue.Split('+')[0], _culture),
                    LimitValue = double.Parse(analyse.C2H4.LimitValue, _culture)
                });
                listC2H6.Add(new DateConcentrationPair
                {
                    Index = index + 1,
                    AnalyseDate = DateTime.Parse(analyse.AnalyseDate, _culture),
                    Concentration = double.Parse(analyse.C2H6.MeasuredValue.Split('+')[0], _culture),
                    LimitValue = double.Parse(analyse.C2H6.LimitValue, _culture)
                });
                listCo.Add(new DateConcentrationPair
                {
                    Index = index + 1,
                    AnalyseDate = DateTime.Parse(analyse.AnalyseDate, _culture),
                    Concentration = double.Parse(analyse.CO.MeasuredValue.Split('+')[0], _culture),
                    LimitValue = double.Parse(analyse.CO.LimitValue, _culture)
                });
                listCo2.Add(new DateConcentrationPair
                {
                    Index = index + 1,
                    AnalyseDate = DateTime.Parse(analyse.AnalyseDate, _culture),
                    Concentration = double.Parse(analyse.CO2.MeasuredValue.Split('+')[0], _culture),
                    LimitValue = double.Parse(analyse.CO2.LimitValue, _culture)
                });
                listO2.Add(new DateConcentrationPair
                {
                    Index = index + 1,
                    AnalyseDate = DateTime.Parse(analyse.AnalyseDate, _culture),
                    Concentration = double.Parse(analyse.O2.MeasuredValue.Split('+')[0], _culture),
                    LimitValue = double.Parse(analyse.O2.LimitValue, _culture)
                });
                listN2.Add(new DateConcentrationPair
                {
                    Index = index + 1,
                    AnalyseDate = DateTime.Parse(analyse.AnalyseDate, _culture),
                    Concentration = double.Parse(analyse.N2.MeasuredValue.Split('+')[0], _culture),
                    LimitValue = double.Parse(analyse.N2.LimitValue, _culture)
                });
                listH2O.Add(new DateConcentrationPair
                {
                    Index = index + 1,
                    AnalyseDate = DateTime.Parse(analyse.AnalyseDate, _culture),
                    Concentration = double.Parse(analyse.H2O.MeasuredValue.Split('+')[0], _culture),
                    LimitValue = double.Parse(analyse.H2O.LimitValue, _culture)
                });
                listIonol.Add(new DateConcentrationPair
                {
                    Index = index + 1,
                    AnalyseDate = DateTime.Parse(analyse.AnalyseDate, _culture),
                    Concentration = double.Parse(analyse.Ionol.MeasuredValue.Split('+')[0], _culture),
                    LimitValue = double.Parse(analyse.Ionol.LimitValue, _culture)
                });
            }

            // The add order H2 through Ionol gives IndexComponent 0..10 and matches _components.
            ChartConcentrations.Add(new ChartConcentration
            {
                IndexComponent = 0,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listH2)
            });
            ChartConcentrations.Add(new ChartConcentration
            {
                IndexComponent = 1,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listCH4)
            });
            ChartConcentrations.Add(new ChartConcentration
            {
                IndexComponent = 2,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listC2H2)
            });
            ChartConcentrations.Add(new ChartConcentration
            {
                IndexComponent = 3,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listC2H4)
            });
            ChartConcentrations.Add(new ChartConcentration
            {
                IndexComponent = 4,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listC2H6)
            });
            ChartConcentrations.Add(new ChartConcentration
            {
                IndexComponent = 5,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listCo)
            });
            ChartConcentrations.Add(new ChartConcentration
            {
                IndexComponent = 6,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listCo2)
            });
            ChartConcentrations.Add(new ChartConcentration
            {
                IndexComponent = 7,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listO2)
            });
            ChartConcentrations.Add(new ChartConcentration
            {
                IndexComponent = 8,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listN2)
            });
            ChartConcentrations.Add(new ChartConcentration
            {
                IndexComponent = 9,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listH2O)
            });
            ChartConcentrations.Add(new ChartConcentration
            {
                IndexComponent = 10,
                DateConcentrationPairs = new ObservableCollection<DateConcentrationPair>(listIonol)
            });
        }


        /// <summary>
        /// Запуск калькуляции
        /// </summary>
        public void StartCalculation()
        {
            // Nothing is calculated until a transformer is selected.
            if (SelectedTransformer == null)
                return;
            try
            {
                // Built from the current settings values. The setup tables are fetched from
                // Connection again on every run.
                var calculation = new Calculation(RecommendedOneAndHalf, Accuracy,
                    ShowNotAnalysedComponent);
                CalculationAnalysesCollection =
                    new ObservableCollection<CalculationAnalyse>(
                        calculation.AnalysisCalculation(SelectedTransformer, Analyses,
                            Connection.GetSetupTables(), out var rowVisibility, out var freeVisibility,
                            out var attitudes));
                // The calculation also reports, through its out parameters, whether the
                // fixed-parameter row and the unmeasured column should be shown.
                RowVisibility = rowVisibility;
                FreeVisibility = freeVisibility;
                AttitudeGas = attitudes;

                // The two result-column headers are the calculation's dates, formatted as
                // day.month.year.
                AbsValueHeaderOne = calculation.AbsValueHeaderOne.ToString("dd.MM.yyyy");
                AbsValueHeaderTwo = calculation.AbsValueHeaderTwo.ToString("dd.MM.yyyy");
                // The DefectTransform setter also rebuilds ConclusionOfDate from the last checked
                // analysis.
                DefectTransform = calculation.DefectsTransformer;
                // An exception anywhere in this block is logged, and the steps after it are
                // skipped. Properties assigned earlier keep their new values.
                SetNextAnalyseDate(calculation.MinTime);
            }
            catch (Exception exception)
            {
                global::PlugIn.Helpers.Logger.Write(exception);
            }
        }

        /// <summary>
        /// Установка даты следующего анализа
        /// </summary>
        /// <param name="minTime"></param>
        private void SetNextAnalyseDate(string minTime)
        {
            // Without a time string, the next analysis date is left unchanged.
            if (minTime == null)
                return;
            try
            {
                string nonExecuteQuery;
                // The number follows the last '='. If there is no '=', LastIndexOf gives -1 and
                // the whole string is used. For example, "x=3" followed by the month suffix yields
                // "3", which adds three months to MaxAnalyseDate.
                if (minTime.EndsWith(SysavanPlugin.Properties.Resources.Calculation_MinimalTimeInDefect_Month))
                {
                    var replace =
                        minTime.Substring(minTime.LastIndexOf('=') + 1)
                            .Replace(SysavanPlugin.Properties.Resources.Calculation_MinimalTimeInDefect_Month,
                                "");
                    SelectedTransformer.NextAnalyseDate =
                        SelectedTransformer.MaxAnalyseDate.AddMonths(int.Parse(replace));
                }
                else
                {
                    // Any string that does not end with the month suffix is treated as days. If
                    // what remains after removing the day suffix is not an integer, int.Parse
                    // throws and no update is sent.
                    var replace =
                        minTime.Substring(minTime.LastIndexOf('=') + 1)
                            .Replace(SysavanPlugin.Properties.Resources.Calculation_MinimalTimeInDefect_Day, "");
                    SelectedTransformer.NextAnalyseDate =
                        SelectedTransformer.MaxAnalyseDate.AddDays(int.Parse(replace));
                }

                // The date is written with the ru-RU general date-time pattern. The key is
                // appended as it is.
                nonExecuteQuery = "UPDATE TransformerPassportTable SET NextAnalysDate='" +
                                  SelectedTransformer.NextAnalyseDate.ToString(_culture) +
                                  "' WHERE TransformerKey=" + SelectedTransformer.Key;
                // NextAnalyseDate is already changed on the object before this call, so it keeps
                // its new value even if the update fails.
                Connection.NonExecuteQuery(nonExecuteQuery);
            }
            catch (Exception exception)
            {
                global::PlugIn.Helpers.Logger.Write(exception);
            }
        }

        /// <summary>
        /// Устанавливаем цвет трансформатора в зависимости от того, очень там плохо или хорошо
        /// </summary>
        private void GetColorTransform()
        {
            // A single row with either excess flag set marks the whole transformer as defective.
            var isDefect = false;
            foreach (var calculationAnalyse in CalculationAnalysesCollection)
            {
                if (calculationAnalyse.AbsValueOne.Excess || calculationAnalyse.AbsValueTwo.Excess)
                {
                    isDefect = true;
                }
            }

            if (isDefect)
            {
                // Returns early when the colour already matches, so the database is written only
                // when the colour actually changes.
                if (SelectedTransformer.Color.Equals("Red"))
                    return;
                SelectedTransformer.Color = "Red";
                // The tree node is recoloured together with the transformer so that both show the
                // same state.
                SelectedTreeNode.Color = "Red";
            }
            else
            {
                if (SelectedTransformer.Color.Equals("Black"))
                    return;
                SelectedTransformer.Color = "Black";
                SelectedTreeNode.Color = "Black";
            }

            // Stores the colour name itself in the FrequentlyControlled column.
            var query = "UPDATE TransformerPassportTable SET FrequentlyControlled='" + SelectedTransformer.Color +
                        "' WHERE TransformerKey=" + SelectedTransformer.Key + ";";
            Connection.NonExecuteQuery(query);
        }

        /// <summary>
        /// Сохранение заключения
        /// </summary>
        private void SaveConclusion()
        {
            // The next key is the largest existing key plus one. An empty table gives 1.
            var lastId = GetLastId("AnalysOperator", "AnalysOperatorKey") + 1;
            // Single quotes in the text are doubled so that it stays one SQL literal: it's becomes
            // it''s. A null conclusion is stored as an empty string.
            var query = "INSERT INTO AnalysOperator(AnalysOperatorKey, AnalysOperator) VALUES('" + lastId +
                        "','" + (Conclusion ?? string.Empty).Replace("'", "''") +
                        "');";
            Connection.NonExecuteQuery(query);
            // Points the selected analysis at the new row and marks it verified. Each save inserts
            // a new operator row, and this code deletes none.
            query = "UPDATE AnalysPassportTable SET AnalysOperatorKey=" + lastId +
                    ", IsVerified=1 WHERE AnalysPassportTableKey=" + SelectedAnalyse.Key + ";";
            Connection.NonExecuteQuery(query);
        }

        /// <summary>
        /// Получение последнего ID
        /// </summary>
        /// <param name="table"></param>
        /// <param name="idName"></param>
        /// <returns></returns>
        private int GetLastId(string table, string idName)
        {
            // Starts empty so that a failed query still yields a result: 0 from Max, and so key 1.
            var selectedId = new ObservableCollection<int>();
            try
            {
                var query = "SELECT * FROM " + table;
                selectedId = Connection.GetIdCollection(query,
                    idName);
            }
            catch (Exception exception)
            {
                global::PlugIn.Helpers.Logger.Write(exception);
            }

            // The appended 0 keeps Max from running on an empty sequence. For example, {3, 7}
            // gives 7 and {} gives 0.
            return selectedId.Concat(new[] {0}).Max();
        }

        #endregion


        public void DragConclusion(object sender, RoutedEventArgs e)
        {
            // Without a selected analysis, nothing is copied and nothing is saved.
            if (SelectedAnalyse == null)
            {
                return;
            }
            // Made focusable before the assignment so the copied text can then be edited.
            FocusableConclusion = true;
            // Goes through the Conclusion setter, so the text is saved and sent to the plugin,
            // unless an auto flag is still pending.
            this.Conclusion = DefectTransform;
        }
    }
}
