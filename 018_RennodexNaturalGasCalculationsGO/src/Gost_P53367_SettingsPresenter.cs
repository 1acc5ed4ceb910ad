/*
 * Exposes the sulfur-compound calculation settings to a property grid. Each property reads and
 * writes straight through to the wrapped options object, and attributes supply the caption,
 * description, category, display order, editor and converter. Every property has a ShouldSerialize
 * method that compares the current options with the reference options, following the
 * component-model convention for reporting whether a value differs from its default. Pressure is
 * the only setter that does not store the value exactly as given.
 */
using System.ComponentModel;
using System.Drawing.Design;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;
using Rennodex.NaturalGas.UI.Design;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    /// <summary>
    /// The category constant given here must match the one on each property for the properties to
    /// be grouped under it.
    /// </summary>
    [ExpandedCategory(CategoryGostP53367)]
    [TypeConverter(typeof(SortableTypeConverter))]
    public class Gost_P53367_SettingsPresenter : BaseSettingsPresenter<Gost_P53367_Settings>
    {
        #region Category

        /// <summary>
        /// Russian caption of the settings category. Each property refers to it by name.
        /// </summary>
        protected const string CategoryGostP53367 = "3. Определение серосодержащих по ГОСТ Р 53367";

        /// <summary>
        /// Both arguments go to the base class, which provides the m_options and m_refoptions used
        /// by every property below.
        /// </summary>
        public Gost_P53367_SettingsPresenter(Gost_P53367_Settings options, CalculationSetupData csdata) : base(options, csdata) { }

        #endregion Category

        #region Properties

        #region ReferenceSetPath



        /// <summary>
        /// Stored as a plain string path. The editor and converter handle choosing the file and
        /// showing the path.
        /// </summary>
        [Editor(typeof(ReferenceSetSelector), typeof(UITypeEditor))]
        [DisplayName(@"Набор справочных данных")]
        [TypeConverter(typeof(ReferenceSetPathConverter))]
        [Category(CategoryGostP53367)]
        [PropertyOrder(1)]
        [Description(@"Путь к файлу с набором справочных данных")]
        public string ReferenceSetPath
        {
            get
            {
                return m_options.ReferenceSetPath;
            }
            set { m_options.ReferenceSetPath = value; }
        }

        /// <summary>
        /// String != compares by value, so a null path and an empty path count as different.
        /// </summary>
        public bool ShouldSerializeReferenceSetPath()
        {
            return m_options.ReferenceSetPath != m_refoptions.ReferenceSetPath;
        }

        #endregion

        #region ConcentracionUnit

        /// <summary>
        /// The converter shows the enum's only member under its unit name instead of the
        /// identifier.
        /// </summary>
        [TypeConverter(typeof(ConcentracionUnitTypeConverter))]
        [Category(CategoryGostP53367)]
        [PropertyOrder(2)]
        [DisplayName("Единицы концентрации")]
        [Description(@"Единицы концентрации входных данных")]
        public ConcentracionUnit ConcentracionUnit
        {
            get { return m_options.ConcentracionUnit; }
            set { m_options.ConcentracionUnit = value; }
        }

        /// <summary>
        /// Compares the enum values. With a single member, this is false unless a value outside the
        /// declared members was stored.
        /// </summary>
        public bool ShouldSerializeConcentracionUnit()
        {
            return !m_options.ConcentracionUnit.Equals(m_refoptions.ConcentracionUnit);
        }

        #endregion 

        #region Pressure

        /// <summary>
        /// Pressure in kPa, used when the concentrations of the reference gas mixture are
        /// calculated.
        /// </summary>
        [DisplayName(@"Давление расчёта концентрации ГСО, кПа")]
        [Description(@"Давление расчёта концентрации ГСО, кПа")]
        [PropertyOrder(3)]
        [Category(CategoryGostP53367)]
        public double Pressure
        {
            get { return m_options.Pressure; }
            // The incoming value passes through MakeInRange with bounds 1000000 and 0 before it is
            // stored.
            set { m_options.Pressure = value.MakeInRange(1000000, 0); }
        }

        public bool ShouldSerializePressure()
        {
            // Double.Equals treats NaN as equal to NaN, unlike ==, so two NaN pressures are not
            // reported as changed.
            return !m_options.Pressure.Equals(m_refoptions.Pressure);
        }

        #endregion

        #region Temperature

        /// <summary>
        /// Held as a TemperatureToken rather than a double. The converter handles conversion to and
        /// from text.
        /// </summary>
        [Category(CategoryGostP53367)]
        [DisplayName(@"Температура расчёта концентрации ГСО, °С")]
        [Description(@"Температура расчёта концентрации ГСО, °С")]
        [TypeConverter(typeof(TemperatureTokenTypeConverter))]
        [PropertyOrder(4)]
        public TemperatureToken Temperature
        {
            get { return m_options.Temperature; }
            set { m_options.Temperature = value; }
        }

        public bool ShouldSerializeTemperature()
        {
            // Relies on TemperatureToken's own Equals to decide whether the temperature differs
            // from the reference.
            return !m_options.Temperature.Equals(m_refoptions.Temperature);
        }

        #endregion

        #region IsNeedCalcAccuracy

        /// <summary>
        /// One of four boolean switches, orders 5 to 8, that turn optional checks and calculations
        /// on or off.
        /// </summary>
        [DisplayName(@"Выполнить контроль точности")]
        [Category(CategoryGostP53367)]
        [TypeConverter(typeof(TypeConverterBoolean))]
        [PropertyOrder(5)]
        [Description(@"Выполнить контроль точности")]
        public bool IsNeedCalcAccuracy
        {
            get { return m_options.IsNeedCalcAccuracy; }
            set { m_options.IsNeedCalcAccuracy = value; }
        }

        public bool ShouldSerializeIsNeedCalcAccuracy()
        {
            return !m_options.IsNeedCalcAccuracy.Equals(m_refoptions.IsNeedCalcAccuracy);
        }

        #endregion

        #region IsNeedCalcTry

        /// <summary>
        /// Switches the correctness check on or off.
        /// </summary>
        [Description(@"Выполнить контроль правильности")]
        [TypeConverter(typeof(TypeConverterBoolean))]
        [PropertyOrder(6)]
        [DisplayName(@"Выполнить контроль правильности")]
        [Category(CategoryGostP53367)]
        public bool IsNeedCalcTry
        {
            get { return m_options.IsNeedCalcTry; }
            set { m_options.IsNeedCalcTry = value; }
        }

        public bool ShouldSerializeIsNeedCalcTry()
        {
            return !m_options.IsNeedCalcTry.Equals(m_refoptions.IsNeedCalcTry);
        }

        #endregion

        #region IsNeedCalcLimit

        /// <summary>
        /// Switches the detection-limit calculation on or off.
        /// </summary>
        [Category(CategoryGostP53367)]
        [DisplayName(@"Рассчитать предел детектирования")]
        [Description(@"Рассчитать предел детектирования")]
        [TypeConverter(typeof(TypeConverterBoolean))]
        [PropertyOrder(7)]
        public bool IsNeedCalcLimit
        {
            get { return m_options.IsNeedCalcLimit; }
            set { m_options.IsNeedCalcLimit = value; }
        }

        public bool ShouldSerializeIsNeedCalcLimit()
        {
            return !m_options.IsNeedCalcLimit.Equals(m_refoptions.IsNeedCalcLimit);
        }

        #endregion

        #region IsNeedCalcResolution

        /// <summary>
        /// Switches the calculation of resolution between neighbouring peaks on or off.
        /// </summary>
        [Category(CategoryGostP53367)]
        [TypeConverter(typeof(TypeConverterBoolean))]
        [PropertyOrder(8)]
        [DisplayName(@"Рассчитать разрешение соседних пиков")]
        [Description(@"Рассчитать разрешение соседних пиков")]
        public bool IsNeedCalcResolution
        {
            get { return m_options.IsNeedCalcResolution; }
            set { m_options.IsNeedCalcResolution = value; }
        }

        public bool ShouldSerializeIsNeedCalcResolution()
        {
            return !m_options.IsNeedCalcResolution.Equals(m_refoptions.IsNeedCalcResolution);
        }

        #endregion

        #region IsMidleResponce

        /// <summary>
        /// Uses order 5, the same value as IsNeedCalcAccuracy, although its region follows the
        /// order-8 property.
        /// </summary>
        [PropertyOrder(5)]
        [Category(CategoryGostP53367)]
        [DisplayName("Усреднять отклики разных уровней для регрессии")]
        [Description("Усреднять отклики разных уровней для регрессии")]
        [TypeConverter(typeof(TypeConverterBoolean))]
        public bool IsMidleResponce
        {
            get
            {
                return m_options.IsMidleResponce;
            }
            set
            {
                m_options.IsMidleResponce = value;
            }
        }

        /// <summary>
        /// Reports a difference only when the flag differs from the reference options.
        /// </summary>
        public bool ShouldSerializeIsMidleResponce()
        {
            return !m_options.IsMidleResponce.Equals(m_refoptions.IsMidleResponce);
        }

        #endregion IsMidleResponce

        #region ZeroChrom

        /// <summary>
        /// Names the selector by its full namespace so that the one from GOST31371P1_2 is used,
        /// since several UI design namespaces are imported.
        /// </summary>
        [PropertyOrder(9)]
        [Editor(typeof(Calculations.GOST31371P1_2.UI.Design.InjectionSelector), typeof(UITypeEditor))]
        [DisplayName(@"Хроматограмма холостого анализа")]
        [Description(@"Хроматограмма холостого анализа")]
        [Category(CategoryGostP53367)]
        [InjectionSelectOptions(Minimum = 0, Maximum = 1, Hint = 1)]
        [TypeConverter(typeof(InjectionConverter))]
        public string ZeroChrom
        {
            get
            {
                return m_options.ZeroChrom;
            }
            set
            {
                m_options.ZeroChrom = value;
            }
        }

        /// <summary>
        /// Plain string comparison. An unset value and an empty value are reported as different.
        /// </summary>
        public bool ShouldSerializeZeroChrom()
        {
            return m_options.ZeroChrom != m_refoptions.ZeroChrom;
        }

        #endregion ZeroChrom

        #endregion Properties
    }
}
