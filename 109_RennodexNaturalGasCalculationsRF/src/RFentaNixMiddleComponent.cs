/*
 * Pools the same-named component from each run and derives the averaged concentration, its spread
 * and its uncertainty. RFentaNixCalculation creates one entry per name from the first occurrence,
 * adds the rest through AddIfSame, then calls CalcMiddleConcentration once. IsRkAboveNorm and
 * IsConcentrationInRange then compare the results against the RefComponent limits.
 */
using Rennodex.NaturalGas.Plugins.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
	public class RFentaNixMiddleComponent
	{
		public string Name
		{
			get { return ParentComponent.Name; }
		}
		public double Rknorm { get; private set; }
		public double Rk { get; private set; }
		public double Concentration { get; private set; }
		public double Uncertainty { get; private set; }
		public List<RFentaNixCalculationComponent> Components { get; private set; }
		public RFentaNixCalculationComponent ParentComponent { get; private set; }
		public RFentaNixComponent RefComponent
		{
			get { return ParentComponent.RefComponent; }
		}
		public bool IsUndetected
		{
			get { return ParentComponent.IsUndetected; }
		}

		public RFentaNixMiddleComponent(RFentaNixCalculationComponent component)
		{
			ParentComponent = component;
			Components = new List<RFentaNixCalculationComponent>() { ParentComponent };
		}

		public bool AddIfSame(RFentaNixCalculationComponent component)
		{
			if (!ParentComponent.IsSameComponent(component.BaseComponent))
				return false;
			Components.Add(component);
			return true;
		}

		public void CalcMiddleConcentration()
		{
			if (IsUndetected)
			{
				// Undetected components get an inverse-variance weighted mean. Example: 1.0 and
				// 2.0 with uncertainties 0.1 and 0.2 weigh 100 and 25, giving 150 / 125 = 1.2 and
				// an uncertainty of sqrt(2 / 125), about 0.126.
				double w = 0;
				double zeta = 0;
				foreach (var component in Components)
				{
					double wt = 1 / (component.Uncertainty * component.Uncertainty);
					zeta += component.Concentration * wt;
					w += wt;
				}
				Concentration = zeta / w;
				Uncertainty = Math.Sqrt(Components.Count / w);
			}
			else
			{
				double max = double.NegativeInfinity, min = double.PositiveInfinity;
				double sum = 0;
				foreach (var component in Components)
				{
					sum += component.Concentration;
					if (component.Concentration < min)
						min = component.Concentration;
					if (component.Concentration > max)
						max = component.Concentration;
				}
				Concentration = sum / Components.Count;

				// Rk is the range as a percentage of the mean. Example: 4.9 and 5.1 give a mean of
				// 5.0 and Rk 4.
				Rk = (max - min) / Concentration * 100;

				// The limit depends on how many runs were pooled. It is NaN for a single run, and
				// for two runs of an IsSera reference.
				switch (Components.Count)
				{
					case 1:
						Rknorm = double.NaN;
						break;
					case 2:
						Rknorm = RefComponent.IsSera ? double.NaN : RefComponent.GetR(Concentration);
						break;
					default:
						//3 и более попаданий
						Rknorm = 3.3 * RefComponent.GetBr(Concentration);
						break;
				}

				Uncertainty = 0.01 * Concentration * RefComponent.GetAccuracy(Concentration);
			}
		}

		public bool IsRkAboveNorm
		{
			// Rk is rounded to two places first. Any comparison with NaN is false, so entries
			// without a limit are never flagged.
			get { return Helper.RoundMd(Rk, 2) > Rknorm; }
		}

		public int IsConcentrationInRange
		{
			get
			{
				// Bounds are inclusive: -1 below the minimum, 1 above the maximum, 0 otherwise.
				if (Concentration < RefComponent.ConcentrationRange.MinValue)
					return -1;
				if (Concentration > RefComponent.ConcentrationRange.MaxValue)
					return 1;
				return 0;
			}
		}
	}
}
