/*
 * Declares a dynamic calculation whose constructor fills the inherited Description with Russian
 * titles for least-squares regression per ISO 6974, an identifier string, an icon, several numeric
 * settings and the preset and presenter types that go with it.
 */
using static Rennodex.IO.ProjectAccess.Injection;

using Rennodex.NaturalGas.Ejection;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Presenters;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
	public sealed class DynamicCalculationCalibrationCheck : DynamicCalculationBase, IDynamicCalculation
	{
		public DynamicCalculationCalibrationCheck()
			: base()
		{
			Description = new CalculationDescription71P7(
				"Уравнение регрессии по методу наименьших квадратов (ИСО 6974)",
				"Регрессия по МНК (ИСО 6974)",
				"31371.1 Regression",
				Properties.Resources.Icon31371P1R,
				1,
				1,
				null,
				typeof(CalculationPreset71P1R),
				typeof(CalculationPresetPresenter71P1R),
				1,
				1,
				false
				);
		}
	}
}
