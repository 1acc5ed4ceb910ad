/*
 * Runs the calibration control over a set of injections. Each used injection gets its own
 * calibration check against the full injection list, and the results of all checks are merged.
 * Components from every check are grouped by name, so each group holds one component's results
 * across injections. The groups are then calculated and their verdicts combined. Calling Calc a
 * second time appends to the same collections again.
 */
using Rennodex.IO.ProjectAccess;
using static Rennodex.IO.ProjectAccess.Injection;
using Rennodex.NaturalGas.Calculations;
using Rennodex.NaturalGas.Plugins.Base;
using System.Collections.Generic;

namespace MI_01.Calc.GradControl
{
	public class MI_GradControl
	{
		public MI_GradControl(CalculationSetupData data)
		{
			Data = data.SetupResult;
			// Settings is null when the options are of another type.
			Settings = data.SetupResult.Options as MI_GradControl_Settings;

			GradChecks = new List<GradCheck.MI_GradCheck>();

			Components = new BaseGroups<MI_GradControl_Component, GradCheck.MI_GradCheck_Component>(a => a.Name);
			GradEmptyComponents = new BaseSingleValueList<Injection.Component>(a => a.Name);

			GradChroms = new InjectionList();
		}

		/// <summary>
		/// Градуированные хроматограммы
		/// </summary>
		public InjectionList GradChroms { get; private set; }

		public bool IsGradOk { get; private set; }

		public bool IsGradControlOk { get; private set; }

		public bool IsDifferentCalGroup { get; private set; }

		public bool HaveRemarks { get; private set; }

		public BaseSingleValueList<Injection.Component> GradEmptyComponents { get; private set; }

		public BaseGroups<MI_GradControl_Component, GradCheck.MI_GradCheck_Component> Components { get; private set; }

		public void Calc()
		{
			IsGradOk = true;
			IsDifferentCalGroup = false;
			var firstChrom = true;
			var calGroup = string.Empty;

			foreach (var injection in Data.InjectionsUsed)
			{
				var gradCheck = new GradCheck.MI_GradCheck();
				gradCheck.CalcSingle(injection, Data.InjectionsFull, false);

				Components.Add(gradCheck.Components);
				GradEmptyComponents.Add(gradCheck.GradEmptyComponents);
				// A chromatogram shared by several checks is added only once.
				foreach (var chrom in gradCheck.GradChroms)
					if (!GradChroms.Contains(chrom))
						GradChroms.Add(chrom);

				IsGradOk &= gradCheck.IsGradOk;

				GradChecks.Add(gradCheck);

				// The first injection's calibration group is the baseline; any later injection
				// with a different CalGroup sets IsDifferentCalGroup.
				if (firstChrom)
				{
					calGroup = injection.CalGroup;
					firstChrom = false;
					continue;
				}

				if (calGroup != injection.CalGroup)
					IsDifferentCalGroup = true;
			}

			#region Контроль градуировки
			IsGradControlOk = true;
			HaveRemarks = false;

			foreach (var group in Components)
			{
				group.Calc();

				IsGradControlOk &= group.IsGradControlOk;
				HaveRemarks |= group.HaveRemarks;
			}

			#endregion
		}

		public List<GradCheck.MI_GradCheck> GradChecks { get; private set; }

		public MI_GradControl_Settings Settings { get; private set; }

		public CalculationData Data { get; private set; }

	}
}
