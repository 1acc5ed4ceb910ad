/*
 * Keeps a fixed table of linear coefficients per component reference. Each entry sets the valid
 * concentration range, the upper bound a calibration mixture's passport uncertainty may reach, and
 * the expanded uncertainty of a result, both as mul*amount+sum. Lookups try methane by difference
 * first, then the component's own reference, then its group alias. The static helper classes reach
 * the shared calculator through Reference.Uncertainty.
 */
using System.Collections.Generic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Mathematic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
	public sealed class UncertaintyCalculator
	{
		public class Factors
		{
			public readonly double AmountBoundLow;
			public readonly double AmountBoundHigh;
			// Предел суммы компонентных неопределенностей.
			public readonly double BoundFactorMul;
			public readonly double BoundFactorSum;
			// Суммарная расширенная неопределенность.
			public readonly double ValueFactorMul;
			public readonly double ValueFactorSum;

			/// <summary>
			/// Example for ethane at 5: the bound is 0.02*5+0.00008 = 0.10008 and the uncertainty
			/// is 0.04*5+0.00026 = 0.20026.
			/// </summary>
			public double UncertBoundHigh(double amount) { return BoundFactorMul * amount + BoundFactorSum; }
			public double UncertaintyFor(double amount) { return ValueFactorMul * amount + ValueFactorSum; }

			public Factors(double amountLow, double amountHigh,
				double boundMul, double boundSum, 
				double valueMul, double valueSum)
			{
				AmountBoundLow = amountLow;
				AmountBoundHigh = amountHigh;
				BoundFactorMul = boundMul;
				BoundFactorSum = boundSum;
				ValueFactorMul = valueMul;
				ValueFactorSum = valueSum;
			}
		}

		/// <summary>
		/// The Reference key must be comparable for SortedList; two names that map to the same
		/// Reference make the constructor throw.
		/// </summary>
		SortedList<Reference, Factors> data;

		// Неопределенность метана по разности.
		Factors methanByDiff;

		/// <summary>
		/// Uses the non-throwing lookup, so unknown components return false instead of raising.
		/// </summary>
		public bool IsBounded(BasicComponent cmp) { return FindFactors(cmp, DetectionWay.ByAnalyse, false) != null; }
		public double AmountBoundLow(BasicComponent cmp) { return FindFactors(cmp, DetectionWay.ByAnalyse).AmountBoundLow; }
		/// <summary>
		/// Control-mixture bounds are derived from the analysis bounds by DeviationInspector.
		/// </summary>
		public double AmountBoundLowControlMixture(BasicComponent cmp) { return DeviationInspector.ConcentrationMinimumInverse(AmountBoundLow(cmp)); }
		public double AmountBoundHigh(BasicComponent cmp) { return FindFactors(cmp, DetectionWay.ByAnalyse).AmountBoundHigh; }
		public double AmountBoundHighControlMixture(BasicComponent cmp) { return DeviationInspector.ConcentrationMaximumInverse(AmountBoundHigh(cmp)); }
		public double UncertBoundLow(CalibrationComponent cmp) { return 0.0; }

		/// <summary>
		/// Gives the rounded bound as a number; UncertBoundHighString gives the same bound as
		/// rounded text.
		/// </summary>
		public double UncertBoundHigh(CalibrationComponent cmp)
		{
			double u = FindFactors(cmp, DetectionWay.ByAnalyse).UncertBoundHigh(cmp.Concentration);
			return AuxMath.Gost71RoundFint(u);
		}

		public string UncertBoundHighString(CalibrationComponent cmp)
		{
			double u = FindFactors(cmp, DetectionWay.ByAnalyse).UncertBoundHigh(cmp.Concentration);
			return AuxMath.Gost71RoundFintString(u);
		}

		public bool IsAmountInbound(BasicComponent cmp)
		{
			// The 1e-08 tolerance lets a value sitting on a bound pass despite floating-point
			// error, e.g. ethane at 15.000000005.
			if (cmp.Concentration < AmountBoundLow(cmp) - 1e-08) { return false; }
			if (cmp.Concentration > AmountBoundHigh(cmp) + 1e-08) { return false; }
			return true;
		}
		public bool IsAmountInboundControlMixture(BasicComponent cmp)
		{
			if (cmp.Concentration < AmountBoundLowControlMixture(cmp) - 1e-08) { return false; }
			if (cmp.Concentration > AmountBoundHighControlMixture(cmp) + 1e-08) { return false; }
			return true;
		}
		public bool IsUncertInbound(CalibrationComponent cmp)
		{
			// A zero bound means no limit, and argon's bound coefficients are both zero. Otherwise
			// the passport uncertainty must lie between 0 and the bound, within 1e-08.
			return UncertBoundHigh(cmp) == 0 || (cmp.PassportUncertainty > -1e-08 && cmp.PassportUncertainty < UncertBoundHigh(cmp) + 1e-08);
		}
		public bool IsBoundedAndConform(CalibrationComponent cmp)
		{
			return IsBounded(cmp) && IsAmountInbound(cmp) && IsUncertInbound(cmp);
		}

		public double Uncertainty(BasicComponent cmp, DetectionWay detection)
		{
			return FindFactors(cmp, detection).UncertaintyFor(cmp.Concentration);
		}
		public double Uncertainty(ComponentBase cmp, DetectionWay detection, double concentration)
		{
			return FindFactors(cmp, detection).UncertaintyFor(concentration);
		}

		/// <summary>
		/// Order: methane by difference, then the component's reference, then its group if that
		/// group is a known alias. For example, a component missing from the table whose group is
		/// "Гексаны" gets the hexane factors. With no match it returns null when throwsUnsuccess is
		/// false and throws otherwise.
		/// </summary>
		public Factors FindFactors(ComponentBase cmp, DetectionWay detection, bool throwsUnsuccess = true)
		{
			if (DetectionWay.ByDifference == detection && cmp.Reference.IsMethan)
			{
				return methanByDiff;
			}
			Factors result;
			if (data.TryGetValue(cmp.Reference, out result))
			{
				return result;
			}
			if (cmp.Group != string.Empty && Reference.IsKnownAlias(cmp.Group))
			{
				if (data.TryGetValue(Reference.Instance(cmp.Group), out result))
				{
					return result;
				}
			}
			if (!throwsUnsuccess)
			{
				return null;
			}
			throw new AlgorithmException("Нет данных по неопределенности для компонента '{0}'.", cmp.Name);
		}

		public UncertaintyCalculator()
		{
			// Example at 90% methane: by difference the uncertainty is -0.0187*90+1.88 = 0.197,
			// while direct measurement gives -0.0023*90+0.29 = 0.083.
			methanByDiff = new Factors(40.00, 99.97, -0.0093, 0.939, -0.0187, 1.88);
			data = new SortedList<Reference, Factors>();
			AddFactor("Метан", 40.00, 99.97, -0.0012, 0.15, -0.0023, 0.29);
			AddFactor("Этан", 0.001, 15, 0.02, 0.0002 * 0.4, 0.04, 0.00026);
			AddFactor("Пропан", 0.001, 6, 0.03, 0.0002 * 0.4, 0.06, 0.00024);
			AddFactor("изо-Бутан", 0.001, 4, 0.03, 0.0002 * 0.4, 0.06, 0.00024);
			AddFactor("н-Бутан", 0.001, 4, 0.03, 0.0002 * 0.4, 0.06, 0.00024);
			AddFactor("изо-Пентан", 0.001, 2, 0.03, 0.0002 * 0.4, 0.06, 0.00024);
			AddFactor("н-Пентан", 0.001, 2, 0.03, 0.0002 * 0.4, 0.06, 0.00024);
			AddFactor("нео-Пентан", 0.0005, 0.05, 0.03, 0.0002 * 0.4, 0.06, 0.00024);
			AddFactor("Гексаны", 0.001, 1, 0.03, 0.0002 * 0.4, 0.06, 0.00024);
			AddFactor("C6+", 0.001, 1.5, 0.03, 0.0002 * 0.4, 0.06, 0.00024);
			AddFactor("Гептаны", 0.001, 0.25, 0.03, 0.0002 * 0.4, 0.06, 0.00024);
			AddFactor("Октаны", 0.001, 0.05, 0.04, 0.0002 * 0.4, 0.08, 0.00022);
			AddFactor("Бензол", 0.001, 0.05, 0.04, 0.0002 * 0.4, 0.08, 0.00022);
			AddFactor("Толуол", 0.001, 0.05, 0.04, 0.0002 * 0.4, 0.08, 0.00022);
			AddFactor("Диоксид углерода", 0.005, 10, 0.03, 0.0002 * 2, 0.06, 0.0012);
			AddFactor("Гелий", 0.001, 0.5, 0.03, 0.0002 * 0.4, 0.06, 0.00024);
			AddFactor("Водород", 0.001, 0.5, 0.03, 0.0002 * 0.4, 0.06, 0.00024);
			AddFactor("Кислород", 0.005, 2, 0.03, 0.0002 * 2, 0.06, 0.0012);
			AddFactor("Аргон", 0, 100, 0, 0, 0.06, 0.0012);
			AddFactor("Азот", 0.005, 15, 0.02, 0.0002 * 2, 0.04, 0.0013);
		}

		void AddFactor(string name, double amountLow, double amountHigh,
			double boundMul, double boundSum,
			double valueMul, double valueSum)
		{
			Reference key = Reference.Instance(name);
			// SortedList.Add throws ArgumentException on a duplicate key.
			data.Add(key, new Factors(amountLow, amountHigh, boundMul, boundSum, valueMul, valueSum));
		}
	}

	public static class AnalyseUncertaintyHelper
	{
		public static double Uncertainty(AnalyseComponent component)
		{
			// The detection way comes from AnalyseOperations.Detection, so methane found by
			// difference gets the methanByDiff factors.
			return Reference.Uncertainty.Uncertainty(component, AnalyseOperations.Detection(component));
		}

		public static bool IsAmountInbound(AnalyseComponent component)
		{
			return Reference.Uncertainty.IsAmountInbound(component);
		}

		public static bool IsBounded(AnalyseComponent component)
		{
			return Reference.Uncertainty.IsBounded(component);
		}
	}

	/// <summary>
	/// Uses the control-mixture amount bounds, unlike UncertaintyCalculator.IsBoundedAndConform.
	/// For a bounded component exactly one of three cases is true: amount outbound, uncertainty
	/// outbound, or both in bounds. For an unbounded component none of the three is true.
	/// </summary>
	public static class CalibrationUncertaintyHelper
	{
		public static bool IsBounded(CalibrationComponent component)
		{
			return Reference.Uncertainty.IsBounded(component);
		}

		public static bool IsBoundedWithAmountOutbound(CalibrationComponent component)
		{
			return IsBounded(component) && !Reference.Uncertainty.IsAmountInboundControlMixture(component);
		}

		public static bool IsBoundedWithUncertOutbound(CalibrationComponent component)
		{
			return IsBounded(component) && Reference.Uncertainty.IsAmountInboundControlMixture(component) && !Reference.Uncertainty.IsUncertInbound(component);
		}

		public static bool IsAmountInbound(CalibrationComponent component) { return Reference.Uncertainty.IsAmountInboundControlMixture(component); }

		public static bool IsBoundedAndInbound(CalibrationComponent component)
		{
			return IsBounded(component) && Reference.Uncertainty.IsAmountInboundControlMixture(component) && Reference.Uncertainty.IsUncertInbound(component);
		}
	}
}
