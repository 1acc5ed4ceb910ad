/*
 * Exposes the plugin settings to a property grid. Each property reads and writes the wrapped
 * settings object m_options, and its attributes supply the group, label, description, order,
 * converter and editor. Each property has a matching ShouldSerialize method that compares
 * m_options against m_refoptions, a second settings object held by the base presenter. The
 * ShouldSerialize convention of System.ComponentModel then treats only values that differ from
 * that reference as changed. PluginFentaNix_SettingsPresenter covers five groups: report, sample,
 * ISO 6976, the FentaNix calculation and OST. PluginFentaNixGradCheck_SettingsPresenter exposes
 * only the reference-set path.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design;
using Rennodex.NaturalGas.Calculations.GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.UI.Design;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
    /// <summary>
    /// SortableTypeConverter orders the properties by PropertyOrder within each category; the
    /// FentaNix category is shown expanded.
    /// </summary>
    [TypeConverter(typeof(SortableTypeConverter))]
    [ExpandedCategory(CategoryFentaNix)]
    public class PluginFentaNix_SettingsPresenter : BaseSettingsPresenter<PluginFentaNixSettings>
    {
        #region Constants

        /// <summary>
        /// Each group title starts with a digit, so the grid's alphabetical category sort puts the
        /// groups in the numbered order 1 to 5. CategoryFentaNix is also the group named by
        /// ExpandedCategory on the class.
        /// </summary>
        protected const string CategoryIso6976 = "3. ИСО 6976 (ГОСТ 31369)";
        protected const string CategoryFentaNix = "4. Р Газпром 5.9-2010";
        protected const string CategoryOst = "5. ОСТ 153-39.2-028-2002";

        #endregion

        #region Constructors

        /// <summary>
        /// Hands the edited options and the setup data to the base presenter; this class declares
        /// no fields of its own, so all state lives in m_options and m_refoptions.
        /// </summary>
        public PluginFentaNix_SettingsPresenter(PluginFentaNixSettings options, CalculationSetupData csdata)
            : base(options, csdata)
        {
        }

        #endregion

        #region Category1

        /// <summary>
        /// This group name is a literal rather than a constant, so renaming it means editing only
        /// this attribute. ReportTemplateTypeConverter supplies the names shown in the dropdown.
        /// </summary>
        [Category("1. Настройки отчета")]
        [DisplayName("Шаблон отчёта")]
        [Description("Шаблон отчёта")]
        [TypeConverter(typeof(ReportTemplateTypeConverter))]
        [PropertyOrder(0)]
        public ReportTemplate ReportTemplate
        {
            get { return m_options.ReportTemplate; }
            set { m_options.ReportTemplate = value; }
        }

        public bool ShouldSerializeReportTemplate()
        {
            // Enum values compare by value. If both objects hold the same template, this returns
            // false and the grid shows the value as default.
            return m_options.ReportTemplate != m_refoptions.ReportTemplate;
        }

        #endregion

        #region Category2

        [Category("2. Дополнительные сведения")]
        [DisplayName("Номер пробы")]
        [Description("Номер пробы")]
        [PropertyOrder(9)]
        public String ProbeNumber
        {
            get { return m_options.ProbeNumber; }
            set { m_options.ProbeNumber = value; }
        }

        public bool ShouldSerializeProbeNumber()
        {
            // The string != operator compares contents, not references, so two equal sample
            // numbers count as unchanged. Null against an empty string still counts as a change.
            return m_options.ProbeNumber != m_refoptions.ProbeNumber;
        }

        #endregion

        #region Category3

        [DisplayName("Температура сгорания")]
        [Description("Значение температуры сгорания")]
        [TypeConverter(typeof(GOST31371P7.UI.Design.TemperatureTokenTypeConverter))]
        [Category(CategoryIso6976)]
        [PropertyOrder(1)]
        public TemperatureToken TemperatureTokenBurn
        {
            get { return m_options.TemperatureTokenBurn; }
            set { m_options.TemperatureTokenBurn = value; }
        }

        public bool ShouldSerializeTemperatureTokenBurn()
        {
            return m_options.TemperatureTokenBurn != m_refoptions.TemperatureTokenBurn;
        }

        [DisplayName("Температура измерений")]
        [Description("Значение температуры измерений")]
        [TypeConverter(typeof(GOST31371P7.UI.Design.TemperatureTokenLimitedTypeConverter))]
        [Category(CategoryIso6976)]
        [PropertyOrder(2)]
        public TemperatureToken TemperatureTokenMeasure
        {
            get { return m_options.TemperatureTokenMeasure; }
            set { m_options.TemperatureTokenMeasure = value; }
        }

        public bool ShouldSerializeTemperatureTokenMeasure()
        {
            return m_options.TemperatureTokenMeasure != m_refoptions.TemperatureTokenMeasure;
        }

        #endregion

        #region Category4

        /// <summary>
        /// The path string is picked through ReferenceSetSelector and shown through
        /// ReferenceSetPathConverter. The stored value is the path itself, null by default.
        /// </summary>
        [DisplayName("Набор справочных данных")]
        [Description("Путь к файлу с набором справочных данных")]
        [TypeConverter(typeof(ReferenceSetPathConverter))]
        [Editor(typeof(ReferenceSetSelector), typeof(UITypeEditor))]
        [Category(CategoryFentaNix)]
        [PropertyOrder(1)]
        public String ReferenceSetPath
        {
            get { return m_options.ReferenceSetPath; }
            set { m_options.ReferenceSetPath = value; }
        }

        public bool ShouldSerializeReferenceSetPath()
        {
            // Returns false when both paths are null, and true as soon as only one side is null.
            return m_options.ReferenceSetPath != m_refoptions.ReferenceSetPath;
        }

        [DisplayName("Суммировать компоненты по группам")]
        [Description("Выполнять суммирование компонентов по группам")]
        [TypeConverter(typeof(TypeConverterBoolean))]
        [Category(CategoryFentaNix)]
        [PropertyOrder(2)]
        public Boolean DoGroupSummation
        {
            get { return m_options.DoGroupSummation; }
            set { m_options.DoGroupSummation = value; }
        }

        public bool ShouldSerializeDoGroupSummation()
        {
            return m_options.DoGroupSummation != m_refoptions.DoGroupSummation;
        }

        /// <summary>
        /// The setup default is NoAirSeparate; the grid offers the values that
        /// AirCorrectModeLimitedTypeConverter provides.
        /// </summary>
        [DisplayName("Режим коррекции по воздуху")]
        [Description("Режим коррекции состава газа по воздуху")]
        [TypeConverter(typeof(AirCorrectModeLimitedTypeConverter))]
        [Category(CategoryFentaNix)]
        [PropertyOrder(3)]
        public AirCorrectMode AirCorrectionMode
        {
            get { return m_options.AirCorrectionMode; }
            set { m_options.AirCorrectionMode = value; }
        }

        public bool ShouldSerializeAirCorrectionMode()
        {
            return m_options.AirCorrectionMode != m_refoptions.AirCorrectionMode;
        }

        [DisplayName("Выполнить расчёт ИСО6976 (ГОСТ 31369)")]
        [Description("Выполнить расчёт ИСО6976 (ГОСТ 31369)")]
        [TypeConverter(typeof(TypeConverterBoolean))]
        [Category(CategoryFentaNix)]
        [PropertyOrder(4)]
        public Boolean DoCalcIso6976
        {
            get { return m_options.DoCalcIso6976; }
            set { m_options.DoCalcIso6976 = value; }
        }

        public bool ShouldSerializeDoCalcIso6976()
        {
            return m_options.DoCalcIso6976 != m_refoptions.DoCalcIso6976;
        }

        /// <summary>
        /// This property has the same PropertyOrder value, 4, as DoCalcIso6976.
        /// </summary>
        [DisplayName("Рассчитать соотношение сигнал/шум")]
        [Description("Рассчитать соотношение сигнал/шум")]
        [TypeConverter(typeof(TypeConverterBoolean))]
        [Category(CategoryFentaNix)]
        [PropertyOrder(4)]
        public Boolean DoCalcSignalNoise
        {
            get { return m_options.DoCalcSignalNoise; }
            set { m_options.DoCalcSignalNoise = value; }
        }

        public bool ShouldSerializeDoCalcSignalNoise()
        {
            return m_options.DoCalcSignalNoise != m_refoptions.DoCalcSignalNoise;
        }

        /// <summary>
        /// The selector is configured with Minimum 0, Maximum 1 and Hint 1, and the choice is kept
        /// in one string. Null, the setup default, means no chromatogram is chosen.
        /// </summary>
        [DisplayName("Хроматограмма холостого анализа")]
        [Description("Хроматограмма холостого анализа")]
        [TypeConverter(typeof(InjectionConverter))]
        [Editor(typeof(InjectionSelector), typeof(UITypeEditor))]
        [InjectionSelectOptions(Minimum = 0, Maximum = 1, Hint = 1)]
        [Category(CategoryFentaNix)]
        [PropertyOrder(5)]
        public String ZeroChrom
        {
            get { return m_options.ZeroChrom; }
            set { m_options.ZeroChrom = value; }
        }

        public bool ShouldSerializeZeroChrom()
        {
            // Compares by string contents, so reselecting the same chromatogram name as the
            // reference counts as unchanged.
            return m_options.ZeroChrom != m_refoptions.ZeroChrom;
        }

        [DisplayName("Рассчитать разрешение соседних пиков")]
        [Description("Рассчитать разрешение соседних пиков")]
        [TypeConverter(typeof(TypeConverterBoolean))]
        [Category(CategoryFentaNix)]
        [PropertyOrder(6)]
        public Boolean DoCalcResolution
        {
            get { return m_options.DoCalcResolution; }
            set { m_options.DoCalcResolution = value; }
        }

        public bool ShouldSerializeDoCalcResolution()
        {
            return m_options.DoCalcResolution != m_refoptions.DoCalcResolution;
        }

        #endregion

        #region Category5

        /// <summary>
        /// The OST group keeps its own measurement temperature in TemperatureTokenMeasureOst,
        /// separate from TemperatureTokenMeasure, so the two groups can hold different tokens. Both
        /// start at C00.
        /// </summary>
        [DisplayName("Температура измерений")]
        [Description("Значение температуры сгорания")]
        [TypeConverter(typeof(GOST31371P7.UI.Design.TemperatureTokenLimitedTypeConverter))]
        [Category(CategoryOst)]
        [PropertyOrder(1)]
        public TemperatureToken TemperatureTokenMeasureOst
        {
            get { return m_options.TemperatureTokenMeasureOst; }
            set { m_options.TemperatureTokenMeasureOst = value; }
        }

        public bool ShouldSerializeTemperatureTokenMeasureOst()
        {
            return m_options.TemperatureTokenMeasureOst != m_refoptions.TemperatureTokenMeasureOst;
        }

        /// <summary>
        /// Clearing this together with DoCalcC5Hi makes NeedCalcOst on the settings false.
        /// </summary>
        [DisplayName("Расчёт С3+высшие")]
        [Description("Расчёт С3+высшие")]
        [TypeConverter(typeof(TypeConverterBoolean))]
        [Category(CategoryOst)]
        [PropertyOrder(2)]
        public Boolean DoCalcC3Hi
        {
            get { return m_options.DoCalcC3Hi; }
            set { m_options.DoCalcC3Hi = value; }
        }

        public bool ShouldSerializeDoCalcC3Hi()
        {
            return m_options.DoCalcC3Hi != m_refoptions.DoCalcC3Hi;
        }

        [DisplayName("Расчёт С5+высшие")]
        [Description("Расчёт С5+высшие")]
        [TypeConverter(typeof(TypeConverterBoolean))]
        [Category(CategoryOst)]
        [PropertyOrder(3)]
        public Boolean DoCalcC5Hi
        {
            get { return m_options.DoCalcC5Hi; }
            set { m_options.DoCalcC5Hi = value; }
        }

        public bool ShouldSerializeDoCalcC5Hi()
        {
            return m_options.DoCalcC5Hi != m_refoptions.DoCalcC5Hi;
        }

        #endregion
    }

    /// <summary>
    /// Follows the same pattern as PluginFentaNix_SettingsPresenter, but for the calibration-check
    /// settings, and shows only ReferenceSetPath in one group.
    /// </summary>
    [TypeConverter(typeof(SortableTypeConverter))]
    [ExpandedCategory(CategoryFentaNix)]
    public class PluginFentaNixGradCheck_SettingsPresenter : BaseSettingsPresenter<PluginFentaNixGradCheckSettings>
    {
        #region Constants

        /// <summary>
        /// This category name differs from the one in PluginFentaNix_SettingsPresenter, although
        /// both presenters use the same constant name.
        /// </summary>
        protected const string CategoryFentaNix = "3. Контроль градуировки по Р Газпром 5.9-2010";

        #endregion 

        #region Constructors

        /// <summary>
        /// Holds no state of its own; reads and writes go to m_options, and ShouldSerialize
        /// compares against m_refoptions from the base presenter.
        /// </summary>
        public PluginFentaNixGradCheck_SettingsPresenter(PluginFentaNixGradCheckSettings options, CalculationSetupData csdata)
            : base(options, csdata)
        {
        }

        #endregion

        #region Category3

        [DisplayName("Набор справочных данных")]
        [Description("Путь к файлу с набором справочных данных")]
        [TypeConverter(typeof(Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design.ReferenceSetPathConverter))]
        [Editor(typeof(Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design.ReferenceSetSelector), typeof(UITypeEditor))]
        [Category(CategoryFentaNix)]
        [PropertyOrder(1)]
        public String ReferenceSetPath
        {
            get { return m_options.ReferenceSetPath; }
            set { m_options.ReferenceSetPath = value; }
        }

        public bool ShouldSerializeReferenceSetPath()
        {
            // Uses the same content comparison of strings as the full presenter: null against null
            // is unchanged, null against a path is changed.
            return m_options.ReferenceSetPath != m_refoptions.ReferenceSetPath;
        }

        #endregion
    }
}
