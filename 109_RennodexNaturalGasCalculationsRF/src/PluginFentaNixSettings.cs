/*
 * Builds the settings chain for the full calculation in three levels: ISO 6976 temperatures on top
 * of the reference-set path, then the OST measurement temperature and C3+/C5+ switches, then the
 * remaining calculation switches, report template and sample number. Each level has two
 * constructors. The setup constructor fills that level's defaults, and the copy constructor copies
 * that level's own fields and passes the rest to its base. A copy made from PluginFentaNixSettings
 * therefore carries every level. The two abstract levels have only protected constructors, so they
 * exist only as part of a derived instance.
 */
using System;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
    [Serializable()]
    public abstract class PluginFentaNixIso6968Settings : PluginFentaNixGradCheckSettings
    {
        protected PluginFentaNixIso6968Settings(CalculationSetupData sdata)
            : base(sdata)
        {
            // The defaults are the tokens C20 for combustion and C00 for measurement; the copy
            // constructor below replaces both with the source's values.
            TemperatureTokenBurn = TemperatureToken.C20;
            TemperatureTokenMeasure = TemperatureToken.C00;
        }

        protected PluginFentaNixIso6968Settings(PluginFentaNixIso6968Settings other) : base(other)
        {
            // Both tokens are value copies, so later edits to the copy don't reach the source.
            TemperatureTokenBurn = other.TemperatureTokenBurn;
            TemperatureTokenMeasure = other.TemperatureTokenMeasure;
        }

        public TemperatureToken TemperatureTokenBurn
        {
            get;
            set;
        }

        public TemperatureToken TemperatureTokenMeasure
        {
            get;
            set;
        }
    }

    [Serializable()]
    public abstract class PluginFentaNixOstSettings : PluginFentaNixIso6968Settings
    {
        protected PluginFentaNixOstSettings(CalculationSetupData sdata)
            : base(sdata)
        {
            // Both OST partial calculations start enabled, so NeedCalcOst is true on a fresh
            // instance until the user clears both.
            TemperatureTokenMeasureOst = TemperatureToken.C00;
            DoCalcC3Hi = true;
            DoCalcC5Hi = true;
        }

        protected PluginFentaNixOstSettings(PluginFentaNixOstSettings other) : base(other)
        {
            TemperatureTokenMeasureOst = other.TemperatureTokenMeasureOst;
            DoCalcC3Hi = other.DoCalcC3Hi;
            DoCalcC5Hi = other.DoCalcC5Hi;
        }

        public TemperatureToken TemperatureTokenMeasureOst { get; set; }
        public Boolean DoCalcC3Hi { get; set; }
        public Boolean DoCalcC5Hi { get; set; }

        /// <summary>
        /// Признак необходимости расчёта: DoCalcC3Hi или DoCalcC5Hi
        /// </summary>
        public Boolean NeedCalcOst
        {
            // Computed on each read rather than stored. It is false only when both flags are off,
            // for example DoCalcC3Hi false and DoCalcC5Hi true gives true.
            get { return DoCalcC3Hi || DoCalcC5Hi; }
        }
    }

    /// <summary>
    /// Сущность, хранящая настройки для плагина.
    /// </summary>
    [Serializable()]
    public class PluginFentaNixSettings : PluginFentaNixOstSettings
    {
        /// <summary>
        /// Performs the same check as the calibration-check settings: null when SetupResult is
        /// missing, the message only when InjectionsUsed is empty.
        /// </summary>
        public override String GetErrorDescription(CalculationSetupData csdata, CalculationDescription dcdesc)
        {
            CalculationData ci = csdata.SetupResult;
            if (ReferenceEquals(ci, null))
                return null;
            if (ci.InjectionsUsed.Count == 0)
                return String.Format("Для выполнения расчета необходима как минимум одна хроматограмма, а лучше 3");
            return null;
        }

        public PluginFentaNixSettings(CalculationSetupData data)
            : base(data)
        {
            // The base constructor has already set this to null, so the assignment leaves the
            // value unchanged.
            ReferenceSetPath = null;
            // Defaults for a new calculation: group summation and the ISO 6976 calculation on,
            // signal/noise and peak resolution off, air correction NoAirSeparate.
            DoGroupSummation = true;
            AirCorrectionMode = AirCorrectMode.NoAirSeparate;
            DoCalcIso6976 = true;
            DoCalcSignalNoise = false;
            // Null here means no blank-run chromatogram is chosen; the presenter's injection
            // selector writes the chosen one into this string.
            ZeroChrom = null;
            DoCalcResolution = false;
        }

        /// <summary>
        /// ReferenceSetPath, the temperatures and the OST flags are copied by the base
        /// constructors; the rest, ReportTemplate and ProbeNumber included, are copied here.
        /// </summary>
        public PluginFentaNixSettings(PluginFentaNixSettings settings)
            : base(settings)
        {
            AirCorrectionMode = settings.AirCorrectionMode;
            DoCalcIso6976 = settings.DoCalcIso6976;
            DoCalcSignalNoise = settings.DoCalcSignalNoise;
            // Strings are immutable in .NET, so sharing ZeroChrom and ProbeNumber with the source
            // can't let an edit on one copy change the other.
            ZeroChrom = settings.ZeroChrom;
            DoCalcResolution = settings.DoCalcResolution;
            DoGroupSummation = settings.DoGroupSummation;
            ReportTemplate = settings.ReportTemplate;
            ProbeNumber = settings.ProbeNumber;
        }

        public Boolean DoGroupSummation { get; set; }
        public AirCorrectMode AirCorrectionMode { get; set; }
        public Boolean DoCalcIso6976 { get; set; }
        public Boolean DoCalcSignalNoise { get; set; }
        public String ZeroChrom { get; set; }
        public Boolean DoCalcResolution { get; set; }
        /// <summary>
        /// ReportTemplate and ProbeNumber are not set by the setup constructor, so a new instance
        /// starts with the enum's default and a null sample number.
        /// </summary>
        public ReportTemplate ReportTemplate { get; set; }
        public String ProbeNumber { get; set; }
    }
}
