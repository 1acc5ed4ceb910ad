/*
 * Groups the components of several analyses by name, ignoring case. Each name gets an array with
 * one slot per analysis, in the list's order. The constructor rejects the set if any name is
 * missing from any analysis. ToMiddleAnalyse then folds each array into one averaged component of
 * a new Analyse that has no injection.
 */
using System.Collections.Generic;
using System;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Collections;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Mathematic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
	public sealed class AnalyseComponentMatrix : Dictionary<string, AnalyseComponent[]>
	{
		public AnalyseComponentMatrix(AnalyseList analyses) : base(StringComparer.InvariantCultureIgnoreCase)
		{
			foreach (Analyse analyse in analyses)
			{
				// The analysis's position picks its slot in every per-name array.
				int index = analyses.IndexOf(analyse);
				foreach (AnalyseComponent comp in analyse.Components)
				{
					// The factory sizes a new array to the number of analyses.
					AuxCont.Provide(this, comp.Name, delegate(string k) { return new AnalyseComponent[analyses.Count]; })[index] = comp;
				}
			}

			foreach (string key in this.Keys)
			{
				foreach (AnalyseComponent comp in this[key])
				{
					// An empty slot means this analysis has no component of that name.
					if (comp == null)
					{
						throw new AlgorithmException("В одной из хроматограмм остуствует компонент {0}.", key);
					}
				}
			}
		}

		public Analyse ToMiddleAnalyse()
		{
			var result = new Analyse(null);
			foreach (AnalyseComponent[] arr in this.Values)
			{
				// The first component is cloned as the accumulator and its summed fields are
				// reset. Each later component, and the first one too, is then added in.
				AnalyseComponent aux = null;
				foreach (AnalyseComponent c in arr)
				{
					if (aux == null)
					{
						aux = c.Clone();
						if (aux.Identity == IdentityMethod.Undetected)
						{
							if (double.IsNaN(aux.ConcentrationPredefined))
							{
								aux.Concentration = aux.Uncertainty = double.NaN;
							}
							else
							{
								aux.Concentration = aux.ConcentrationPredefined = 0.0;
								aux.Uncertainty = AuxMath.SwapNoNaN(aux.Uncertainty, 0.0);
							}
						}
						else
						{
							aux.Uncertainty = AuxMath.SwapNoNaN(aux.Uncertainty, 0.0);
							aux.Concentration = 0.0;
						}
						aux.Response = 0.0;
					}
					if (aux.Identity != c.Identity)
					{
						throw new AlgorithmException("Различный метод идентификации в разных хроматограммах у компонента {0}.", aux);
					}
					// Uncertainty must be given in every analysis or in none.
					if (double.IsNaN(arr[0].Uncertainty) != double.IsNaN(c.Uncertainty))
					{
						throw new AlgorithmException("Значения неопределенности заданы в одних и не заданы в других хроматограммах для компонета {0}.", aux);
					}
					if (double.IsNaN(aux.ConcentrationPredefined) != double.IsNaN(c.ConcentrationPredefined))
					{
						throw new AlgorithmException("Значения заданной концентрации заданы в одних и не заданы в других хроматограммах для компонета {0}.", aux);
					}

					// Undetected components with no predefined value stay NaN. If they have one
					// and have no uncertainties, this takes the plain mean. Otherwise it uses
					// inverse-variance weights, with uncertainty temporarily holding the sum of
					// weights.
					if (aux.Identity == IdentityMethod.Undetected)
					{
						if (!double.IsNaN(aux.ConcentrationPredefined))
						{
							if (double.IsNaN(aux.Uncertainty))
							{
								aux.Concentration += c.Concentration / arr.Length;
								aux.ConcentrationPredefined += c.ConcentrationPredefined / arr.Length;
							}
							else
							{
								double uncert = Math.Pow(c.Uncertainty, 2);
								aux.Concentration += c.Concentration / uncert;
								aux.ConcentrationPredefined += c.ConcentrationPredefined / uncert;
								aux.Uncertainty += 1 / uncert;
							}
						}
					}
					else
					{
						// Detected: the concentration is a plain mean, the predefined value must
						// match exactly, and the uncertainty becomes the square root of the mean
						// of the squares. Example: 0.3 and 0.4 give sqrt((0.09+0.16)/2) ≈ 0.354.
						aux.Concentration += c.Concentration / arr.Length;
						if (!double.IsNaN(aux.ConcentrationPredefined) && aux.ConcentrationPredefined != c.ConcentrationPredefined)
						{
							throw new AlgorithmException("Заданные концентрации не совпадают в разных хроматограммах у детектируемого компонента {0}.", aux);
						}
						if (!double.IsNaN(aux.Uncertainty))
						{
							aux.Uncertainty += Math.Pow(c.Uncertainty, 2) / arr.Length;
						}
					}
					aux.Response += c.Response / arr.Length;
					// The allowed range narrows to the overlap of all ranges.
					aux.ConcentrationMinimum = Math.Max(aux.ConcentrationMinimum, c.ConcentrationMinimum);
					aux.ConcentrationMaximum = Math.Min(aux.ConcentrationMaximum, c.ConcentrationMaximum);
				}

				if (aux.Identity == IdentityMethod.Undetected)
				{
					if (!double.IsNaN(aux.Uncertainty))
					{
						// Example: concentrations 0.01 and 0.04 with uncertainties 1 and 2 give
						// weights 1 and 0.25. The concentration is 0.02/1.25 = 0.016 and the
						// uncertainty is sqrt(2/1.25) ≈ 1.265.
						aux.Concentration = aux.Concentration / aux.Uncertainty;
						aux.ConcentrationPredefined = aux.ConcentrationPredefined / aux.Uncertainty;
						aux.Uncertainty = Math.Sqrt(arr.Length / aux.Uncertainty);
					}
				}
				else
				{
					if (!double.IsNaN(aux.Uncertainty))
					{
						aux.Uncertainty = Math.Sqrt(aux.Uncertainty);
					}
				}

				result.Components.Add(aux);
			}

			return result;
		}
	}
}
