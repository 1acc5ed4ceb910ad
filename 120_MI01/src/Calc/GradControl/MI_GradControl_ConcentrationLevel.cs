/*
 * Checks one concentration level of a component against norms derived from the reference
 * dictionary's standard deviation for that concentration.
 */
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;
using System;
using Rennodex.IO.ProjectAccess;
using static Rennodex.IO.ProjectAccess.Injection;

namespace MI_01.Calc.GradControl
{
	public class MI_GradControl_ConcentrationLevel : BaseLevel<GradCheck.MI_GradCheck_Component>
	{
		public MI_GradControl_Remarks Remarks { get; private set; }

		public double RjNorm { get; private set; }

		public double Sko { get; private set; }

		public double SkoNorm { get; private set; }

		public void Calc(double rj, double xMid, double concentrationMidle)
		{
			var dic = BaseElement.DicComponent;

			RjNorm = double.NaN;
			SkoNorm = double.NaN;

			// Relative deviation, in percent, of the mean back-calculated concentration from this
			// level's value: a value of 2 and a mean of 2.1 give 5.
			Sko = 100 * Math.Abs(Value - concentrationMidle) / Value;

			// When a true MI component is out of range, both norms stay NaN and no other check
			// runs.
			if (dic.IsTrueMIComponent && !dic.ConcentrationRange.ValueInRange(Value))
			{
				Remarks |= MI_GradControl_Remarks.ConcentrationOutOfRange;
				return;
			}

			var sko = dic.GetSKO(Value);

			RjNorm = 3.3 * sko;
			SkoNorm = 2.8 * sko;

			if (Value.Round(3) < 0.01)
				Remarks |= MI_GradControl_Remarks.ConcentrationToLow;

			// Values are compared after rounding to two decimals. Remarks is only ever OR-ed here
			// and never reset.
			if (rj.Round(2) > RjNorm.Round(2))
				Remarks |= MI_GradControl_Remarks.RjAboveNorm;

			if (Sko.Round(2) > SkoNorm.Round(2))
				Remarks |= MI_GradControl_Remarks.SkoAboveNorm;
		}
	}
}
