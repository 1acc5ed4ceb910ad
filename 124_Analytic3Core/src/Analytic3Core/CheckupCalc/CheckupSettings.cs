/*
 * Checkup settings are exposed as bindable properties whose values live in two Extras stores.
 * Process-level values such as instrument, units and modes go to ProcessExtras, and per-sample
 * values such as division, flow, temperature, pressure and volume go to the chromatogram's Extras.
 * Each accessor passes its own MethodBase to CheckupExtraHelper, which turns the accessor name
 * into a "Checkup_"-prefixed key, so the getter and setter of a property share one entry. A getter
 * writes its default into the store when the entry has no value, and a setter notifies listeners
 * through the Raise helper. The constructor builds a RegimeParser from the chromatogram and then
 * calls Init, so the stores hold every default right after construction.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Analytic3Core.CheckupCalc.Helpers;
using Rennodex.Chromatogram.Model.Helpers;
using Chromatogram = Rennodex.Chromatogram.Model.Chromatogram;

namespace Analytic3Core.CheckupCalc
{
    /// <summary>
    /// Base for settings objects that hold two Extras stores; Init walks the readable properties
    /// through reflection, and each subclass supplies the change event.
    /// </summary>
    abstract public class SettingsBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Store for values that belong to the processing setup rather than to one chromatogram; it
        /// is set once in the constructor.
        /// </summary>
        protected readonly Rennodex.Chromatogram.Model.Extras ProcessExtras;
        /// <summary>
        /// Store attached to the chromatogram itself, used for per-sample values such as sample
        /// volume and carrier flow.
        /// </summary>
        protected readonly Rennodex.Chromatogram.Model.Extras ChromatogramExtras;

        // следим за всеми getter'ами гетера и заинициализируем неиспользуемые свойства, чтобы при serialize их правильно сохранило
        protected void Init()
        {
            // GetType() gives the runtime type, so the getters declared in derived classes are
            // reached too. Each getter is called only for its side effect, and the results are
            // discarded.
            foreach (var pr in GetType().GetProperties().Where(pr => pr.CanRead))
            {
                pr.GetValue(this, null);
            }
        }
        protected SettingsBase(Rennodex.Chromatogram.Model.Extras processExtras, Rennodex.Chromatogram.Model.Extras chromatogramExtras)
        {
            ProcessExtras = processExtras;
            ChromatogramExtras = chromatogramExtras;
        }
        /// <summary>
        /// The event is abstract so that each subclass declares its own field-like override; only
        /// then can the subclass pass the delegate to Raise from inside its setters.
        /// </summary>
        public abstract event PropertyChangedEventHandler PropertyChanged;
    }

    public class CheckupSettings : SettingsBase
    {
        /// <summary>
        /// Group under which every checkup value is filed in the Extras stores.
        /// </summary>
        public const string GROUP = "Checkup";

        /// <summary>
        /// Created on the first access of NoiseSettings and reused afterwards.
        /// </summary>
        private NoiseSettings _noiseSettings;

        /// <summary>
        /// Source of the detector-reported entries that GasFlow indexes with DpcIndex.
        /// </summary>
        private readonly RegimeParser _regimeParser;

        /// <summary>
        /// chromatogram must not be null, because its Extras are read in the base call before the
        /// body runs.
        /// </summary>
        public CheckupSettings(Rennodex.Chromatogram.Model.Extras processExtras, Rennodex.Chromatogram.Model.Chromatogram chromatogram)
            : base(
            processExtras, chromatogram.Extras)
        {
            _regimeParser = new RegimeParser(chromatogram);
            // This call must stay after the parser is built: Init runs the GasFlow getter, which
            // reads _regimeParser when GasFlowFromDetector is true, and true is its default.
            Init();
        }

        public ChromatographType ChromatographType
        {
            get
            {
                // Inside the getter, GetCurrentMethod returns the accessor get_ChromatographType.
                // Dropping its first four characters gives the key "Checkup_ChromatographType",
                // and the setter's set_ChromatographType maps to the same key.
                return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Тип хроматографа", GROUP,
                                              ChromatographType.Crystal2000M);
            }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "ChromatographType");
            }
        }

        public string ColumnName
        {
            get { return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Название колонки", GROUP, ""); }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "ColumnName");
            }
        }

        public ModuleType ModuleType
        {
            get { return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Тип модуля", GROUP, ModuleType.Dtp); }
            set { ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value); }
        }

        public uint ChromatographNumber
        {
            get { return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Заводской номер хроматографа", GROUP, 0U); }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "ChromatographNumber");
            }
        }

        public uint DetectorNumber
        {
            get { return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Заводской номер детектора", GROUP, 0U); }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "DetectorNumber");
            }
        }

        public uint ModuleNumber
        {
            get { return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Заводской номер млодуля", GROUP, 0U); }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "ModuleNumber");
            }
        }

        public bool IsModule
        {
            get { return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Модуль?", GROUP, false); }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "IsModule");
            }
        }

        public bool CalcAnalysisSensivity
        {
            get { return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Считать чувствительность анализа?", GROUP, false); }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "CalcAnalysisSensivity");
            }
        }

        public ConcentrationUnits ConcentrationUnit
        {
            get
            {
                return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Единицы концентрации", GROUP,
                                              ConcentrationUnits.ob);
            }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "ConcentrationUnit");
            }
        }

        public string ReferenceName
        {
            get { return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Название справочника компонентов", GROUP, "Основной"); }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "ReferenceName");
            }
        }

        public bool GasFlowFromDetector
        {
            get { return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Поток газа носителя с детектора?", GROUP, true); }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "GasFlowFromDetector");
                // GasFlow is raised too, because its getter switches its source on this flag.
                PropertyChanged.Raise(this, "GasFlow");
            }
        }

        public bool AmbientPressureFromDetector
        {
            get
            {
                return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Атмосферное давление с детектора?",
                                              GROUP, true);
            }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "AmbientPressureFromDetector");
            }
        }

        public bool AmbientTemperatureFromDetector
        {
            get
            {
                return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Комнатная темепратура с детектора?",
                                              GROUP, false);
            }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "AmbientTemperatureFromDetector");
            }
        }

        public int DpcIndex
        {
            get { return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Индекс РРГ", GROUP, 0); }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "DpcIndex");
                // GasFlow is raised too, because with detector flow on, its value is read at this
                // index.
                PropertyChanged.Raise(this, "GasFlow");
            }
        }

        public CalcLimitsMode CalcLimitsMode
        {
            get
            {
                return ProcessExtras.GetValue(MethodBase.GetCurrentMethod(), "Режим расчёта пределов", GROUP,
                                              CalcLimitsMode.NotCalc);
            }
            set
            {
                ProcessExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                // The mode is stored first. Standard then forces mg/ml and VolumePercents forces
                // ob through the ConcentrationUnit setter, which raises its own notification. An
                // undefined enum value throws only after it has been stored.
                switch (value)
                {
                    case CalcLimitsMode.Standard:
                        ConcentrationUnit = ConcentrationUnits.mgml;
                        break;
                    case CalcLimitsMode.VolumePercents:
                        ConcentrationUnit = ConcentrationUnits.ob;
                        break;
                    case CalcLimitsMode.NotCalc:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value");
                }
                // CalcLimits has no stored entry of its own, so its change is announced together
                // with the mode.
                PropertyChanged.Raise(this, "CalcLimitsMode", "CalcLimits");
            }
        }

        public bool CalcLimits
        {
            // Derived on each read; it is true for Standard and VolumePercents.
            get { return CalcLimitsMode != CalcLimitsMode.NotCalc; }
        }

        public double Division
        {
            get { return ChromatogramExtras.GetValue(MethodBase.GetCurrentMethod(), "Деление пробы", GROUP, 0.0); }
            set
            {
                // Negative input is stored as 0.0, so -2.5 becomes 0.0; the getter returns
                // whatever is stored.
                if (value < 0)
                {
                    value = 0.0;
                }
                ChromatogramExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "Division");
            }
        }

        public double DivisionCoefficient
        {
            get { return ChromatogramExtras.GetValue(MethodBase.GetCurrentMethod(), "Коэффициент деления пробы", GROUP, 1.0); }
            set
            {
                // A zero or negative coefficient falls back to 1.0, so both 0 and -3 are stored as
                // 1.0.
                if (value <= 0)
                {
                    value = 1.0;
                }
                ChromatogramExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "DivisionCoefficient");
            }
        }

        public double GasFlow
        {
            get
            {
                if (GasFlowFromDetector)
                {
                    // In detector mode the parsed entries are materialized, and the Pressure of
                    // entry DpcIndex is returned as the flow. With two entries, index 1 gives the
                    // second entry's value, while index 2 or -1 gives NaN.
                    var gases = _regimeParser.ToArray();
                    if (DpcIndex < 0)
                    {
                        return double.NaN;
                    }
                    return gases.Length > DpcIndex ? gases[DpcIndex].Pressure : double.NaN;
                }
                // In manual mode the value is kept per chromatogram and is 30.0 when unset.
                return ChromatogramExtras.GetValue(MethodBase.GetCurrentMethod(), "Расход газа носителя мл/мин", GROUP, 30.0);
            }
            set
            {
                // The value is written even while GasFlowFromDetector is true, and in that case
                // the getter ignores it until the flag is cleared.
                ChromatogramExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "GasFlow");
            }
        }

        public double Temperature
        {
            get { return ChromatogramExtras.GetValue(MethodBase.GetCurrentMethod(), "Температура °С", GROUP, 20.0); }
            set
            {
                ChromatogramExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "Temperature");
            }
        }

        public double Pressure
        {
            get { return ChromatogramExtras.GetValue(MethodBase.GetCurrentMethod(), "Давление мм.рт.ст.", GROUP, 760.0); }
            set
            {
                ChromatogramExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "Pressure");
            }
        }

        public double Volume
        {
            get { return ChromatogramExtras.GetValue(MethodBase.GetCurrentMethod(), "Объём пробы мкл", GROUP, 1.0); }
            set
            {
                ChromatogramExtras.SetValue(MethodBase.GetCurrentMethod(), value);
                PropertyChanged.Raise(this, "Volume");
            }
        }

        /// <summary>
        /// Built on first use over the same two stores, so its values sit beside these settings.
        /// </summary>
        public NoiseSettings NoiseSettings { get { return _noiseSettings ?? (_noiseSettings = new NoiseSettings(ProcessExtras, ChromatogramExtras)); } }

        /// <summary>
        /// A field-like override, which lets this class hand the delegate to Raise.
        /// </summary>
        public override event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Reads and writes checkup entries of an Extras store, keyed by the name of the calling
    /// property accessor.
    /// </summary>
    static class CheckupExtraHelper
    {
        /// <summary>
        /// Same prefix as ExtraValue uses, so both helpers address the same keys when the prefix is
        /// applied.
        /// </summary>
        private const string PREFIX = "Checkup_";
        public static T GetValue<T>(this Rennodex.Chromatogram.Model.Extras extras, MethodBase method, string extraName = "", string extraGroup = "", T defaultValue = default(T))
        {
            // Without a method there is no key, so the type default is returned and nothing is
            // stored.
            if (method == null)
            {
                return default(T);
            }
            // Substring(4) removes the "get_" or "set_" accessor prefix, so get_Volume gives
            // "Checkup_Volume". A method name shorter than four characters would make it throw.
            var key = PREFIX + method.Name.Substring(4);
            // The lookup passes both key and group, and the returned entry is then updated in
            // place.
            var extra = extras.Item(new Rennodex.Chromatogram.Model.Extra { Key = key, Group = extraGroup });
            if (!string.IsNullOrEmpty(extraName))
            {
                // The suffix is the plugin's localized name from the resources.
                extra.Name = string.Format("{0}({1})", extraName, Properties.Resources.ResourceManager.GetString("CheckupPlugin_Name", Properties.Resources.Culture));
            }
            // The group is reassigned only when a display name was given.
            if (!string.IsNullOrEmpty(extraName))
            {
                extra.Group = extraGroup;
            }
            // Storing the default here makes an unset property appear in the store after its first
            // read, and Init relies on this.
            if (extra.Value == null)
            {
                extra.Value = defaultValue;
            }
            // If the stored value has a type other than T, this unboxing cast throws
            // InvalidCastException; a boxed int read as double is one case.
            return (T)extra.Value;
        }

        public static void SetValue<T>(this Rennodex.Chromatogram.Model.Extras extras, MethodBase method, T value)
        {
            // With no method there is no key, so the call does nothing.
            if (method == null)
            {
                return;
            }
            var key = PREFIX + method.Name.Substring(4);
            // Looked up by key alone, unlike GetValue, which also passes the group.
            Rennodex.Chromatogram.Model.Extra extra = extras.Item(new Rennodex.Chromatogram.Model.Extra { Key = key });
            extra.Value = value;
        }
    }
}
