/*
 * Holds a set of acquisition settings that notify listeners of changes, plus a binary writer and
 * reader for them. Property setters store values, apply linked corrections (flow bounds per
 * reagent, fast-scan trimming of segments, analysis time taken from direct input) and raise
 * PropertyChanged. A collection of segments, each holding scans with ranges, is kept ordered by
 * BeginTime through collection and segment event handlers that SubscribeEvents wires up. Save
 * writes a signature and then a record whose nested records each begin with a total size and a
 * fixed size, both back-patched after the record is written. Load checks those sizes, reads the
 * fixed fields through the setters, skips fixed fields it does not know, and returns null on
 * malformed input, so both directions need a seekable stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;

namespace Rennodex.MSD.Settings
{
    // The enums TypeLengthAnalysis, TypeRegistration, CalibrationGas, Polarity, ActionsExit (Consts.cs)
    // and PressureUnit (PressureUnit.cs) are declared once, in those files.

    /// <summary>
    /// Настройки MSD
    /// </summary>
    [Serializable]
    public class MSDSettings : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Double
        /// </summary>
        public const bool IsDouble = false;

        #region Константы имен свойств
        /// <summary>
        /// Names passed to OnPropertyChanged by the setters below, so listeners can compare against
        /// these constants rather than repeating the literals.
        /// </summary>
        public const string TypeLengthAnalysisStr = "TypeLengthAnalysis";
        public const string LengthAnalysisStr = "LengthAnalysis";
        public const string FittingStr = "Fitting";
        public const string FittingTypeStr = "FittingType";
        public const string ScanTypeStr = "ScanType";
        #endregion

        /// <summary>
        /// Tag byte that Save writes inside the fixed block, after CatodeNumber. Load reads a tag
        /// at or above this value as meaning a direct-input block follows the user file name.
        /// </summary>
        private const byte VersionInputTag = 39;
        /// <summary>
        /// Written in place of VersionInputTag when ScanType is not Normal. At or above this value
        /// Load also reads a scan-type byte and its TSim or TSimChina block after the direct-input
        /// block.
        /// </summary>
        private const byte VersionTSim = 40;

        private string[] _errors;
        /// <summary>
        /// Список ошибок во время загрузки из файла.
        /// </summary>
        public string[] Errors
        {
            get { return _errors; }
            set { _errors = value; }
        }

        /// <summary>
        /// Replaces each character listed by Path.GetInvalidFileNameChars with '_' and keeps length
        /// and all other characters, so "run/1" becomes "run_1". Null and empty input are returned
        /// unchanged.
        /// </summary>
        private string GetValidName(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            char[] inv = value.ToCharArray();
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                for (int i = 0; i < inv.Length; i++)
                    if (inv[i] == c)
                        inv[i] = '_';
            return new string(inv);
        }

        /// <summary>
        /// Наименование файла с "сырыми" данными
        /// </summary>
        private string _userFileName;
        public string UserFileName
        {
            get { return _userFileName; }
            set
            {
                // The sanitized name is stored, so this property never holds characters that are
                // invalid in a file name, including a name read back by Load through LoadAdds.
                _userFileName = GetValidName(value);
                OnPropertyChanged("UserFileName");
            }
        }

        /// <summary>
        /// Тип интервала сканирования
        /// </summary>
        protected TypeLengthAnalysis _typeLengthAnalysis = TypeLengthAnalysis.SameChrom;
        public TypeLengthAnalysis TypeLengthAnalysis
        {
            get { return _typeLengthAnalysis; }
            set
            {
                _typeLengthAnalysis = value;
                // Synchronization runs before notification. Switching to MSDSet while direct input
                // exists copies DirectInputTime into LengthAnalysis, which raises its own
                // notification first.
                SynchronizeAnalyseTime();
                OnPropertyChanged(TypeLengthAnalysisStr);
            }
        }

        /// <summary>
        /// Продолжительность анализа, мин
        /// </summary>
        private double _lengthAnalysis = 5.0;
        public double LengthAnalysis
        {
            get { return _lengthAnalysis; }
            set
            {
                // double.Epsilon is the smallest positive double, so this early return only fires
                // when the new value equals the stored one exactly; no notification is raised
                // then.
                if (Math.Abs(_lengthAnalysis - value) < double.Epsilon)
                    return;
                _lengthAnalysis = value;
                OnPropertyChanged(LengthAnalysisStr);
            }
        }

        /// <summary>
        /// Режим регистрации
        /// </summary>
        private TypeRegistration _typeRegistration = TypeRegistration.Profile;
        public TypeRegistration TypeRegistration
        {
            get { return _typeRegistration; }
            set
            {
                _typeRegistration = value;
                OnPropertyChanged("TypeRegistration");
            }
        }

        /// <summary>
        /// Порог регистрации, milivolts
        /// </summary>
        private double _threshold;
        public double Threshold
        {
            get { return _threshold; }
            set
            {
                _threshold = value;
                OnPropertyChanged("Threshold");
            }
        }

        /// <summary>
        /// Температура источника ионов, Гр. Цельс.
        /// </summary>
        private double _ionSource = 100.0;
        public double IonSource
        {
            get { return _ionSource; }
            set
            {
                _ionSource = value;
                OnPropertyChanged("IonSource");
            }
        }

        /// <summary>
        /// Регистрировать "сырые" данные
        /// </summary>
        private bool _isRaw;
        public bool IsRaw
        {
            get { return _isRaw; }
            set
            {
                _isRaw = value;
                OnPropertyChanged("IsRaw");
            }
        }

        /// <summary>
        /// Температура линии передачи, Гр. Цельс.
        /// </summary>
        private double _transferLine;
        public double TransferLine
        {
            get { return _transferLine; }
            set
            {
                _transferLine = value;
                OnPropertyChanged("TransferLine");
            }
        }

        /// <summary>
        /// Тип способа ионизации - вызывается при загрузке
        /// </summary>
        private TypeIonization _typeIonization = TypeIonization.EI;
        public TypeIonization TypeIonization
        {
            get { return _typeIonization; }
            set
            {
                _typeIonization = value;
                // Pushed into both TSim objects so their ionization type matches this one. When
                // TSim or TSimChina is replaced, its setter copies the value the other way, so
                // they agree whichever is assigned last.
                TSim.TypeIonization = value;
                TSimChina.TypeIonization = value;
                OnPropertyChanged("TypeIonization");
            }
        }

        /// <summary>
        /// Газ-реагент
        /// </summary>
        private GasReagent _gasReagent;
        public GasReagent GasReagent
        {
            get { return _gasReagent; }
            set
            {
                _gasReagent = value;
                // The current flow is re-bounded for the new reagent at once, so changing the
                // reagent can change FlowGasReagent and raise its notification before this one.
                CorrectFlowGasReagent();
                OnPropertyChanged("GasReagent");
            }
        }

        /// <summary>
        /// Расход газового реагента, л/мин
        /// </summary>
        private double _flowGasReagent;
        public double FlowGasReagent
        {
            get { return _flowGasReagent; }
            set
            {
                _flowGasReagent = value;
                // CorrectFlowGasReagent rewrites the field straight away, so reading the property
                // back can give a different number than was assigned. The FlowGasReagent
                // notification fires twice: once from the correction and once here.
                CorrectFlowGasReagent();
                OnPropertyChanged("FlowGasReagent");
            }
        }

        /// <summary>
        /// Ось
        /// </summary>
        private int _fitting = 1;
        public int Fitting
        {
            get { return _fitting; }
            set
            {
                // Fitting and FittingType share _fitting, and each setter raises both names so
                // bindings to either one refresh.
                _fitting = value;
                OnPropertyChanged(FittingTypeStr);
                OnPropertyChanged(FittingStr);
            }
        }

        /// <summary>
        /// Ось
        /// </summary>
        public FittingType FittingType
        {
            // Plain cast with no range check, so an integer read by Load that matches no
            // FittingType member comes back as that raw value.
            get { return (FittingType)_fitting; }
            set
            {
                _fitting = (int)value;
                OnPropertyChanged(FittingTypeStr);
                OnPropertyChanged(FittingStr);
            }
        }

        /// <summary>
        /// Тип газа(ов) для калибровки
        /// </summary>
        private CalibrationGas _calibrationGas = CalibrationGas.Off;
        public CalibrationGas CalibrationGas
        {
            get { return _calibrationGas; }
            set
            {
                _calibrationGas = value;
                OnPropertyChanged("CalibrationGas");
            }
        }

        /// <summary>
        /// Хроматографические сегменты
        /// </summary>
        private ObservableCollection<Segment> _segments;
        public ObservableCollection<Segment> Segments
        {
            get { return _segments; }
            // The setter is private and used only by the constructor. Other code edits the
            // existing collection, which keeps the CollectionChanged subscription made in
            // SubscribeEvents.
            private set { _segments = value; }
        }

        /// <summary>
        /// Единицы измерения вакуума
        /// </summary>
        private PressureUnit _pressureUnit = PressureUnit.mTorr;
        public PressureUnit PressureUnit
        {
            get { return _pressureUnit; }
            set
            {
                // Ignore is never stored: assigning it keeps the previous unit and raises nothing.
                // Load relies on this when a file holds that code.
                if (value == Settings.PressureUnit.Ignore)
                    return;
                _pressureUnit = value;
                OnPropertyChanged("PressureUnit");
            }
        }

        /// <summary>
        /// Время отключения экономии газа
        /// </summary>
        private double? _gasEconomyTime;
        public double? GasEconomyTime
        {
            get { return _gasEconomyTime; }
            set
            {
                _gasEconomyTime = value;
                OnPropertyChanged("GasEconomyTime");
            }
        }

        /// <summary>
        /// DCRF (стек)
        /// </summary>
        private double _dcrf = 1.0;
        public double DCRF
        {
            get { return _dcrf; }
            set
            {
                _dcrf = value;
                OnPropertyChanged("DCRF");
            }
        }

        /// <summary>
        /// Полярность попадающих в квадруполи ионов
        /// </summary>
        private Polarity _stergenAPolarity = Polarity.Positive;
        public Polarity StergenAPolarity
        {
            get { return _stergenAPolarity; }
            set
            {
                _stergenAPolarity = value;
                OnPropertyChanged("StergenAPolarity");
            }
        }

        /// <summary>
        /// Форвакуумная вакуумная быстрая откачка для ГХ-МС
        /// </summary>
        private bool? _deepVacuum;
        public bool? DeepVacuum
        {
            get { return _deepVacuum; }
            set
            {
                _deepVacuum = value;
                OnPropertyChanged("DeepVacuum");
            }
        }

        /// <summary>
        /// Данные режима "Прямой ввод"
        /// </summary>
        private readonly DirectInput _directInput = new DirectInput();
        public DirectInput DirectInput
        {
            // Read-only, so the same DirectInput instance lasts for the object's lifetime and the
            // PropertyChanged subscription from SubscribeEvents stays attached to it.
            get { return _directInput; }
        }

        private ScanType _scanType = ScanType.Normal;
        /// <summary>
        /// Тип сканирования
        /// </summary>
        public ScanType ScanType
        {
            get
            {
                return _scanType;
            }
            set
            {
                _scanType = value;
                // Every scan type other than Normal switches FastScan off through its setter,
                // which also writes false into each scan range and refreshes scan tags.
                if (value != ScanType.Normal)
                    FastScan = false;
                OnPropertyChanged(ScanTypeStr);
            }
        }

        private TSim _tsim = new TSim();
        /// <summary>
        /// Настройки ТИМС.
        /// </summary>
        public TSim TSim
        {
            get
            {
                return _tsim;
            }
            set
            {
                _tsim = value;
                // A non-null replacement takes this object's ionization type so it matches
                // TypeIonization; null is stored as given.
                if (!object.ReferenceEquals(value, null))
                    value.TypeIonization = this.TypeIonization;
                OnPropertyChanged("TSim");
            }
        }

        private TSimChina _tsimChina = new TSimChina();
        /// <summary>
        /// Настройки ТИМС.
        /// </summary>
        public TSimChina TSimChina
        {
            get
            {
                return _tsimChina;
            }
            set
            {
                _tsimChina = value;
                // Same rule as the TSim setter: a non-null replacement takes this object's
                // ionization type.
                if (!object.ReferenceEquals(value, null))
                    value.TypeIonization = this.TypeIonization;
                OnPropertyChanged("TSimChina");
            }
        }

        /// <summary>
        /// Действие при выходе из анализа
        /// </summary>
        private ActionsExit _actionExit = ActionsExit.TurnOffGas;
        public ActionsExit ActionExit
        {
            get { return _actionExit; }
            set
            {
                // Ignore is never stored, as with PressureUnit: the previous action stays and no
                // notification is raised.
                if (value == Settings.ActionsExit.Ignore)
                    return;
                _actionExit = value;
                OnPropertyChanged("ActionExit");
            }
        }

        /// <summary>
        /// Количество катодов всего
        /// </summary>
        private int _catodeNumber = 1;
        /// <summary>
        /// Количество катодов всего.
        /// (2 или 1, иные значения запрещены).
        /// </summary>
        public int CatodeNumber
        {
            get
            {
                return _catodeNumber;
            }
            set
            {
                _catodeNumber = value;
                OnPropertyChanged("CatodeNumber");
            }
        }

        private bool _fastScan;
        /// <summary>
        /// Re-entrancy flag for CorrectSegmentsFastScan; it is set only while that method rewrites
        /// segments.
        /// </summary>
        private bool _blockChange;
        /// <summary>
        /// Быстрое сканирование.
        /// </summary>
        public bool FastScan
        {
            get { return _fastScan; }
            set 
            { 
                // Under tSim the stored flag is false whatever was assigned; every other scan type
                // keeps the given value.
                _fastScan = ScanType == ScanType.tSim ? false : value;
                // The flag is first written into every scan range, then fast-mode trimming runs,
                // and the notification comes last, so listeners see segments already trimmed.
                TranslateFastScanTo();
                CorrectSegmentsFastScan();
                OnPropertyChanged("FastScan");
            }
        }

        /// <summary>
        /// Каждый scan привести в соответствии со свойством fastScan.
        /// </summary>
        public void TranslateFastScanTo()
        {
            // Copies the current FastScan into the range of each scan in every segment. It changes
            // no collection and no other scan data.
            foreach (Segment segment in Segments)
            {
                var scans = segment.Scans;
                foreach (Scan scan in scans)
                {
                    scan.Range.FastScan = this.FastScan;
                }
            }
        }
        
        /// <summary>
        /// Только нужно засетать тег для того что бы обновить представление в MAC.
        /// </summary>
        private void RaiseTagPropertyChanged()
        {
            // Setting Tag to null and then back to the same object leaves the data as it was but
            // makes each scan's Tag setter run twice, so any change notification it raises fires
            // per scan.
            foreach (Segment segment in Segments)
            {
                var scans = segment.Scans;
                foreach (Scan scan in scans)
                {
                    object x = scan.Tag;
                    scan.Tag = null;
                    scan.Tag = x;
                }
            }
        }

        /// <summary>
        /// Подходит "медленный" в "быстрый" - приводится список.
        /// </summary>
        public void CorrectSegmentsFastScan()
        {
            // The tag refresh runs on every call, even when fast scan is off or the call is
            // nested.
            RaiseTagPropertyChanged();
            // Nothing more happens unless fast scan is on. A nested call that arrives while
            // _blockChange is set (for example through segment_ScanTypeChanged) stops here, so the
            // rewrite below never re-enters itself.
            if (!FastScan || _blockChange) return;
            _blockChange = true;

            foreach (Segment segment in Segments)
            {
                var scans = segment.Scans;
                // Fast mode keeps only the first scan of each segment. The extra scans are copied
                // to a list first, because removing from the collection while enumerating it would
                // throw.
                if (scans.Count > 1) //To that single
                {
                    List<Scan> removedScans = scans.Skip(1).ToList();
                    foreach (Scan scan in removedScans)
                    {
                        scans.Remove(scan);
                    }
                }
                // A segment with no scans has nothing to convert and is skipped.
                var scan2 = scans.FirstOrDefault();
                if (object.ReferenceEquals(scan2, null))
                    continue;

                var singleValueHyb = scan2.Range as RangeValue;
                if (!object.ReferenceEquals(singleValueHyb, null))
                {
                    // A mass range becomes a single mass at its midpoint. For example, MinMass 50
                    // and MaxMass 550 give Mass 300. ScanLength is capped at 0.00125, so 0.01
                    // becomes 0.00125 while 0.001 is kept. SimWidth comes from the range's
                    // GetDelta.
                    double mass = (singleValueHyb.MinMass + singleValueHyb.MaxMass) / 2;
                    double scanLength = Math.Min(singleValueHyb.ScanLength, 0.00125);
                    double delta = singleValueHyb.GetDelta();
                    scan2.Range = new SingleValue()
                    {
                        Mass = mass,
                        ScanLength = scanLength,
                        SimWidth = delta,
                        FastScan = true
                    };
                }

                var singleValueList = scan2.Range as ListValue;
                if (!object.ReferenceEquals(singleValueList, null))
                {
                    // A list range is reduced to its first SingleValue.
                    scan2.Range = singleValueList.Value.First();
                }

                // The range is now the new SingleValue or whatever type it already had.
                // CorrectScanLength applies to either, and a SingleValue's SimWidth is then capped
                // at 1, so 2.5 becomes 1 and 0.7 is kept.
                scan2.Range.CorrectScanLength();
                var singleValue = scan2.Range as SingleValue;
                if (!object.ReferenceEquals(singleValue, null))
                {
                    singleValue.SimWidth = Math.Min(1, singleValue.SimWidth);
                }

                RangeParameter rp = scan2.Range;
                // Assigning a fresh RangeValue and then putting rp back makes the Range setter run
                // with a different value before the original returns.
                scan2.Range = new RangeValue();
                scan2.Range = rp;
                //Перерисовка
            }

            _blockChange = false;
        }

        #region События

        [field: NonSerialized]
        public event VoidDelegate SegmentsChanged;
        /// <summary>
        /// Произошло изменение или добавлен сегмент
        /// </summary>
        public void OnSegmentsChanged()
        {
            // Reordering happens before SegmentsChanged fires, so handlers see segments sorted by
            // BeginTime.
            OrderSegments();
            VoidDelegate handler = SegmentsChanged;
            if (handler != null) handler(this);
        }

        [field: NonSerialized]
        public event VoidDelegate SegmentsBeginSort;

        protected void OnBeginSort()
        {
            VoidDelegate handler = SegmentsBeginSort;
            if (handler != null) handler(this);
        }

        [field: NonSerialized]
        public event VoidDelegate SegmentsEndSort;

        protected void OnEndSort()
        {
            VoidDelegate handler = SegmentsEndSort;
            if (handler != null) handler(this);
        }

        private void OrderSegments()
        {
            // prev starts far below any usable time, so the first segment always passes. Each
            // later segment must be at or above the largest BeginTime seen so far, and equal times
            // count as ordered. For times 0, 5, 3, needOrder is set at 3.
            double prev = -1e12;
            bool needOrder = false;
            foreach (Segment seg in Segments)
            {
                if (prev <= seg.BeginTime)
                    prev = seg.BeginTime;
                else
                {
                    needOrder = true;
                }
            }
            if (!needOrder)
                return;
            OnBeginSort();
            // OrderBy is a stable sort, so segments with equal BeginTime keep their relative
            // order. The sorted copy is taken before the collection is cleared.
            List<Segment> tmp = Segments.OrderBy(segment => segment.BeginTime).ToList();
            // Clear raises a Reset that SegmentsCollectionChanged ignores. Each Add raises Add,
            // which resubscribes the segment and calls OnSegmentsChanged again. Because tmp is
            // sorted, every partial list is in order and the nested OrderSegments returns at once,
            // but SegmentsChanged fires once per re-added segment, between BeginSort and EndSort.
            Segments.Clear();
            foreach (Segment seg in tmp)
                Segments.Add(seg);
            OnEndSort();
        }

        [field: NonSerialized]
        public event VoidDelegate TypeIonizationChanged;
        public void OnTypeIonizationChanged()
        {
            VoidDelegate handler = TypeIonizationChanged;
            if (handler != null) handler(this);
        }
        #endregion

        #region Конструкторы
        public MSDSettings()
        {
            // Starts with exactly one default segment, which LoadSegments replaces at index 0
            // instead of adding. The initializer runs before SubscribeEvents, so this first Add
            // reaches no handler of this class.
            Segments = new ObservableCollection<Segment>
            {
                { new Segment()}
            };
            SubscribeEvents();
        }
        #endregion
        #region Методы

        private void CorrectFlowGasReagent()
        {
            // Bounds passed to Helper.MakeIn per reagent: IsoButan and CO2 use 0.05 and 3.0,
            // Methan uses 0.05 and 4.7, and any other reagent uses 0 and 0. The field is written
            // directly so neither setter is re-entered, and the notification is raised here
            // instead.
            switch (GasReagent)
            {
                case GasReagent.IsoButan:
                    _flowGasReagent = Helper.MakeIn(_flowGasReagent, 0.05, 3.0);
                    break;
                case GasReagent.Methan:
                    _flowGasReagent = Helper.MakeIn(_flowGasReagent, 0.05, 4.7);
                    break;
                case GasReagent.CO2:
                    _flowGasReagent = Helper.MakeIn(_flowGasReagent, 0.05, 3.0);
                    break;
                default:
                    _flowGasReagent = Helper.MakeIn(_flowGasReagent, 0.0, 0.0);
                    break;
            }
            OnPropertyChanged("FlowGasReagent");
        }

        public void SubscribeEvents()
        {
            // Each handler is removed before it is added, so repeated calls do not stack
            // subscriptions. This covers the segment collection, DirectInput and every current
            // segment.
            Segments.CollectionChanged -= SegmentsCollectionChanged;
            Segments.CollectionChanged += SegmentsCollectionChanged;

            DirectInput.PropertyChanged -= DirectInputPropertyChanged;
            DirectInput.PropertyChanged += DirectInputPropertyChanged;

            foreach (Segment seg in Segments)
            {
                SubScribe(seg);
            }
        }
        #region Подписка на события

        private void SubScribe(Segment segment)
        {
            // The segment first refreshes its own subscriptions; then the three segment events
            // this class reacts to are attached without duplicates.
            segment.SubscribeEvents();

            segment.ScanTypeChanged -= segment_ScanTypeChanged;
            segment.ScanTypeChanged += segment_ScanTypeChanged;

            segment.PropertyChanged -= SegmentPropertyChanged;
            segment.PropertyChanged += SegmentPropertyChanged;

            segment.NeedRecalcTimeInAllSegments -= segment_NeedRecalcTimeInAllSegments;
            segment.NeedRecalcTimeInAllSegments += segment_NeedRecalcTimeInAllSegments;
        }

        void segment_NeedRecalcTimeInAllSegments(object sender)
        {
            // A segment's request to recalculate is answered by writing FastScan into every scan
            // range again.
            TranslateFastScanTo();
        }

        /// <summary>
        /// Синхронизация времени анализа при изменении времени прямого ввода
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DirectInputPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only DirectInputTime changes matter, and only while direct input exists.
            // SynchronizeAnalyseTime also requires MSDSet mode.
            if (!DirectInput.Exists)
                return;
            if (e.PropertyName == "DirectInputTime")
                SynchronizeAnalyseTime();
        }

        private void SynchronizeAnalyseTime()
        {
            // LengthAnalysis follows DirectInputTime only in MSDSet mode with direct input
            // present; in every other case it keeps its own value.
            if (DirectInput.Exists &&
                TypeLengthAnalysis == Settings.TypeLengthAnalysis.MSDSet)
                LengthAnalysis = DirectInput.DirectInputTime;
        }

        private void SegmentsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add is handled. Replace (used by LoadSegments) and Reset (from Clear) subscribe
            // nothing and do not reorder, so code that uses them must call SubscribeEvents itself.
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                return;
            // Items that are not Segment are skipped. After all new segments are subscribed, the
            // list is reordered and SegmentsChanged fires once for this change.
            foreach (object item in e.NewItems)
            {
                Segment newSeg = item as Segment;
                if (Helper.IsNull(newSeg))
                    continue;
                SubScribe(newSeg);
            }
            OnSegmentsChanged();
        }

        void segment_ScanTypeChanged(object sender)
        {
            // A scan type change in any segment reapplies fast-mode trimming to all segments.
            CorrectSegmentsFastScan();
        }
        
        private void SegmentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only BeginTime changes can break the order, so any other property change is ignored.
            if (e.PropertyName != "BeginTime")
                return;
            OnSegmentsChanged();
        }
        #endregion

        /// <summary>
        /// Получить ошибки. 
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public string[] GetModeErrors(MSConfig config)
        {
            // For Normal, TSimConverter fills Errors on this object and that array is returned.
            // For other scan types the errors come from a converted copy (last argument false),
            // and this object's Errors is left as it was.
            if (this.ScanType == Settings.ScanType.Normal)
            {
                TSimConverter.FillErrors(this, config);
                return this.Errors;
            }
            else
                return TSimConverter.ToOriginalMSDSettings(this, config, false).Errors;
        }

        /// <summary>
        /// Получить максимальное время сегментов.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public double MaxSegmentsTime(MSConfig config, bool convert)
        {
            // With convert true and a non-Normal scan type, the segments of the converted settings
            // are measured instead of these.
            MSDSettings settings = convert && ScanType != Settings.ScanType.Normal ? TSimConverter.ToOriginalMSDSettings(this, config, false) : this;
            ObservableCollection<Segment> segments = settings.Segments;
            if (object.ReferenceEquals(segments, null))
                return 0;
            if (!segments.Any()) 
                return 0;
            // The last BeginTime is the largest because OnSegmentsChanged keeps the list sorted. A
            // null or empty list gives 0.
            return segments.Last().BeginTime;
        }

        #endregion
        #region StaticHelpTeamMethods
        public void SaveHeader(Stream stream)
        {
            // Writes the Header bytes one by one; CheckHeader reads the same number back.
            foreach (byte b in Header)
                Helper.WriteUByte(stream, b);
        }

        public static bool CheckHeader(Stream stream)
        {
            // All stops at the first mismatch, so on failure the stream has moved forward by the
            // bytes read so far. Load restores the position in that case.
            return Header.All(b => Helper.ReadUByte(stream) == b);
        }

        public static T GetEnumValue<T>(Type enumType, object value, T defValue)
        {
            // A numeric code that is not a defined member returns defValue, so an unknown enum
            // byte in a file becomes the caller's default.
            if (Enum.IsDefined(enumType, value))
                return (T)value;
            return defValue;
        }

        private static void WriteMetadata(Stream stream, long position, int size, int fixedSize)
        {
            // Back-patches the two placeholder ints at position with the total and fixed sizes,
            // then returns to where writing stopped so the next write follows this record. The
            // stream must support seeking.
            long cachedPosition = stream.Position;
            stream.Position = position;
            Helper.WriteInt(stream, size);
            Helper.WriteInt(stream, fixedSize);
            stream.Position = cachedPosition;
        }

        #region SaveValues
        /// <summary>
        /// Mass is written as an int, so its fraction is dropped and 69.7 is stored as 69. The type
        /// byte goes first, and the returned count includes it.
        /// </summary>
        private static int SaveSingleValue(Stream stream, SingleValue singleValue)
        {
            int size = Helper.WriteUByte(stream, (byte)TypeRangeParameter.SingleValue);
            size += Helper.WriteInt(stream, (int)singleValue.Mass);
            size += Helper.WriteDouble(stream, singleValue.ScanLength);
            size += Helper.WriteDouble(stream, singleValue.SimWidth);
            return size;
        }

        /// <summary>
        /// Same layout as SaveSingleValue, but Mass is kept as a double with its fraction.
        /// </summary>
        private static int SaveSingleDoubleValue(Stream stream, SingleValue singleValue)
        {
            int size = Helper.WriteUByte(stream, (byte)TypeRangeParameter.SingleDoubleValue);
            size += Helper.WriteDouble(stream, singleValue.Mass);
            size += Helper.WriteDouble(stream, singleValue.ScanLength);
            size += Helper.WriteDouble(stream, singleValue.SimWidth);
            return size;
        }

        /// <summary>
        /// The caller has already read the type byte; the fields are read in the order
        /// SaveSingleValue writes them.
        /// </summary>
        private static SingleValue LoadSingleValue(Stream stream)
        {
            return new SingleValue
            {
                Mass = Helper.ReadInt(stream),
                ScanLength = Helper.ReadDouble(stream),
                SimWidth = Helper.ReadDouble(stream)
            };
        }

        private static SingleValue LoadSingleDoubleValue(Stream stream)
        {
            return new SingleValue
            {
                Mass = Helper.ReadDouble(stream),
                ScanLength = Helper.ReadDouble(stream),
                SimWidth = Helper.ReadDouble(stream)
            };
        }

        /// <summary>
        /// Both masses are truncated to int, so a range of 49.5 to 550.9 is stored as 49 to 550.
        /// </summary>
        private static int SaveRangeValue(Stream stream, RangeValue rangeValue)
        {
            int size = Helper.WriteUByte(stream, (byte)TypeRangeParameter.RangeValue);
            size += Helper.WriteInt(stream, (int)rangeValue.MinMass);
            size += Helper.WriteInt(stream, (int)rangeValue.MaxMass);
            size += Helper.WriteDouble(stream, rangeValue.ScanLength);
            return size;
        }

        /// <summary>
        /// Double form of the range record; masses keep their fractions.
        /// </summary>
        private static int SaveRangeDoubleValue(Stream stream, RangeValue rangeValue)
        {
            int size = Helper.WriteUByte(stream, (byte)TypeRangeParameter.RangeDoubleValue);
            size += Helper.WriteDouble(stream, rangeValue.MinMass);
            size += Helper.WriteDouble(stream, rangeValue.MaxMass);
            size += Helper.WriteDouble(stream, rangeValue.ScanLength);
            return size;
        }

        /// <summary>
        /// The caller has already read the type byte; fields are read in SaveRangeValue's order.
        /// </summary>
        private static RangeValue LoadRangeValue(Stream stream)
        {
            return new RangeValue
            {
                MinMass = Helper.ReadInt(stream),
                MaxMass = Helper.ReadInt(stream),
                ScanLength = Helper.ReadDouble(stream)
            };
        }

        /// <summary>
        /// Reads the double form written by SaveRangeDoubleValue.
        /// </summary>
        private static RangeValue LoadRangeDoubleValue(Stream stream)
        {
            return new RangeValue
            {
                MinMass = Helper.ReadDouble(stream),
                MaxMass = Helper.ReadDouble(stream),
                ScanLength = Helper.ReadDouble(stream)
            };
        }

        private static int SaveListValue(Stream stream, ListValue listValue)
        {
            int size = Helper.WriteUByte(stream, (byte)TypeRangeParameter.ListValue);
            // Position after the type byte, where the two size placeholders go. fixedSize counts
            // the type byte plus the three ints, so the loader measures its fixed block from the
            // type byte.
            long strmPosition = stream.Position;
            size += Helper.WriteInt(stream, 0);
            size += Helper.WriteInt(stream, 0);
            size += Helper.WriteInt(stream, listValue.Value.Count);
            int fixedSize = size;
            // Elements are written in the int-mass form, and their byte counts are added to size
            // before it is back-patched.
            size += listValue.Value.Sum(singleValue => SaveSingleValue(stream, singleValue));
            WriteMetadata(stream, strmPosition, size, fixedSize);
            return size;
        }

        private static int SaveListDoubleValue(Stream stream, ListValue listValue)
        {
            int size = Helper.WriteUByte(stream, (byte)TypeRangeParameter.ListDoubleValue);
            long strmPosition = stream.Position;
            size += Helper.WriteInt(stream, 0);
            size += Helper.WriteInt(stream, 0);
            size += Helper.WriteInt(stream, listValue.Value.Count);
            int fixedSize = size;
            // Elements use the double-mass form, which LoadListDoubleValue requires.
            size += listValue.Value.Sum(singleValue => SaveSingleDoubleValue(stream, singleValue));
            WriteMetadata(stream, strmPosition, size, fixedSize);
            return size;
        }

        private static ListValue LoadListValue(Stream stream, int maxSize = int.MaxValue)
        {
            // Steps back one byte to the type byte the caller already read, so loadStart plus
            // fixedSize lands on the first element, as SaveListValue laid it out.
            long loadStart = stream.Position - 1;
            int size = Helper.ReadInt(stream);
            // size must be at least 8 and no larger than maxSize, which callers set to the bytes
            // left in the stream. fixedSize must lie between 8 and size, otherwise null is
            // returned.
            if (!Helper.In(size, 8, maxSize))
                return null;
            int fixedSize = Helper.ReadInt(stream);
            if (!Helper.In(fixedSize, 8, size))
                return null;
            int count = Helper.ReadInt(stream);
            // Jumping to the end of the fixed block skips any extra fixed fields a writer placed
            // after the count.
            if (stream.Position != loadStart + fixedSize)
            {
                stream.Position = loadStart + fixedSize;
            }
            if (count < 0)
                return null;
            ListValue listValue = new ListValue();
            for (int i = 0; i < count; i++)
            {
                // Every element must carry the SingleValue tag; any other tag aborts the whole
                // list with null.
                TypeRangeParameter type = (TypeRangeParameter)Helper.ReadUByte(stream);
                if (type != TypeRangeParameter.SingleValue)
                    return null;
                // An element that already exists at index i is replaced; otherwise the new element
                // is appended.
                if (i == listValue.Value.Count)
                {
                    listValue.Value.Add(LoadSingleValue(stream));
                }
                else
                {
                    listValue.Value[i] = LoadSingleValue(stream);
                }
            }
            return listValue;
        }

        private static ListValue LoadListDoubleValue(Stream stream, int maxSize = int.MaxValue)
        {
            long loadStart = stream.Position - 1;
            int size = Helper.ReadInt(stream);
            if (!Helper.In(size, 8, maxSize))
                return null;
            int fixedSize = Helper.ReadInt(stream);
            if (!Helper.In(fixedSize, 8, size))
                return null;
            int count = Helper.ReadInt(stream);
            if (stream.Position != loadStart + fixedSize)
            {
                stream.Position = loadStart + fixedSize;
            }
            if (count < 0)
                return null;
            ListValue listValue = new ListValue();
            for (int i = 0; i < count; i++)
            {
                TypeRangeParameter type = (TypeRangeParameter)Helper.ReadUByte(stream);
                // The double list accepts only SingleDoubleValue elements and returns null on any
                // other tag.
                if (type != TypeRangeParameter.SingleDoubleValue)
                    return null;
                if (i == listValue.Value.Count)
                {
                    listValue.Value.Add(LoadSingleDoubleValue(stream));
                }
                else
                {
                    listValue.Value[i] = LoadSingleDoubleValue(stream);
                }
            }
            return listValue;
        }

        #endregion

        /// <summary>
        /// A range record is two size placeholders followed by one typed value. Only the int-mass
        /// forms are written here, while LoadRange also accepts the double forms. A range of any
        /// other type writes just the placeholders.
        /// </summary>
        private static int SaveRange(Stream stream, RangeParameter rangeParameter)
        {
            int size = 0;
            long strmPosition = stream.Position;
            size += Helper.WriteInt(stream, 0);
            size += Helper.WriteInt(stream, 0);
            int fixedSize = size;
            if (rangeParameter is SingleValue)
            {
                size += SaveSingleValue(stream, (rangeParameter as SingleValue));
            }
            else if (rangeParameter is RangeValue)
            {
                size += SaveRangeValue(stream, (rangeParameter as RangeValue));
            }
            else if (rangeParameter is ListValue)
            {
                size += SaveListValue(stream, (rangeParameter as ListValue));
            }

            WriteMetadata(stream, strmPosition, size, fixedSize);
            return size;
        }

        private static RangeParameter LoadRange(Stream stream, int maxSize = int.MaxValue)
        {
            // Unlike the list loaders, loadStart here is the record start itself, because no type
            // byte comes before the sizes.
            long loadStart = stream.Position;
            int size = Helper.ReadInt(stream);
            if (!Helper.In(size, 8, maxSize))
                return null;
            int fixedSize = Helper.ReadInt(stream);
            if (!Helper.In(fixedSize, 8, size))
                return null;
            if (stream.Position != loadStart + fixedSize)
            {
                stream.Position = loadStart + fixedSize;
            }
            // The type byte sits at the end of the fixed block and chooses which value reader
            // runs.
            TypeRangeParameter type = (TypeRangeParameter)Helper.ReadUByte(stream);
            switch (type)
            {
                case TypeRangeParameter.SingleValue:
                    {
                        return LoadSingleValue(stream);
                    }
                case TypeRangeParameter.RangeValue:
                    {
                        return LoadRangeValue(stream);
                    }
                case TypeRangeParameter.ListValue:
                    {
                        // A nested list is bounded by the bytes left in the stream.
                        return LoadListValue(stream, (int)(stream.Length - stream.Position));
                    }
                case TypeRangeParameter.SingleDoubleValue:
                    {
                        return LoadSingleDoubleValue(stream);
                    }
                case TypeRangeParameter.RangeDoubleValue:
                    {
                        return LoadRangeDoubleValue(stream);
                    }
                case TypeRangeParameter.ListDoubleValue:
                    {
                        return LoadListDoubleValue(stream, (int)(stream.Length - stream.Position));
                    }
                default:
                    // An unknown tag gives null. LoadScan then returns null, which fails the
                    // segment and the whole Load.
                    return null;
            }
        }

        /// <summary>
        /// The scan's fixed block holds the two size ints and the polarity byte; name, tune file
        /// name and range follow as variable data.
        /// </summary>
        public static int SaveScan(Stream stream, Scan scan)
        {
            int size = 0;
            long strmPosition = stream.Position;
            size += Helper.WriteInt(stream, 0);
            size += Helper.WriteInt(stream, 0);
            size += Helper.WriteUByte(stream, (byte)scan.IonPolarity);
            int fixedSize = size;
            size += Helper.WriteString(stream, scan.Name);
            size += Helper.WriteString(stream, scan.TuneFilename);
            size += SaveRange(stream, scan.Range);
            WriteMetadata(stream, strmPosition, size, fixedSize);
            return size;
        }

        public static Scan LoadScan(Stream stream, int maxSize = int.MaxValue)
        {
            long loadStart = stream.Position;
            int size = Helper.ReadInt(stream);
            if (!Helper.In(size, 8, maxSize))
                return null;
            int fixedSize = Helper.ReadInt(stream);
            if (!Helper.In(fixedSize, 8, size))
                return null;
            Scan scan = new Scan();
            // A polarity code that is not defined keeps the Scan's default polarity.
            scan.IonPolarity = GetEnumValue(typeof(Polarity), (int)Helper.ReadUByte(stream), scan.IonPolarity);
            if (stream.Position != loadStart + fixedSize)
            {
                stream.Position = loadStart + fixedSize;
            }
            scan.Name = Helper.ReadString(stream);
            scan.TuneFilename = Helper.ReadString(stream);
            // The range is bounded by the bytes left in the stream, and a null range makes the
            // whole scan null.
            scan.Range = LoadRange(stream, (int)(stream.Length - stream.Position));
            return scan.Range != null ? scan : null;
        }

        private int SaveSegment(Stream stream, Segment segment)
        {
            int size = 0;
            long strmPosition = stream.Position;
            size += Helper.WriteInt(stream, 0);
            size += Helper.WriteInt(stream, 0);
            // The scan count is written here in the fixed block and again after the name.
            // LoadSegment compares the two copies.
            size += Helper.WriteInt(stream, segment.Scans.Count);
            size += Helper.WriteDouble(stream, segment.BeginTime);
            size += Helper.WriteInt(stream, segment.EmissionCurrent);
            size += Helper.WriteDouble(stream, segment.Gain);
            size += Helper.WriteBool(stream, segment.IsCatodeOn);
            size += Helper.WriteDouble(stream, segment.XFilter);
            int fixedSize = size;
            size += Helper.WriteString(stream, segment.Name);
            size += Helper.WriteInt(stream, segment.Scans.Count);
            // Each scan's record size is added so the back-patched size covers the whole segment.
            size += segment.Scans.Sum(scan => SaveScan(stream, scan));
            WriteMetadata(stream, strmPosition, size, fixedSize);
            return size;
        }

        private static Segment LoadSegment(Stream stream, int maxSize = int.MaxValue)
        {
            long loadStart = stream.Position;
            int size = Helper.ReadInt(stream);
            if (!Helper.In(size, 8, maxSize))
                return null;
            int fixedSize = Helper.ReadInt(stream);
            if (!Helper.In(fixedSize, 8, size))
                return null;
            Segment segment = new Segment();
            int scansCount = Helper.ReadInt(stream);
            segment.BeginTime = Helper.ReadDouble(stream);
            segment.EmissionCurrent = Helper.ReadIntQ(stream);
            segment.Gain = Helper.ReadDoubleQ(stream);
            segment.IsCatodeOn = Helper.ReadBool(stream);
            segment.XFilter = Helper.ReadDoubleQ(stream);
            // Skips any fixed fields beyond those this reader knows, landing on the name.
            if (stream.Position != loadStart + fixedSize)
            {
                stream.Position = loadStart + fixedSize;
            }
            segment.Name = Helper.ReadString(stream);
            // If the second scan count differs from the one in the fixed block, the segment is
            // rejected and the load fails.
            if (scansCount != Helper.ReadInt(stream))
                return null;
            for (int i = 0; i < scansCount; i++)
            {
                Scan scan = LoadScan(stream, (int)(stream.Length - stream.Position));
                if (scan == null)
                    return null;
                // A scan that already exists at index i in the new segment is replaced; otherwise
                // it is appended.
                if (i == segment.Scans.Count)
                {
                    segment.Scans.Add(scan);
                }
                else
                {
                    segment.Scans[i] = scan;
                }
            }
            return segment;
        }

        private int SaveSegments(Stream stream)
        {
            if (Segments == null)
                return 0;
            // Writes the segment count, then each segment record. A null collection writes nothing
            // and adds 0 to size.
            return Helper.WriteInt(stream, Segments.Count) + Segments.Sum(segment => SaveSegment(stream, segment));
        }

        private static bool LoadAdds(MSDSettings msdSettings, Stream stream)
        {
            try
            {
                // Any exception while reading the name leaves UserFileName null and returns false.
                // Load does not check the return value.
                msdSettings.UserFileName = Helper.ReadString(stream);
                return true;
            }
            catch (Exception)
            {
                msdSettings.UserFileName = null;
                return false;
            }
        }

        private static bool LoadSegments(MSDSettings msdSettings, Stream stream)
        {
            int segCount = Helper.ReadInt(stream);
            // A zero or negative count fails the whole Load, so every loaded object has at least
            // one segment.
            if (segCount <= 0)
                return false;
            for (int i = 0; i < segCount; i++)
            {
                Segment segment = LoadSegment(stream, (int)(stream.Length - stream.Position));
                if (segment == null)
                    return false;
                // A new MSDSettings already holds one segment, so i = 0 replaces it. Replace is
                // not handled by SegmentsCollectionChanged, so SubscribeEvents is called
                // explicitly; later segments are appended, and the Add handler subscribes and
                // reorders them.
                if (i == msdSettings.Segments.Count)
                {
                    msdSettings.Segments.Add(segment);
                }
                else
                {
                    msdSettings.Segments[i] = segment;
                    msdSettings.SubscribeEvents();
                }
            }
            return true;
        }

        private int SaveTSim(Stream stream)
        {
            int size = 0;
            // The scan-type byte comes before the block so LoadTSim can read it back and pick
            // which object to load.
            size += Helper.WriteUByte(stream, (byte)ScanType);
            size += TSim.Save(stream);
            
            return size;
        }

        private int SaveTSimChina(Stream stream)
        {
            int size = 0;
            size += Helper.WriteUByte(stream, (byte)ScanType);
            // Same layout as SaveTSim, with the TSimChina block after the scan-type byte.
            size += TSimChina.Save(stream);

            return size;
        }

        private static void LoadTSim(MSDSettings settings, Stream stream)
        {
            // ScanType is set through the property, so its side effects run; a non-Normal type
            // switches FastScan off, and Load assigns the stored FastScan afterwards.
            settings.ScanType = GetEnumValue(typeof(ScanType), (int)Helper.ReadUByte(stream), ScanType.Normal);
            switch (settings.ScanType)
            {
                case ScanType.tSim: settings.TSim.Load(stream); break;
                case ScanType.China: settings.TSimChina.Load(stream); break;
            }
        }

        private int SaveDirectInput(Stream stream)
        {
            int size = 0;
            // Layout: a type byte, a ushort isoterm count, then Value, Time and Speed as doubles
            // for each isoterm.
            size += Helper.WriteUByte(stream, (byte)_directInput.Type);
            size += Helper.WriteUShort(stream, (ushort)_directInput.Isoterms.Count);
            foreach (Isoterm isoterm in _directInput.Isoterms)
            {
                size += Helper.WriteDouble(stream, isoterm.Value);
                size += Helper.WriteDouble(stream, isoterm.Time);
                size += Helper.WriteDouble(stream, isoterm.Speed);
            }
            return size;
        }

        private static void LoadDirectInput(MSDSettings settings, Stream stream)
        {
            // A type code that is not defined falls back to Wire.
            settings.DirectInput.Type = GetEnumValue(typeof(DirectInputType), (int)Helper.ReadUByte(stream), DirectInputType.Wire);
            ushort isotCount = Helper.ReadUShort(stream);
            // BeginUpdate and EndUpdate bracket the whole rebuild of the isoterm list.
            settings.DirectInput.BeginUpdate();
            settings.DirectInput.Isoterms.Clear(); //нужно тогда когда загружается более одного раза.
            for (int i = 0; i < isotCount; i++)
            {
                // C# evaluates arguments left to right, so the three doubles are read in the order
                // they were written and passed to the constructor in that order.
                settings.DirectInput.Isoterms.Add(new Isoterm(Helper.ReadDouble(stream), Helper.ReadDouble(stream), Helper.ReadDouble(stream)));
            }
            settings.DirectInput.EndUpdate();
        }

        /// <summary>
        /// Layout: signature, two placeholder ints, the fixed fields, the version tag and FastScan,
        /// then segments, user file name, direct input and scan-type blocks. size counts from the
        /// placeholders, not the signature, which matches Load's loadStart taken after CheckHeader.
        /// </summary>
        public void Save(Stream stream)
        {
            int size = 0;
            //Сигнатура
            SaveHeader(stream);

            //Место для размера и фиксированных данных
            long strmPosition = stream.Position;
            size += Helper.WriteInt(stream, 0);
            size += Helper.WriteInt(stream, 0);

            //Данные без Segments...
            size += Helper.WriteUByte(stream, (byte)_typeLengthAnalysis);
            size += Helper.WriteDouble(stream, _lengthAnalysis);
            size += Helper.WriteUByte(stream, (byte)_typeRegistration);
            size += Helper.WriteDouble(stream, _threshold);
            size += Helper.WriteDouble(stream, _ionSource);
            size += Helper.WriteDouble(stream, _transferLine);
            size += Helper.WriteUByte(stream, (byte)_typeIonization);
            size += Helper.WriteUByte(stream, (byte)_gasReagent);
            size += Helper.WriteDouble(stream, _flowGasReagent);
            size += Helper.WriteInt(stream, _fitting);
            size += Helper.WriteUByte(stream, (byte)_calibrationGas);
            size += Helper.WriteUByte(stream, (byte)_pressureUnit);
            size += Helper.WriteDouble(stream, _gasEconomyTime);
            size += Helper.WriteDouble(stream, _dcrf);
            size += Helper.WriteUByte(stream, (byte)_stergenAPolarity);
            size += Helper.WriteBool(stream, _deepVacuum);
            size += Helper.WriteBool(stream, _directInput.IsUse);
            size += Helper.WriteUByte(stream, (byte)_actionExit);
            size += Helper.WriteInt(stream, _catodeNumber);
            // The tag records which optional blocks follow: VersionInputTag means direct input
            // only, and VersionTSim adds a scan-type block.
            if (ScanType == ScanType.Normal)
                size += Helper.WriteUByte(stream, VersionInputTag);
            else
            {
                size += Helper.WriteUByte(stream, VersionTSim);
            }
            size += Helper.WriteBool(stream, FastScan);

            // The fixed block ends after FastScan. Load reads the tag and FastScan only when the
            // block reaches past CatodeNumber.
            int fixedSize = size;

            //Остальные данные
            size += SaveSegments(stream);
            size += Helper.WriteString(stream, _userFileName);
            size += SaveDirectInput(stream);

            switch (ScanType)
            {
                case ScanType.tSim:
                    size += SaveTSim(stream);
                    break;
                case ScanType.China:
                    size += SaveTSimChina(stream);
                    break;
            }

            // For any non-Normal scan type another TSim block follows. Load reads one scan-type
            // block, and any bytes it leaves unread before loadStart plus size are skipped by its
            // final jump.
            if (ScanType != ScanType.Normal)
                size += SaveTSim(stream);

            // Back-patches the total and fixed sizes just after the signature, so the stream must
            // be seekable.
            WriteMetadata(stream, strmPosition, size, fixedSize);
        }

        /// <summary>
        /// Returns null for a null stream, a wrong signature, sizes out of range or a failed
        /// segment read, and restores the starting position in every case except the null stream.
        /// </summary>
        public static MSDSettings Load(Stream stream)
        {
            byte version = 1;
            if (stream == null)
                return null;

            long cachedPosition = stream.Position;
            //header
            if (!CheckHeader(stream))
            {
                stream.Position = cachedPosition;
                return null;
            }
            long loadStart = stream.Position;
            int size = Helper.ReadInt(stream);
            // The size int has already been read, so the bytes left plus sizeof(int) equal the
            // bytes available from loadStart, and size may not exceed that.
            if (!Helper.In(size, 8L, stream.Length - stream.Position + sizeof(int)))
            {
                stream.Position = cachedPosition;
                return null;
            }
            int fixedSize = Helper.ReadInt(stream);
            if (!Helper.In(fixedSize, 8, size))
            {
                stream.Position = cachedPosition;
                return null;
            }
            // The version is taken from the fixed block's length alone, and any length not listed
            // gives 0. Only a version above 1 reads the user file name after the segments.
            switch (fixedSize)
            {
                case 82:
                    version = 1;
                    break;
                case 83:
                    version = 2;
                    break;
                case 84:
                    version = 3;
                    break;
                default:
                    version = 0;
                    break;
            }

            MSDSettings msdSettings = new MSDSettings();
            // Fields are read in Save's order through the property setters, so their side effects
            // run, and an undefined enum code keeps the new object's default.
            msdSettings.TypeLengthAnalysis = GetEnumValue(typeof(TypeLengthAnalysis), (int)Helper.ReadUByte(stream), msdSettings.TypeLengthAnalysis);
            // LengthAnalysis is read after TypeLengthAnalysis, so the stored value overwrites
            // anything the type setter synchronized from DirectInput.
            msdSettings.LengthAnalysis = Helper.ReadDouble(stream);
            msdSettings.TypeRegistration = GetEnumValue(typeof(TypeRegistration), (int)Helper.ReadUByte(stream), msdSettings.TypeRegistration);
            msdSettings.Threshold = Helper.ReadDouble(stream);
            msdSettings.IonSource = Helper.ReadDouble(stream);
            msdSettings.TransferLine = Helper.ReadDouble(stream);
            msdSettings.TypeIonization = GetEnumValue(typeof(TypeIonization), (int)Helper.ReadUByte(stream), msdSettings.TypeIonization);
            // The reagent is set before the flow, so the flow read next is bounded for the reagent
            // just loaded and not for the default one.
            msdSettings.GasReagent = GetEnumValue(typeof(GasReagent), (int)Helper.ReadUByte(stream), msdSettings.GasReagent);
            msdSettings.FlowGasReagent = Helper.ReadDouble(stream);
            msdSettings.Fitting = Helper.ReadInt(stream);
            msdSettings.CalibrationGas = GetEnumValue(typeof(CalibrationGas), (int)Helper.ReadUByte(stream), msdSettings.CalibrationGas);
            msdSettings.PressureUnit = GetEnumValue(typeof(PressureUnit), (int)Helper.ReadUByte(stream), msdSettings.PressureUnit);
            msdSettings.GasEconomyTime = Helper.ReadDoubleQ(stream);
            msdSettings.DCRF = Helper.ReadDouble(stream);
            msdSettings.StergenAPolarity = GetEnumValue(typeof(Polarity), (int)Helper.ReadUByte(stream), msdSettings.StergenAPolarity);
            msdSettings.DeepVacuum = Helper.ReadBoolQ(stream);
            // A null stored value is taken as false.
            msdSettings.DirectInput.IsUse = Helper.ReadBoolQ(stream) == true ? true : false;
            msdSettings.ActionExit = GetEnumValue(typeof(ActionsExit), (int)Helper.ReadUByte(stream), msdSettings.ActionExit);
            msdSettings.CatodeNumber = Helper.ReadInt(stream);
            byte tmp2 = 0;
            bool tmpFastScan = false;
            // Older files end the fixed block after CatodeNumber. If it reaches further, the tag
            // byte and then (if still short of the end) FastScan are read, and the jump skips any
            // remaining fixed fields.
            if (stream.Position != loadStart + fixedSize)//Если установлен признак, что это не последняя данная.
            {
                tmp2 = Helper.ReadUByte(stream);
                if (stream.Position != loadStart + fixedSize)
                    tmpFastScan = Helper.ReadBool(stream);
                //Счётчик Хром и сами хромы
                stream.Position = loadStart + fixedSize;
            }
            if (LoadSegments(msdSettings, stream))
            {
                if (version > 1)
                    LoadAdds(msdSettings, stream);
                // Tag values at these thresholds choose the optional blocks, but a tag of 85 reads
                // neither.
                if (tmp2 >= VersionInputTag && tmp2 != 85)//Если файл содержит данные прямого ввода.
                {
                    LoadDirectInput(msdSettings, stream);
                }

                if (tmp2 >= VersionTSim && tmp2 != 85)
                {
                    LoadTSim(msdSettings, stream);
                }

                // Jumping to loadStart plus size skips any trailing bytes no reader consumed,
                // leaving the stream just after this record.
                if (stream.Position != loadStart + size)
                {
                    stream.Position = loadStart + size;
                }
                // FastScan is false here (constructor default, or cleared when LoadTSim set a
                // non-Normal ScanType). So CorrectSegmentsFastScan only refreshes tags, and
                // TranslateFastScanTo writes false into every scan. The FastScan setter then
                // applies the stored flag and trims segments if it is true, except under tSim,
                // which forces false.
                msdSettings.CorrectSegmentsFastScan();
                msdSettings.TranslateFastScanTo();
                msdSettings.FastScan = tmpFastScan;
                return msdSettings;
            }
            // When segment reading fails, the partly built object is dropped and the stream goes
            // back to where Load began.
            stream.Position = cachedPosition;
            return null;
        }
        #endregion

        #region Поля и свойства

        /// <summary>
        /// Signature bytes that SaveHeader writes before each settings record and CheckHeader
        /// compares on load.
        /// </summary>
        public static byte[] Header = { 0x56, 0x56, 0x2D, 0x46, 0x49 };
        #endregion

        #region INotifyPropertyChanged Members

        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [System.ComponentModel.Localizable(false)]
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers PropertyChanged is null and nothing is raised.
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
