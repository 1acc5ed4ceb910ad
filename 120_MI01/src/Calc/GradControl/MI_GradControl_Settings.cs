/*
 * Calibration control settings, reusing the calibration check settings and adding a check on how
 * many chromatograms are chosen.
 */
using System;
using System.Xml.Serialization;
using MI_01.Calc.GradCheck;
using Rennodex.NaturalGas.Calculations;

namespace MI_01.Calc.GradControl
{
	/// <summary>
	/// Настройки расчета
	/// </summary>
	[Serializable]
	public class MI_GradControl_Settings : MI_GradCheck_Settings
	{
		public MI_GradControl_Settings(CalculationSetupData data) : base(data) { }
		public MI_GradControl_Settings(MI_GradControl_Settings settings) : base(settings) { }
		public MI_GradControl_Settings(MI_GradCheck_Settings settings) : base(settings) { }

		public override string GetErrorDescription(CalculationSetupData csdata, CalculationDescription dcdesc)
		{
			CalculationData cdata = csdata.SetupResult;
			// Null means no error: nothing is reported when there is no setup result yet, or when
			// three or more injections are used.
			if (ReferenceEquals(cdata, null)) return null;
			if (cdata.InjectionsUsed.Count < 3) return string.Format(@"Необходимо выбрать не менее трёх хроматограмм");
			return null;
		}
	}
}
