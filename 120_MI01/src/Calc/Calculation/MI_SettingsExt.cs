/*
 * Holds the option set for the MI calculation and shows it in a property grid. MI_Settings extends
 * the calibration-check settings with temperature, ОСКО, air-correction, ФХП and ОСТ options. Init
 * fills in defaults for new or derived settings, while the copy constructor carries every value
 * across. MI_Settings_SettingsPresenter wraps one MI_Settings instance (m_options) and forwards
 * each grid property to it, comparing with m_refoptions to flag changed values. The converters at
 * the end supply display texts or a reduced choice list for grid editors, and GetErrorDescription
 * checks the setup result before a run, including how many control chromatograms were chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations;
using MI_01.Calc.GradCheck;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design;
using Rennodex.NaturalGas.UI.Design;
using System.Drawing.Design;

namespace MI_01.Calc.Calculation
{
    /// <summary>
    /// Every MI value is an auto-property except the control chromatograms, which are kept as a
    /// ';'-separated string plus an id list. Adding a property means touching Init, the copy
    /// constructor and the presenter. Otherwise copies get default(T) and the grid never shows the
    /// value.
    /// </summary>
    [Serializable()]
	public class MI_Settings : MI_GradCheck_Settings
	{
        /// <summary>
        ///	Описание ошибки, если есть
        /// </summary>
        public override string GetErrorDescription(CalculationSetupData csdata,CalculationDescription dcdesc)
        {
            // A null return means no error, so a missing setup result is not reported here. This
            // override does not call the base check, so the base message for an empty selection is
            // replaced by its own wording below.
            CalculationData cd = csdata.SetupResult;
            if (cd == null) return null;
            // An empty chromatogram selection is the first blocking case. It is checked before any
            // options are looked at.
            if (cd.InjectionsUsed.Count == 0) return $"Выберите хроматограммы для расчёта";
            // Проверка на выбор минимум 3 хроматограмm
            MI_Settings usedSettings = cd.Options as MI_Settings;
            // The rule reads the options stored in the setup result, not this instance. If those
            // options are some other settings type, the count rule is skipped and no error is
            // returned.
            if (usedSettings == null)
            {
                return null;
            }
            // Zero ids means no calibration control and passes, one or two ids fail, and three or
            // more pass. Example: a GradControlChromatograms string that splits into two ids
            // leaves Count == 2, which is > 0 and < 3, so the message below is returned.
            if (usedSettings.GradControlChromatogramsId.Count > 0 && usedSettings.GradControlChromatogramsId.Count < 3)
                {
                    return $"Для контроля градуировки нужно выбрать минимум 3 хроматограммы";
                }

            return null;
        }


        #region Инициализация

        /// <summary>
        /// Defaults shared by the two constructors that start the MI values fresh; the copy
        /// constructor does not call this. ReferenceSetPath is not touched here and stays whatever
        /// the base constructor left.
        /// </summary>
        private void Init()
        {
            // Calibration control starts switched on. With no control chromatograms chosen,
            // GetErrorDescription still passes, because a count of 0 is allowed.
            DoControlAccuracy = true;  // Выполнение контроля градуировки

            TemperatureTokenBurn = TemperatureToken.Token25;
            TemperatureTokenMeasure = TemperatureToken.Token20;
            OSKORange = OSKORange.FromLow;
            DoGroupSummation = true;
            AirCorrectionMode = AirCorrectMode.No;
            // Assigning through the setter also clears GradControlChromatogramsId, and the empty
            // string takes the early return. The string and the list therefore start consistent,
            // with no ids.
            GradControlChromatograms = string.Empty;
            TemperatureFHP = TemperatureToken.Token20;
            CalcLess005 = true;
            UndefinesFHP = UndefinesFHP.Nan;
            DoCalcIso6976 = true;
            InKKAL = true;
            C5High = true;
            C6High = true;
            // Both ОСТ flags start true, so DoOstCalc is true for new settings until the user
            // clears both.
            TemperatureOST = TemperatureToken.Token20;
            OST_C3High = true;
            OST_C5High = true;
        }
        #endregion

        #region Конструкторы
        /// <summary>
        /// Used for fresh settings bound to a setup. base(data) sets ReferenceSetPath to null, then
        /// Init supplies every MI default.
        /// </summary>
        public MI_Settings(CalculationSetupData data) : base(data)
        {
            this.Init();
        }

        /// <summary>
        /// Конструктор копирования
        /// </summary>
        public MI_Settings(MI_Settings settings) : base(settings)
        {
            // base(settings) runs first and copies ReferenceSetPath. Then all seventeen MI values
            // are copied one by one. Init is not called, so any property left out of this list
            // would fall back to default(T) in the copy rather than to its Init default.
            this.TemperatureTokenBurn = settings.TemperatureTokenBurn;
            this.TemperatureTokenMeasure = settings.TemperatureTokenMeasure;
            this.OSKORange = settings.OSKORange;
            this.DoGroupSummation = settings.DoGroupSummation;
            this.AirCorrectionMode = settings.AirCorrectionMode;
            // Goes through the setter, so the copy gets its own GradControlChromatogramsId rebuilt
            // from the string rather than sharing the source's list. Ids that were added to the
            // source list directly, without changing the string, are not carried over.
            this.GradControlChromatograms = settings.GradControlChromatograms;
            this.TemperatureFHP = settings.TemperatureFHP;
            this.CalcLess005 = settings.CalcLess005;
            this.UndefinesFHP = settings.UndefinesFHP;
            this.DoCalcIso6976 = settings.DoCalcIso6976;
            this.DoControlAccuracy = settings.DoControlAccuracy;
            this.InKKAL = settings.InKKAL;
            this.C5High = settings.C5High;
            this.C6High = settings.C6High;

            // The ОСТ group must be copied too. If a bool flag were missing here it would be false
            // in copies, and DoOstCalc could change value.
            this.TemperatureOST = settings.TemperatureOST;
            this.OST_C3High = settings.OST_C3High;
            this.OST_C5High = settings.OST_C5High;
        }

        /// <summary>
        /// Конструктор "слепка", создаёт новые настройки по уже имеющимся общим,
        /// пополняя их своими данными и проставляя расчеты
        /// </summary>
        public MI_Settings(MI_GradCheck_Settings settings) : base(settings)
        {
            // Keeps ReferenceSetPath from the general settings and resets every MI-specific value
            // to the Init defaults. When the argument's static type is MI_Settings, C# chooses the
            // copy constructor above instead, because that overload is more specific.
            this.Init();
        }
        #endregion

        #region Свойства

        /// <summary>
        /// Температура сгорания
        /// </summary>
        public TemperatureToken TemperatureTokenBurn { get; set; }

        /// <summary>
        /// Температура измерений
        /// </summary>
        public TemperatureToken TemperatureTokenMeasure { get; set; }

        /// <summary>
        /// Суммировать компоненты по группам
        /// </summary>
        public bool DoGroupSummation { get; set; }

        /// <summary>
        /// Пределы действия ОСКО
        /// </summary>
        public OSKORange OSKORange { get; set; }
        // Group – группы
        // GradCheck - градуировочной зависимости
        // OSKO - относительное среднее квадратическое отклонение результата измерений

        /// <summary>
        /// Режим коррекции по воздуху
        /// </summary>
        public AirCorrectMode AirCorrectionMode { get; set; }

        /// <summary>
        /// Выполнять контроль точности
        /// </summary>
        public bool DoControlAccuracy { get; set; }


        /// <summary>
        /// Идентификаторы хроматограмм для контроля градуировки
        /// </summary>
        public string GradControlChromatograms
        {
            // Returns the raw text as last assigned, not a string rebuilt from
            // GradControlChromatogramsId.
            get { return _gradControlChromatograms; }
            // Setting this string is the only path in the code that keeps the string and the id
            // list in step. The raw text is stored first, then the list is rebuilt from scratch.
            set
            {
                _gradControlChromatograms = value;
                // Clearing first means a new assignment replaces the old ids instead of appending
                // to them. Null or empty input therefore leaves an empty list, which
                // GetErrorDescription treats as "no control".
                GradControlChromatogramsId.Clear();
                if (String.IsNullOrEmpty(_gradControlChromatograms)) return;

                // Splits on ';' with the library helper. Each element it returns becomes one id,
                // so the resulting count is what GetErrorDescription compares with 3.
                var ids = Rennodex.Auxiliary.Text.Strings.ToElements(_gradControlChromatograms, ";");
                foreach (var id in ids) GradControlChromatogramsId.Add(id);
            }
        }
        /// <summary>
        /// Хроматограммы для контроля погрешности хроматографа
        /// </summary>
        private string _gradControlChromatograms;

        /// <summary>
        /// Идентификаторы хроматограмм для контроля градуировки
        /// </summary>
        public List<string> GradControlChromatogramsId = new List<string>();

        /// <summary>
        /// Температура измерений расчёта ФХП
        /// </summary>
        public TemperatureToken TemperatureFHP { get; set; }

        /// <summary>
        /// Учитывать при расчёте ФХП компоненты менее 0,005 мол %
        /// </summary>
        public bool CalcLess005 { get; set; }

        /// <summary>
        /// Если значение параметра выходит за пределы ДИ НД
        /// </summary>
        public UndefinesFHP UndefinesFHP { get; set; }

        /// <summary>
        /// Вывод расчёта ФХП по ИСО 6976, ГОСТ31369
        /// </summary>
        public bool DoCalcIso6976 { get; set; }

        /// <summary>
        /// Вывод энергопоказателей ФХП в кал
        /// </summary>
        public bool InKKAL { get; set; }

        /// <summary>
        /// Расчёт C5+высшие
        /// </summary>
        public bool C5High { get; set; }

        /// <summary>
        /// Расчёт C6+высшие
        /// </summary>
        public bool C6High { get; set; }
        #endregion

        #region ОСТ 153-39.2-028-2002

        /// <summary>
        /// Температура измерений
        /// </summary>
        public TemperatureToken TemperatureOST { get; set; }

        /// <summary>
        /// Расчёт C3+высшие
        /// </summary>
        public bool OST_C3High { get; set; }

        /// <summary>
        /// Расчёт C5+высшие
        /// </summary>
        public bool OST_C5High { get; set; }

        /// <summary>
        /// Действвительно ли нужно проводить расчет ОСТ
        /// </summary>
        public bool DoOstCalc => this.OST_C3High || this.OST_C5High;

        #endregion
    }

    /// <summary>
    /// Отображение параметров алгоритма в свойствах
    /// </summary>
    [TypeConverter(typeof (SortableTypeConverter))]
    [ExpandedCategory("4. МИ № Г.001-2015")]
    [ExpandedCategory("5. ОСТ 153-39.2-028-2002")]
    public class MI_Settings_SettingsPresenter : BaseSettingsPresenter<MI_Settings>
    {
        #region Описания категорий
        /// <summary>
        /// The leading digits keep these texts in 3, 4, 5 order when categories are sorted by name.
        /// The ExpandedCategory arguments on the class repeat the CategoryMI and OST texts word for
        /// word, with no reference to these constants.
        /// </summary>
        protected const string CategoryISO6976 = "3. ИСО 6976 (ГОСТ31369)";
        protected const string CategoryMI = "4. МИ № Г.001-2015";
        protected const string OST = "5. ОСТ 153-39.2-028-2002";
        #endregion

        /// <summary>
        /// m_options is the live MI_Settings the grid edits. m_refoptions comes from the base
        /// presenter and is what every ShouldSerialize method compares against.
        /// </summary>
        public MI_Settings_SettingsPresenter(MI_Settings options, CalculationSetupData csdata) : base(options, csdata) {}

        #region ISO6976
        /// <summary>
        /// Температура сгорания
        /// </summary>
        [Category(CategoryISO6976), DisplayName("Температура сгорания"), Description("Значение температуры сгорания"),
         TypeConverter(typeof (TemperatureTokenTypeConverter)), PropertyOrder(1)]
        public TemperatureToken TemperatureTokenBurn
        {
            // Each property in this class reads and writes straight through to m_options, with no
            // copy in between, so a grid edit changes the settings object at once.
            get { return m_options.TemperatureTokenBurn; }
            set { m_options.TemperatureTokenBurn = value; }
        }

        /// <summary>
        /// Указывать ли значение TemperatureTokenBurn?
        /// </summary>
        public bool ShouldSerializeTemperatureTokenBurn()
        {
            // Follows the System.ComponentModel ShouldSerialize<Name> pattern. It returns true
            // only when the value differs from the reference options, which lets a property grid
            // mark the value as changed and offer a reset.
            return m_options.TemperatureTokenBurn != m_refoptions.TemperatureTokenBurn;
        }

        /// <summary>
        /// Температура измерения
        /// </summary>
        [Category(CategoryISO6976), DisplayName("Температура измерения"),
         Description("Значение температуры измерения"),
         TypeConverter(typeof (TemperatureTokenLimitedTypeConverter)), PropertyOrder(2)]
        public TemperatureToken TemperatureTokenMeasure
        {
            get { return m_options.TemperatureTokenMeasure; }
            set { m_options.TemperatureTokenMeasure = value; }
        }

        /// <summary>
        /// Указывать ли значение TemperatureTokenMeasure?
        /// </summary>
        public bool ShouldSerializeTemperatureTokenMeasure()
        {
            // Enum values are compared with !=, so only an actual change of token counts as
            // modified.
            return m_options.TemperatureTokenMeasure != m_refoptions.TemperatureTokenMeasure;
        }
        #endregion

        #region MI

        /// <summary>
        /// Путь к файлу с набором чистых веществ
        /// </summary>
        [Category(CategoryMI), DisplayName("Набор справочных данных"), Description("Путь к файлу с набором справочных данных"),
         Editor(typeof (ReferenceSetSelector), typeof (UITypeEditor)),
         TypeConverter(typeof (ReferenceSetPathConverter)), PropertyOrder(1)]
        public string ReferenceSetPath
        {
            // ReferenceSetPath is declared on the base MI_GradCheck_Settings, but the grid shows
            // it first in the MI group.
            get { return m_options.ReferenceSetPath; }
            set { m_options.ReferenceSetPath = value; }
        }

        /// <summary>
        /// Указывать ли значение ReferenceSetPath?
        /// </summary>
        public bool ShouldSerializeReferenceSetPath()
        {
            // Strings are compared by value with !=, so a null path and an empty path count as
            // different and would show as changed.
            return m_options.ReferenceSetPath != m_refoptions.ReferenceSetPath;
        }

        /// <summary>
        /// Пределы действия ОСКО
        /// </summary>
        [Category(CategoryMI), DisplayName("Пределы действия ОСКО"), Description("Пределы действия ОСКО"),
         TypeConverter(typeof (OSKORangeTypeConverter)), PropertyOrder(2)]
        public OSKORange OSKORange
        {
            get { return m_options.OSKORange; }
            // PropertyOrder values restart at 1 in each category, so they only order properties
            // within their own group.
            set { m_options.OSKORange = value; }
        }

        /// <summary>
        /// Указывать ли значение OSKORange?
        /// </summary>
        public bool ShouldSerializeOSKORange()
        {
            return m_options.OSKORange != m_refoptions.OSKORange;
        }

        /// <summary>
        /// Суммировать ли молярные доли компонент по группам?
        /// </summary>
        [Category(CategoryMI), DisplayName("Суммировать компоненты по группам"),
         Description("Выполнять суммирование компонентов по группам"),
         TypeConverter(typeof (TypeConverterBoolean))]
        [PropertyOrder(3)]
        public bool DoGroupSummation
        {
            get { return m_options.DoGroupSummation; }
            set { m_options.DoGroupSummation = value; }
        }

        /// <summary>
        /// Указывать ли значение DoGroupSummation?
        /// </summary>
        public bool ShouldSerializeDoGroupSummation()
        {
            // Each ShouldSerialize method here is tied to its property only by name. Renaming a
            // property without renaming its method breaks the changed-value marking.
            return m_options.DoGroupSummation != m_refoptions.DoGroupSummation;
        }

        /// <summary>
        /// Режим коррекции состава газа по воздуху
        /// </summary>
        [Category(CategoryMI), DisplayName("Режим коррекции по воздуху"),
         Description("Режим коррекции состава газа по воздуху"),
         TypeConverter(typeof (AirCorrectModeTypeConverter)), PropertyOrder(4)]
        public AirCorrectMode AirCorrectionMode
        {
            // Uses the full AirCorrectModeTypeConverter, so every air-correction mode is offered
            // here.
            get { return m_options.AirCorrectionMode; }
            set { m_options.AirCorrectionMode = value; }
        }

        /// <summary>
        /// Указывать ли значение AirCorrectionMode?
        /// </summary>
        public bool ShouldSerializeAirCorrectionMode()
        {
            return m_options.AirCorrectionMode != m_refoptions.AirCorrectionMode;
        }

        /// <summary>
        /// Выполнять ли контроль точности хроматографа?
        /// </summary>
        [Category(CategoryMI), DisplayName("Выполнить контроль точности"),
         Description("Выполнить контроль точности"),
         TypeConverter(typeof (TypeConverterBoolean))]
        [PropertyOrder(4)]
        public bool DoControlAccuracy
        {
            // This property shares PropertyOrder(4) with AirCorrectionMode.
            get { return m_options.DoControlAccuracy; }
            set { m_options.DoControlAccuracy = value; }
        }

        /// <summary>
        /// Указывать ли значение DoControlAccuracy?
        /// </summary>
        public bool ShouldSerializeDoControlAccuracy()
        {
            return m_options.DoControlAccuracy != m_refoptions.DoControlAccuracy;
        }

        /// <summary>
        /// Хроматограммы для контроля градуировочной зависимостри
        /// </summary>
        [InjectionSelectOptions(Minimum = 3, Maximum = Int32.MaxValue, Hint = 3)]
        [Category(CategoryMI), DisplayName("Хроматограммы контроля град. зависимостри"),
         Description("Хроматограммы для контроля градуировочной зависимостри"),
         Editor(typeof (InjectionSelector), typeof (UITypeEditor)),
         TypeConverter(typeof (InjectionConverter)), PropertyOrder(5)]
        public string GradControlChromatograms
        {
            // The selector is set up with a minimum of 3 and a hint of 3, matching the count rule
            // in MI_Settings.GetErrorDescription. That rule also lets an empty selection through.
            get { return m_options.GradControlChromatograms; }
            // Writing goes through the MI_Settings setter, so GradControlChromatogramsId is
            // rebuilt on every grid edit of this value.
            set { m_options.GradControlChromatograms = value; }
        }

        /// <summary>
        /// Указывать ли значение GradControlChromatograms?
        /// </summary>
        public bool ShouldSerializeGradControlChromatograms()
        {
            // Compares the raw strings, so the same ids written in a different order or with
            // different separators count as a change.
            return m_options.GradControlChromatograms != m_refoptions.GradControlChromatograms;
        }

        /// <summary>
        /// Температура измерений для расчёта ФХП
        /// </summary>
        [Category(CategoryMI), DisplayName("Температура измерений для расчёта ФХП"),
         Description("Температура измерений для расчёта ФХП"),
         TypeConverter(typeof (TemperatureTokenLimitedTypeConverter2)), PropertyOrder(6)]
        public TemperatureToken TemperatureFHP
        {
            // Uses TemperatureTokenLimitedTypeConverter2, a different converter from the one on
            // the measurement temperature above.
            get { return m_options.TemperatureFHP; }
            set { m_options.TemperatureFHP = value; }
        }

        /// <summary>
        /// Указывать ли значение TemperatureFHP?
        /// </summary>
        public bool ShouldSerializeTemperatureFHP()
        {
            return m_options.TemperatureFHP != m_refoptions.TemperatureFHP;
        }

        /// <summary>
        /// Учитывать ли при расчёте ФХП компоненты менее 0,005 мол %?
        /// </summary>
        [Category(CategoryMI), DisplayName("Учитывать при расчёте ФХП компоненты менее 0,005 мол %"),
         Description("Учитывать при расчёте ФХП компоненты менее 0,005 мол %"),
         TypeConverter(typeof (TypeConverterBoolean))]
        [PropertyOrder(7)]
        public bool CalcLess005
        {
            get { return m_options.CalcLess005; }
            set { m_options.CalcLess005 = value; }
        }

        /// <summary>
        /// Указывать ли значение CalcLess005?
        /// </summary>
        public bool ShouldSerializeCalcLess005()
        {
            return m_options.CalcLess005 != m_refoptions.CalcLess005;
        }

        /// <summary>
        /// Если значение параметра выходит за пределы ДИ НД
        /// </summary>
        [Category(CategoryMI), DisplayName("Неопределённость концентрации вне ДИ НД"),
         Description("Неопределённость концентрации вне ДИ НД"),
         TypeConverter(typeof (UndefinesFHPTypeConverter)), PropertyOrder(7)]
        public UndefinesFHP UndefinesFHP
        {
            // CalcLess005, UndefinesFHP and DoCalcIso6976 all carry PropertyOrder(7).
            get { return m_options.UndefinesFHP; }
            set { m_options.UndefinesFHP = value; }
        }

        /// <summary>
        /// Указывать ли значение UndefinesFHP?
        /// </summary>
        public bool ShouldSerializeUndefinesFHP()
        {
            return m_options.UndefinesFHP != m_refoptions.UndefinesFHP;
        }


        /// <summary>
        /// Вывод расчёта ФХП по ИСО 6976, ГОСТ31369
        /// </summary>
        [Category(CategoryMI), DisplayName("Вывод расчёта ФХП по ИСО 6976, ГОСТ31369"),
         Description("Вывод расчёта ФХП по ИСО 6976, ГОСТ31369"),
         TypeConverter(typeof (TypeConverterBoolean))]
        [PropertyOrder(7)]
        public bool DoCalcIso6976
        {
            get { return m_options.DoCalcIso6976; }
            set { m_options.DoCalcIso6976 = value; }
        }

        /// <summary>
        /// Указывать ли значение DoCalcIso6976?
        /// </summary>
        public bool ShouldSerializeDoCalcIso6976()
        {
            return m_options.DoCalcIso6976 != m_refoptions.DoCalcIso6976;
        }


        /// <summary>
        /// Вывод энергопоказателей ФХП в кал
        /// </summary>
        [Category(CategoryMI), DisplayName("Вывод энергопоказателей ФХП в кал"),
         Description("Вывод энергопоказателей ФХП в кал"),
         TypeConverter(typeof (TypeConverterBoolean))]
        [PropertyOrder(8)]
        public bool InKKAL
        {
            // Only toggles the flag. The unit switch itself is applied by whatever reads InKKAL
            // from the settings.
            get { return m_options.InKKAL; }
            set { m_options.InKKAL = value; }
        }

        /// <summary>
        /// Указывать ли значение InKKAL?
        /// </summary>
        public bool ShouldSerializeInKKAL()
        {
            return m_options.InKKAL != m_refoptions.InKKAL;
        }

        /// <summary>
        /// Расчёт С5+высшие?
        /// </summary>
        [Category(CategoryMI), DisplayName("Расчёт С5+высшие"),
         Description("Расчёт С5+высшие"),
         TypeConverter(typeof (TypeConverterBoolean))]
        [PropertyOrder(9)]
        public bool C5High
        {
            get { return m_options.C5High; }
            set { m_options.C5High = value; }
        }

        /// <summary>
        /// Указывать ли значение C5High?
        /// </summary>
        public bool ShouldSerializeC5High()
        {
            return m_options.C5High != m_refoptions.C5High;
        }

        /// <summary>
        /// Расчёт C6+высшие?
        /// </summary>
        [Category(CategoryMI), DisplayName("Расчёт С6+высшие"),
         Description("Расчёт С6+высшие"),
         TypeConverter(typeof (TypeConverterBoolean))]
        [PropertyOrder(10)]
        public bool C6High
        {
            get { return m_options.C6High; }
            set { m_options.C6High = value; }
        }

        /// <summary>
        /// Указывать ли значение C6High?
        /// </summary>
        public bool ShouldSerializeC6High()
        {
            return m_options.C6High != m_refoptions.C6High;
        }

        #endregion

        #region ОСТ 153-39.2-028-2002

        /// <summary>
        /// Температура измерений
        /// </summary>
        [Category(OST), DisplayName("Температура измерений"), Description("Значение температуры измерений"),
         TypeConverter(typeof (TemperatureTokenLimitedTypeConverter)), PropertyOrder(1)]
        public TemperatureToken TemperatureOST
        {
            // The ОСТ group has its own measurement temperature, separate from
            // TemperatureTokenMeasure and TemperatureFHP. It uses the same limited converter as
            // TemperatureTokenMeasure.
            get { return m_options.TemperatureOST; }
            set { m_options.TemperatureOST = value; }
        }

        /// <summary>
        /// Указывать ли значение TemperatureOST?
        /// </summary>
        public bool ShouldSerializeTemperatureOST()
        {
            return m_options.TemperatureOST != m_refoptions.TemperatureOST;
        }

        /// <summary>
        /// Расчёт C3+высшие?
        /// </summary>
        [Category(OST), DisplayName("Расчёт C3+высшие"), Description("Расчёт C3+высшие"),
         TypeConverter(typeof (TypeConverterBoolean))]
        [PropertyOrder(2)]
        public bool OST_C3High
        {
            // Clearing both OST_C3High and OST_C5High makes MI_Settings.DoOstCalc false.
            get { return m_options.OST_C3High; }
            set { m_options.OST_C3High = value; }
        }

        /// <summary>
        /// Указывать ли значение OST_C3High?
        /// </summary>
        public bool ShouldSerializeOST_C3High()
        {
            return m_options.OST_C3High != m_refoptions.OST_C3High;
        }

        /// <summary>
        /// Расчёт C5+высшие?
        /// </summary>
        [Category(OST), DisplayName("Расчёт C5+высшие"), Description("Расчёт C5+высшие"),
         TypeConverter(typeof (TypeConverterBoolean))]
        [PropertyOrder(3)]
        public bool OST_C5High
        {
            get { return m_options.OST_C5High; }
            set { m_options.OST_C5High = value; }
        }

        /// <summary>
        /// Указывать ли значение OST_C5High?
        /// </summary>
        public bool ShouldSerializeOST_C5High()
        {
            return m_options.OST_C5High != m_refoptions.OST_C5High;
        }

        #endregion
    }

    #region Конвертер пределов действия ОСКО
    /// <summary>
    /// Three display texts for the ОСКО range. Only the texts are given here, and pairing each text
    /// with an OSKORange value is left to EnumConverterTemplate.
    /// </summary>
    public class OSKORangeTypeConverter : EnumConverterTemplate<OSKORange>
    {
        protected override string[] GetItemNames()
        {
            return new string[]
            {
                "От нижней границы ДИ НД",
                "До верхней границы ДИ НД",
                "Внутри границ ДИ НД",
            };
        }
    }
    #endregion

    #region Неопределённость при расчёте ФХП
    /// <summary>
    /// Four display texts for the UndefinesFHP choices. As above, pairing them with enum values is
    /// handled by EnumConverterTemplate.
    /// </summary>
    public class UndefinesFHPTypeConverter : EnumConverterTemplate<UndefinesFHP>
    {
        protected override string[] GetItemNames()
        {
            return new string[]
            {
                "0",
                "NaN (не вычисляется)",
                "Аппроксимация",
                "По ближайшей граничной концентрации",
            };
        }
    }
    #endregion

    /// <summary>
    /// Narrows the standard values to a two-item list instead of every AirCorrectMode.
    /// </summary>
    public class AirCorrectModeLimitedTypeConverter : AirCorrectModeTypeConverter
    {
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Index 0 is never assigned, so it holds default(AirCorrectMode), the enum value 0.
            // Only index 1 is set explicitly.
            AirCorrectMode[] mode = new AirCorrectMode[2];
            mode[1] = AirCorrectMode.ByNormalOxygen;
            return new StandardValuesCollection(mode);
        }
    }
}
