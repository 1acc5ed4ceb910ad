/*
 * Base settings for the calibration-check calculation: a reference-data file path plus a rule that
 * at least one chromatogram must be used. MI_Settings builds on this class.
 */
using System;
using System.Drawing.Design;
using Rennodex.NaturalGas.Calculations;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.UI.Design;

namespace MI_01.Calc.GradCheck
{
    [Serializable()]
    public class MI_GradCheck_Settings : BaseSettings
    {
        /// <summary>
        ///	Описание ошибки, если есть
        /// </summary>
        public override string GetErrorDescription(CalculationSetupData csdata,CalculationDescription dcdesc)
        {
            CalculationData cd = csdata.SetupResult;
            if (cd == null) return null;
            // Only an empty selection blocks the run; one or two chromatograms pass here.
            if (cd.InjectionsUsed.Count == 0) return $"Для выполнения расчета необходима как минимум одна хроматограмма, а лучше 3";

            return null;
        }

        public MI_GradCheck_Settings(CalculationSetupData data) : base(data)
        {
            // New settings start with no reference set chosen.
            this.ReferenceSetPath = null;
        }

        /// <summary>
        /// The copy constructor carries the path across after the base copy runs.
        /// </summary>
        public MI_GradCheck_Settings(MI_GradCheck_Settings settings) : base(settings) { ReferenceSetPath = settings.ReferenceSetPath; }

        public String ReferenceSetPath { get; set; }
    }
}
