using Rennodex.NaturalGas.UI.Design;
using NGAlgGOST3736971 = Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using GOST31371_1_2 = Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design;
using GOST31371_7 = Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;
using GOST31371_7_Presenters = Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Presenters;
using System.ComponentModel;
using Rennodex.NaturalGas.Calculations.GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Presenters
{
    /// <summary>
    /// Редактор свойств расчета, сконфигурированного на использование для градуировки и расчета ГСО
    /// для расчета по ИСО 6974, с поддержкой оптимального набора хроматограмм ссылочной зависимости и 
    /// ваозмоностью исправления уравнения регрессии
    /// </summary>
    [ExpandedCategory(CategoryCalculationOptions71P1_2)]
    [TypeConverter(typeof(SortableTypeConverter))]
    public class CalculationPresetPresenter71P1_2 : GOST31371P7.UI.Presenters.CalculationPresetPresenterBasic69
    {
        /// <summary>
        /// Категория свойств настроек расчета
        /// </summary>
        protected const string CategoryCalculationOptions71P1_2 = "4. ИСО 6974";

        /// <summary>
        /// Настройки расчета
        /// </summary>
        private CalculationPreset71P1_2 m__options
        {
            // Hard cast with no check: if the base class holds options that are not a
            // CalculationPreset71P1_2, this getter throws InvalidCastException. The constructor
            // accepts any CalculationPreset71P7, so the caller has to pass the P1_2 type for the
            // members below to work.
            get { return (CalculationPreset71P1_2)this.m_options; }
        }

        /// <summary>
        /// Настройки расчета для референтного объекта
        /// </summary>
        private CalculationPreset71P1_2 m__refoptions
        {
            // The reference options get the same hard cast, so they must also be a
            // CalculationPreset71P1_2. The ShouldSerialize methods read them on every call, so a
            // wrong type fails there and not at construction.
            get { return (CalculationPreset71P1_2)this.m_refoptions; }
        }

        /// <summary>
        /// Создание экземпляра расчета
        /// </summary>
        public CalculationPresetPresenter71P1_2(CalculationPreset71P7 options, CalculationSetupData csdata)
            : base(options, csdata)
        {

        }

        /// <summary>
        /// Путь к файлу с набором справочных данных
        /// </summary>
        [Category(CategoryCalculationOptions71P1_2)]
        [DisplayName("Набор справочных данных")]
        [Description("Путь к файлу с набором справочных данных")]
        [PropertyOrder(1)]
        [Editor(typeof(GOST31371_7.ReferenceSetSelector), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(GOST31371_7.ReferenceSetPathConverter))]
        public string ReferenceSetPath
        {
            // Reads through the base-typed m_options without a cast, so this property works for
            // any preset the base class holds.
            get { return this.m_options.ReferenceSetPath; }
            set { this.m_options.ReferenceSetPath = value; }
        }

        /// <summary>
        /// Есть ли необходимость сохранять "ReferenceSetPath" в сериализованном состоянии
        /// </summary>
        public bool ShouldSerializeReferenceSetPath()
        {
            // Plain string comparison of the two paths. A path that differs only in letter case or
            // separators counts as changed and is serialized.
            return (this.m_options.ReferenceSetPath != m_refoptions.ReferenceSetPath);
        }

        /// <summary>
        /// Доверительная вероятность
        /// </summary>
        [Category(CategoryCalculationOptions71P1_2)]
        [DisplayName("Доверительная вероятность")]
        [Description("Доверительный интервал для расчета")]
        [PropertyOrder(2)]
        [TypeConverter(typeof(GOST31371_1_2.AlphaTypeConverter))]
        public AlphaSize AlphaSize
        {
            get { return this.m__options.AlphaSize; }
            set { this.m__options.AlphaSize = value; }
        }

        /// <summary>
        /// Есть ли необходимость сохранять "AlphaSize" в сериализованном состоянии
        /// </summary>
        public bool ShouldSerializeAlphaSize()
        {
            // A property is serialized only when it differs from the reference preset. Equal
            // values are left out, so the stored state holds just the user's departures from the
            // reference.
            return !(this.m__options.AlphaSize == m__refoptions.AlphaSize);
        }


        /// <summary>
        /// Критерий для проверки выбросов градуировочной характеристики
        /// </summary>
        [Category(CategoryCalculationOptions71P1_2)]
        [DisplayName("Критерий выбросов градуировочной характеристики")]
        [Description("Критерий для проверки выбросов градуировочной характеристики")]
        [PropertyOrder(3)]
        [TypeConverter(typeof(GOST31371_1_2.EjectCheckTypeConverter))]
        public EjectCheck EjectCheckGrad
        {
            get { return this.m__options.EjectCheckGrad; }
            set { this.m__options.EjectCheckGrad = value; }
        }

        /// <summary>
        /// Есть ли необходимость сохранять "EjectCheckGrad" в сериализованном состоянии
        /// </summary>
        public bool ShouldSerializeEjectCheckGrad()
        {
            return !(this.m__options.EjectCheckGrad == m__refoptions.EjectCheckGrad);
        }

        /// <summary>
        /// Исправлять уравнения регрессии в Хроматек Аналитике
        /// </summary>
        [Category(CategoryCalculationOptions71P1_2)]
        [DisplayName("Исправлять уравнения регрессии")]
        [Description("Исправлять уравнения регрессии в Хроматэк Аналитике")]
        [PropertyOrder(4)]
        [TypeConverter(typeof(TypeConverterBoolean))]
        public bool CorrectInAnalytic
        {
            get { return this.m__options.CorrectInAnalytic; }
            set { this.m__options.CorrectInAnalytic = value; }
        }

        /// <summary>
        /// Есть ли необходимость сохранять "CorrectInAnalytic" в сериализованном состоянии
        /// </summary>
        public bool ShouldSerializeCorrectInAnalytic()
        {
            return !(this.m__options.CorrectInAnalytic == m__refoptions.CorrectInAnalytic);
        }

        /// <summary>
        /// Режим проверки выбросов результатов анализа
        /// </summary>
        [Category(CategoryCalculationOptions71P1_2)]
        [DisplayName("Критерий выбросов результатов анализа")]
        [Description("Критерий для проверки выбросов результатов анализа")]
        [PropertyOrder(5)]
        [TypeConverter(typeof(GOST31371_1_2.EjectCheckTypeConverter))]
        public EjectCheck EjectCheckAnalyze
        {
            get { return this.m__options.EjectCheckAnalyze; }
            set { this.m__options.EjectCheckAnalyze = value; }
        }

        /// <summary>
        /// Есть ли необходимость сохранять "EjectCheckAnalyze" в сериализованном состоянии
        /// </summary>
        public bool ShouldSerializeEjectCheckAnalyze()
        {
            return !(this.m__options.EjectCheckAnalyze == m__refoptions.EjectCheckAnalyze);
        }

        /// <summary>
        /// Режим коррекции по воздуху
        /// </summary>        
        [Category(CategoryCalculationOptions71P1_2)]
        [DisplayName("Режим коррекции по воздуху")]
        [Description("Режим коррекции состава газа по воздуху")]
        [PropertyOrder(6)]
        [TypeConverter(typeof(GOST31371_7.AirCorrectModeTypeConverter))]
        public NGAlgGOST3736971.AirCorrectMode AirCorrectionMode
        {
            // Air correction mode, group summation and concentration units live on the
            // algorithm-level CalculationOptions type, so m_options is cast to it. This cast
            // throws if the preset does not derive from that type.
            get { return this.m_options.AirCorrectionMode; }
            set { this.m_options.AirCorrectionMode = value; }
        }

        /// <summary>
        /// Есть ли необходимость сохранять "AirCorrectionMode" в сериализованном состоянии
        /// </summary>
        public bool ShouldSerializeAirCorrectionMode()
        {
            // Both sides are cast, so the reference options must also be algorithm-level
            // CalculationOptions, or this method throws instead of returning false.
            return !(this.m_options.AirCorrectionMode == this.m_refoptions.AirCorrectionMode);
        }      

        /// <summary>
        /// Выполнять суммирование компонентов по группам
        /// </summary>
        [Category(CategoryCalculationOptions71P1_2)]
        [DisplayName("Суммировать компоненты по группам")]
        [Description("Выполнять суммирование компонентов по группам")]
        [PropertyOrder(7)]
        [TypeConverter(typeof(TypeConverterBoolean))]
        public bool DoGroupSummation
        {
            get { return this.m_options.DoGroupSummation; }
            set { this.m_options.DoGroupSummation = value; }
        }

        /// <summary>
        /// Есть ли необходимость сохранять "DoGroupSummation" в сериализованном состоянии
        /// </summary>
        public bool ShouldSerializeDoGroupSummation()
        {
            // Uses the same pattern as air correction: the reference object is the baseline, and
            // only a differing flag is serialized.
            return !(this.m_options.DoGroupSummation == this.m_refoptions.DoGroupSummation);
        }

        /// <summary>
        /// Хроматограмма оптимальной градуировочной зависимости
        /// </summary>
        [Category(CategoryCalculationOptions71P1_2)]
        [DisplayName("Хроматограмма оптимальной зависимости")]
        [Description("Хроматограмма оптимальной градуировочной зависимости")]
        [PropertyOrder(8)]
        [TypeConverter(typeof(GOST31371_1_2.InjectionConverter))]
        [Editor(typeof(GOST31371_1_2.InjectionSelector), typeof(System.Drawing.Design.UITypeEditor))]
        [GOST31371_1_2.InjectionSelectOptions(Minimum = 0, Maximum = 1, Hint = 1)]
        public string GraduationInjectionOptimal
        {
            // The selector options allow at most one chromatogram here (Maximum = 1), so the
            // editor is expected to store a single entry in this string.
            get { return this.m__options.GraduationInjectionOptimal; }
            // No check is made here: whatever the editor or a deserializer passes is stored as is,
            // including null or a list of several entries.
            set { this.m__options.GraduationInjectionOptimal = value; }
        }

        /// <summary>
        /// Есть ли необходимость сохранять "GraduationInjectionOptimal" в сериализованном состоянии
        /// </summary>
        public bool ShouldSerializeGraduationInjectionOptimal()
        {
            // Uses string inequality, so null and an empty string count as different and a change
            // between them is serialized.
            return this.m__options.GraduationInjectionOptimal != m__refoptions.GraduationInjectionOptimal;
        }

        /// <summary>
        /// Хроматограммы ГСО
        /// </summary>
        [Category(CategoryCalculationOptions71P1_2)]
        [DisplayName("Хроматограммы ГСО")]
        [Description("Хроматограммы образцовых газовых смесей")]
        [PropertyOrder(9)]
        [TypeConverter(typeof(GOST31371_1_2.InjectionConverter))]
        [Editor(typeof(GOST31371_1_2.InjectionSelector), typeof(System.Drawing.Design.UITypeEditor))]
        [GOST31371_1_2.InjectionSelectOptions(Minimum = 0, Maximum = int.MaxValue, Hint = 0)]
        public string GraduationInjections
        {
            // The grid shows this as GraduationInjections, but the value is stored in
            // GSOInjections on the preset. Renaming either side changes which key the
            // ShouldSerialize lookup matches.
            get { return this.m__options.GSOInjections; }
            // The editor allows zero up to int.MaxValue selections (Hint = 0), so an empty
            // selection is valid input and is passed straight through.
            set { this.m__options.GSOInjections = value; }
        }

        /// <summary>
        /// Есть ли необходимость сохранять "GraduationInjections" в сериализованном состоянии
        /// </summary>
        public bool ShouldSerializeGraduationInjections()
        {
            // Plain string inequality, so the same chromatograms in a different order or with
            // different separators count as a change.
            return this.m__options.GSOInjections != m__refoptions.GSOInjections;
        }

        /// <summary>
        /// Единицы измерения долей входных данных
        /// </summary>
        [Category(CategoryCalculationOptions71P1_2)]
        [DisplayName("Единицы долей концентраций")]
        [Description("Единицы измерения долей концентраций входных данных")]
        [PropertyOrder(10)]
        [TypeConverter(typeof(GOST31371_7.PartUnitsTypeConverter))]
        public Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.PartUnits AmountPartUnits
        {
            // The units decide how the input concentrations are read. Changing them changes the
            // meaning of the values entered, not just how they are shown.
            get { return this.m_options.AmountPartUnits; }
            set { this.m_options.AmountPartUnits = value; }
        }

        /// <summary>
        /// Есть ли необходимость сохранять "AmountPartUnits" в сериализованном состоянии
        /// </summary>
        public bool ShouldSerializeAmountPartUnits()
        {
            return !(this.m_options.AmountPartUnits == this.m_refoptions.AmountPartUnits);
        }

        /// <summary>
        /// Тип измерений
        /// </summary>
        [Category(CategoryCalculationOptions71P1_2)]
        [DisplayName("Измерения")]
        [Description("Тип измерений")]
        [PropertyOrder(11)]
        [TypeConverter(typeof(GOST31371_1_2.MeasureTypeConverter))]
        public MeasureType MeasureType
        {
            // Measure type lives on the P1_2 preset, so it goes through the typed m__options
            // accessor.
            get { return this.m__options.MeasureType; }
            set { this.m__options.MeasureType = value; }
        }

        /// <summary>
        /// Есть ли необходимость сохранять "MeasureType" в сериализованном состоянии
        /// </summary>
        public bool ShouldSerializeMeasureType()
        {
            return !(this.m__options.MeasureType == m__refoptions.MeasureType);
        }

        /// <summary>
        /// Выполнить расчет по ГОСТ 31369 в составе данного расчета
        /// </summary>
        [Category(CategoryCalculationOptions71P1_2)]
        [DisplayName("Выполнить расчёт ИСО 6976, ГОСТ 31369")]
        [Description("Выполнить расчёт ИСО 6976, ГОСТ 31369 в составе данного расчета")]
        [PropertyOrder(12)]
        [TypeConverter(typeof(TypeConverterBoolean))]
        public bool ReportShowComposite
        {
            // Reads the base-typed m_options directly. The display name says this turns on the ISO
            // 6976 / GOST 31369 calculation, but the stored field is named ReportShowComposite.
            get { return this.m_options.ReportShowComposite; }
            set { this.m_options.ReportShowComposite = value; }
        }

        /// <summary>
        /// Есть ли необходимость сохранять "ReportShowComposite" в сериализованном состоянии
        /// </summary>
        public bool ShouldSerializeReportShowComposite()
        {
            // Compares against m_refoptions with no cast, so this method works even when the
            // reference is not a P1_2 preset.
            return !(this.m_options.ReportShowComposite == m_refoptions.ReportShowComposite);
        }
    }
}
