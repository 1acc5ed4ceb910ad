/*
 * Stores and presents the options of the GOST R 53367 calibration check.
 * Gost_P53367_GradCheck_Settings is the serializable options object, with default pressure and
 * temperature, a copy constructor and a check that exactly one chromatogram is selected.
 * Gost_P53367_GradCheck_SettingsPresenter shows the same options in a property grid. It reads and
 * writes the wrapped m_options and compares them with m_refoptions to decide which values count as
 * changed.
 */
using System;
using System.ComponentModel;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;
using Rennodex.NaturalGas.UI.Design;


namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    [Serializable]
    public class Gost_P53367_GradCheck_Settings : BaseSettings
    {
        /// <summary>
        /// Pressure limits in kPa that the presenter hands to Helper.MakeInRange; the Pressure
        /// property of the settings object itself does not clamp.
        /// </summary>
        public const double MaxPressure = 1000000.0;
        public const double MinPressure = 0.0;
        /// <summary>
        /// Defaults applied by the CalculationSetupData constructor.
        /// </summary>
        protected const double DefPressure = 101.325;
        protected const TemperatureToken DefTemperature = TemperatureToken.C20;

        bool HaveAnalysComponent(Injection injection)
        {
            foreach (Injection.Component component in injection.Components)
            {
                if (!ReferenceEquals(GOST_P_53367_2009.Dictionary[component.Name], null))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when there is nothing to object to, including when no setup result exists
        /// yet. Otherwise it returns a message asking for a chromatogram when none is used, or one
        /// saying the check runs on a single chromatogram when more than one is. Only exactly one
        /// used injection passes.
        /// </summary>
        public override string GetErrorDescription(CalculationSetupData csdata, CalculationDescription dcdesc)
        {
            //grad check
            CalculationData setupdata = csdata.SetupResult;
            if (ReferenceEquals(setupdata, null))
                return null;
            if (setupdata.InjectionsUsed.Count == 0)
                return string.Format("Для выполнения контроля градуировки необхидима выбрать хроматограмму");
            if (setupdata.InjectionsUsed.Count > 1)
                return string.Format("Контроль градуировки выполняется по одной хроматограмме");
            return null;
        }

        /// <summary>
        /// Path of the reference data set file, chosen in the presenter through
        /// ReferenceSetSelector.
        /// </summary>
        public string ReferenceSetPath { get; set; }

        /// <summary>
        /// Units of the input concentrations.
        /// </summary>
        public ConcentracionUnit ConcentracionUnit { get; set; }

        /// <summary>
        /// Pressure in kPa for the reference concentration calculation; limited only when set
        /// through the presenter.
        /// </summary>
        public double Pressure { get; set; }

        public TemperatureToken Temperature { get; set; }
        
        /// <summary>
        /// When true, responses of different levels are averaged for the regression, as the
        /// presenter's display text states.
        /// </summary>
        public bool IsMidleResponce { get; set; }

        /// <summary>
        /// Only Pressure and Temperature get explicit defaults; the other properties keep their
        /// type defaults, such as a null ReferenceSetPath and a false IsMidleResponce.
        /// </summary>
        public Gost_P53367_GradCheck_Settings(CalculationSetupData sdata)
            : base(sdata)
        {
            Pressure = DefPressure;
            Temperature = DefTemperature;
        }

        /// <summary>
        /// The copy constructor carries over all properties declared here.
        /// </summary>
        public Gost_P53367_GradCheck_Settings(Gost_P53367_GradCheck_Settings checkSettings)
            : base(checkSettings)
        {
            ReferenceSetPath = checkSettings.ReferenceSetPath;
            ConcentracionUnit = checkSettings.ConcentracionUnit;
            Pressure = checkSettings.Pressure;
            Temperature = checkSettings.Temperature;
            IsMidleResponce = checkSettings.IsMidleResponce;
        }

        /// <summary>
        /// Summarises only IsMidleResponce, as an "average: yes/no" text.
        /// </summary>
        public override string ToString()
        {
            return ("Усреднять :" + (IsMidleResponce ? "Да" : "Нет"));
        }
    }

    /// <summary>
    /// The ExpandedCategory text must match CategoryGostP53367GradCheck, the category every
    /// property below is placed in.
    /// </summary>
    [ExpandedCategory("3. Контроль градуировки по ГОСТ Р 53367")]
    [TypeConverter(typeof(SortableTypeConverter))]
    public class Gost_P53367_GradCheck_SettingsPresenter : BaseSettingsPresenter<Gost_P53367_GradCheck_Settings>
    {

        /// <summary>
        /// Category name shared by all properties of this presenter.
        /// </summary>
        protected const string CategoryGostP53367GradCheck = "3. Контроль градуировки по ГОСТ Р 53367";

        public Gost_P53367_GradCheck_SettingsPresenter(Gost_P53367_GradCheck_Settings options, CalculationSetupData csdata)
            : base(options, csdata)
        {
        }

        /// <summary>
        /// Shown through ReferenceSetPathConverter and edited with ReferenceSetSelector; the value
        /// goes straight into the options object.
        /// </summary>
        [Category(CategoryGostP53367GradCheck)]
        [PropertyOrder(1)]
        [DisplayName("Набор справочных данных")]
        [Description("Путь к файлу с набором справочных данных")]
        [TypeConverter(typeof(ReferenceSetPathConverter))]
        [Editor(typeof(ReferenceSetSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public string ReferenceSetPath
        {
            get
            {
                return m_options.ReferenceSetPath;
            }
            set
            {
                m_options.ReferenceSetPath = value;
            }
        }

        /// <summary>
        /// Following the ShouldSerialize naming convention, the grid treats the path as changed,
        /// and worth serializing, only when it differs from the reference options. The other
        /// ShouldSerialize methods below do the same for their properties.
        /// </summary>
        public bool ShouldSerializeReferenceSetPath() { return m_options.ReferenceSetPath != m_refoptions.ReferenceSetPath; }

        [PropertyOrder(2)]
        [Category(CategoryGostP53367GradCheck)]
        [DisplayName("Единицы концентрации")]
        [Description("Единицы концентрации входных данных")]
        [TypeConverter(typeof(ConcentracionUnitTypeConverter))]
        public ConcentracionUnit ConcentracionUnit
        {
            get
            {
                return m_options.ConcentracionUnit;
            }
            set
            {
                m_options.ConcentracionUnit = value;
            }
        }

        public bool ShouldSerializeConcentracionUnit() { return m_options.ConcentracionUnit != m_refoptions.ConcentracionUnit; }

        [Category(CategoryGostP53367GradCheck)]
        [Description("Давление расчёта концентрации ГСО, кПа")]
        [PropertyOrder(3)]
        [DisplayName("Давление расчёта концентрации ГСО, кПа")]
        public double Pressure
        {
            get
            {
                return m_options.Pressure;
            }
            set
            {
                // The value passes through Helper.MakeInRange with MaxPressure and MinPressure
                // before it is stored, so the grid cannot write a pressure outside what that
                // helper allows.
                m_options.Pressure = Helper.MakeInRange(value, Gost_P53367_GradCheck_Settings.MaxPressure, Gost_P53367_GradCheck_Settings.MinPressure);
            }
        }

        public bool ShouldSerializePressure() { return m_options.Pressure != m_refoptions.Pressure; }

        /// <summary>
        /// Shown with TemperatureTokenTypeConverter; the token is stored unchanged.
        /// </summary>
        [PropertyOrder(4)]
        [Category(CategoryGostP53367GradCheck)]
        [DisplayName("Температура расчёта концентрации ГСО, °С")]
        [Description("Температура расчёта концентрации ГСО, °С")]
        [TypeConverter(typeof(TemperatureTokenTypeConverter))]
        public TemperatureToken Temperature
        {
            get
            {
                return m_options.Temperature;
            }
            set
            {
                m_options.Temperature = value;
            }
        }

        public bool ShouldSerializeTemperature() { return m_options.Temperature != m_refoptions.Temperature; }

        /// <summary>
        /// Shown through TypeConverterBoolean rather than the default bool converter.
        /// </summary>
        [TypeConverter(typeof(TypeConverterBoolean))]
        [Category(CategoryGostP53367GradCheck)]
        [PropertyOrder(5)]
        [DisplayName("Усреднять отклики разных уровней для регрессии")]
        [Description("Усреднять отклики разных уровней для регрессии")]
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

        public bool ShouldSerializeIsMidleResponce() { return m_options.IsMidleResponce != m_refoptions.IsMidleResponce; }

    }

}
