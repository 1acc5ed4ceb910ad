/*
 * Holds the reference-set path for a calibration-check calculation and reports an error when the
 * setup uses no chromatograms. The copy constructor carries the path over, and the setup
 * constructor starts it as null.
 */
using System;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Plugins.Base;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
    /// <summary>
    /// Сущность, хранящая настройки для плагина.
    /// </summary>
    [Serializable()]
    public class PluginFentaNixGradCheckSettings : BaseSettings
    {
        /// <summary>
        /// Null means no error. It returns null when SetupResult is missing or at least one
        /// injection is used. Only an empty InjectionsUsed list gives the message: 0 injections
        /// produce the text, while 1 or 3 give null.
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

        public PluginFentaNixGradCheckSettings(CalculationSetupData data)
            : base(data)
        {
            ReferenceSetPath = null;
        }

        public PluginFentaNixGradCheckSettings(PluginFentaNixGradCheckSettings settings)
            : base(settings)
        {
            ReferenceSetPath = settings.ReferenceSetPath;
        }

        public String ReferenceSetPath { get; set; }
    }
}
