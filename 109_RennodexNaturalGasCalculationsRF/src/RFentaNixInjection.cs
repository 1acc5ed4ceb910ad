/*
 * Wraps one chromatogram run as a list of RFentaNixCalculationComponent and applies the run-level
 * steps to them: recalculation, air correction of N2 by O2, undoing that correction, normalisation
 * and grouping. AirCorrectionWasBrokenByN2Area records why the latest air correction failed, and
 * the calculation turns it into a remark.
 */
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Plugins.Utils;
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
	public class RFentaNixInjection
	{
		/// <summary>
		/// Коррекция по воздуху была прервана из-за превышения N2
		/// </summary>
		public bool AirCorrectionWasBrokenByN2Area { get; private set; }

		public Injection Parent { get; private set; }
		public List<RFentaNixCalculationComponent> Components { get; private set; }

		public RFentaNixInjection(Injection injection, InjectionList allChroms)
		{
			Parent = injection;
			Components = new List<RFentaNixCalculationComponent>();
			foreach (Injection.Component component in injection.Components)
			{
				Components.Add(new RFentaNixCalculationComponent(component, allChroms));
			}
		}

		/// <summary>
		/// Shares the source's Components list and component objects rather than copying them, so
		/// changes made to those components show through both wrappers.
		/// </summary>
		public RFentaNixInjection(RFentaNixInjection injection)
		{
			Parent = injection.Parent;
			Components = injection.Components;
		}

		public void RecalcConcentration()
		{
			foreach (RFentaNixCalculationComponent component in Components)
			{
				component.RecalcConcentration();
				component.CopyInfoFromBase();
			}
		}

		public bool DoAirCorrection()
		{
			// Reset on every call, so the flag reflects only the latest attempt.
			AirCorrectionWasBrokenByN2Area = false;

			bool hasO2 = false;
			bool hasN2 = false;
			RFentaNixCalculationComponent o2 = null;
			RFentaNixCalculationComponent n2 = null;

			// Looks for a detected O2 and a detected N2 and stops once both are found; undetected
			// ones are ignored.
			foreach (RFentaNixCalculationComponent component in Components)
			{
				if (RFentaNix.IsO2(component) && !component.IsUndetected)
				{
					hasO2 = true;
					o2 = component;
					if (hasN2)
						break;
					continue;
				}

				if (RFentaNix.IsN2(component) && !component.IsUndetected)
				{
					hasN2 = true;
					n2 = component;
					if (hasO2)
						break;
				}
			}

			// Succeeds only when both are present and N2 stays non-negative, and then O2 area and
			// concentration are zeroed. Example: N2 100 and O2 10 give N2 62.7 and O2 0. A missing
			// O2 or N2 returns false without setting the flag.
			if (hasO2)
			{
				if (hasN2)
				{
					if (n2.CorrectN2Area(o2.Area))
					{
						o2.CorrectO2Area();
						return true;
					}
					AirCorrectionWasBrokenByN2Area = true;
				}
			}
			return false;
		}

		public void RestoreDefaultArea()
		{
			foreach (RFentaNixCalculationComponent component in Components)
			{
				component.RestoreDefaultArea();
			}
		}

		public void NormalizeConcentration()
		{
			double undetectedSum = 0;
			double seraSum = 0;
			double normalSum = 0;

			// IsSera takes precedence over IsUndetected. Only the remaining normal components are
			// rescaled, so that the run totals 100.
			foreach (RFentaNixCalculationComponent component in Components)
			{
				if (component.IsSera)
					seraSum += component.Concentration;
				else if (component.IsUndetected)
					undetectedSum += component.Concentration;
				else
					normalSum += component.Concentration;
			}

			foreach (RFentaNixCalculationComponent component in Components)
			{
				component.Normalize(normalSum, seraSum + undetectedSum);
			}
		}

		public void GroupComponents()
		{
			Components = Helper.GroupComponents(Components);
		}
	}
}
