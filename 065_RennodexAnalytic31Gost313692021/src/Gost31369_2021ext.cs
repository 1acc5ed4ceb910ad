/*
 * Computes gas composition fractions and physical properties, each with an uncertainty, from
 * chromatogram peaks. CalcConc2 first averages peaks that share a component name into Conc2.
 * GetMolarMassVolumeConc then normalises both the per-chromatogram Conc and the averaged Conc2,
 * and converts each between molar, mass and volume fractions. CalcCorellationMatrixComponents
 * writes the concentration correlation matrix Rxx into the settings, and SetComponents turns peaks
 * into component records and writes the molar-mass correlation matrix Rmm. CalcPhysicalParameters
 * combines the records and both matrices into two result sets, with the settings object carrying
 * the matrices and the single-matrix flag between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.Chromatogram.Model;
using Rennodex.Reference.Helpers;
using Rennodex.Reference;
using Rennodex.Analytic31.Combine;
using Rennodex.Analytic31.Combine.Calculations;
using Rennodex.ReportHelper;
using Rennodex.Analytic31.Gost31369_2021.Properties;

namespace Rennodex.Analytic31.Gost31369_2021
{
	/// <summary>
	/// Расширения стандарта ГОСТ 31369-2021
	/// </summary>
	public class Gost31369_2021ext
	{
		/// <summary>
		/// Passed as the first argument to every peak lookup here (SumFactor, CompressFactor,
		/// MolarMass, HighCombustionHeat) and to the MolarMassUncertainty constructor.
		/// </summary>
		public const string Id = "Gost31369_2021";

		/// <summary>
		/// GetMolarMassVolumeConc compares settings.ConcType with these to decide which kind of
		/// fraction the measured Conc is; any other string leaves all derived fractions unset.
		/// </summary>
		public const string Molar = "Molar";
		public const string Mass = "Mass";
		public const string Volume = "Volume";

		private const string StandardPressure = "Gost31369StandardPressure";
		private const string ParamsRounding = "Gost31369ParamsRounding";
		private const string ConfidenceProbability = "CommonConfidenceProbability";

		private const string Gost31369CorrelationMatrixKey = "Gost31369CorrelationMatrix";
		private const string AdditionalCalcs = "Gost31369AdditionalCalcs";

		private const string Atoms = "Atoms";
		private const string Constants = "Constants";
		private const string Enthalpy = "Enthalpy";
		private const string Mair = "Mair";
		/// <summary>
		/// Suffixes appended to a quantity key in GetUnit; they must match the strings
		/// settings.ExtCalc can hold, because the switch compares the concatenation.
		/// </summary>
		private const string None = "None";
		private const string Calorie = "Calorie";
		private const string Kwh = "Kwh";
		private const string English = "English";

		/// <summary>
		/// Quantity keys for GetUnit, spelled like its case labels so that key plus suffix hits a
		/// case.
		/// </summary>
		private const string MolarMass = "MolarMass";
		private const string CombustionHeatMolar = "CombustionHeatMolar";
		private const string CombustionHeatMass = "CombustionHeatMass";
		private const string CombustionHeatVolume = "CombustionHeatVolume";
		private const string Wobbe = "Wobbe";
		private const string DensityAbs = "DensityAbs";

		/// <summary>
		/// Расчет округленного значения и погрешности
		/// </summary>
		/// <param name="value">Значение</param>
		/// <param name="delta">Погрешность</param>
		/// <param name="round">Округлять?</param>
		/// <param name="defRound">Округление отсюда</param>
		/// <returns></returns>
		public static DeltaValueRounded CalcDeltaValue(double value, double delta, Gost31369ParamsRounding round, string defRound)
		{
			// None passes 0 to the DeltaValueRounded constructor and every other mode passes 2;
			// only FromReference then goes on to replace the text.
			var defrounded = round == Gost31369ParamsRounding.None ? 0 : 2;
			var result = new DeltaValueRounded(value, delta, defrounded);
			if (round != Gost31369ParamsRounding.FromReference) return result;

			// With FromReference the display string is rebuilt from ValueSource using defRound,
			// replacing the one the constructor set; nothing else in the result is touched.
			result.ValueString = result.ValueSource.Round(defRound);
			return result;
		}

		/// <summary>
		/// Конвертирование величины из одной единицы измерения в другую
		/// </summary>
		/// <param name="value">Величина в исходной еденице измерения</param>
		/// <param name="unit">Исходная еденица измерения</param>
		/// <returns>Величина в новой единице измерения</returns>
		public static double Convert(double value, ConvertUnits unit)
		{
			// Only the three Si2Eng cases change the value; None and any other member fall to the
			// default and return the input unchanged. Molar and mass heats share one divisor, so
			// 50 becomes 50 / 0.002326 ≈ 21496; volume heats use 0.0372589, so 40 becomes ≈
			// 1073.6.
			switch (unit)
			{
				case ConvertUnits.None:
				default:
					return value;
				case ConvertUnits.CombustionHeatMolarSi2Eng:
				case ConvertUnits.CombustionHeatMassSi2Eng:
					return value / 2.326e-3;
				case ConvertUnits.CombustionHeatVolumeSi2Eng:
					return value / 37.2589e-3;
			}
		}

		/// <summary>
		/// Расчет коэффициента сжимаемости
		/// Упрощённая формула (12) ГОСТ 31369
		/// </summary>
		public static double CalcCompressFactor(PeakWrapper peak, double pressure, double temperature)
		{
			// z = 1 − s²·p/101.325, so at p = 101.325 a factor s = 0.0447 gives 1 − 0.0020 =
			// 0.9980, and a pressure of 0 gives exactly 1.
			var sumFactor = peak.SumFactor(Id, temperature).Value;
			// A negative summation factor switches to the compressibility factor the peak lookup
			// returns for the same temperature, so the formula below runs only for s ≥ 0.
			if (sumFactor < 0) return peak.CompressFactor(Id, temperature).Value;
			return 1 - Math.Pow(sumFactor, 2) * pressure/101.325;
		}

		/// <summary>
		/// Averages the concentration of each component over all peaks sharing its name and stores
		/// the shared result in Conc2 of each of those peaks. The value is the plain mean of the
		/// positive Conc values, and the uncertainty is sqrt(n / Σ 1/u²): two peaks 90 ± 0.5 and 91
		/// ± 1.0 give 90.5 with sqrt(2 / (4 + 1)) ≈ 0.632.
		/// </summary>
		public static void CalcConc2(List<PeakWrapper> allPeaks)
		{
			var groupPeaks = from p in allPeaks group p by p.Name;
			foreach (var group in groupPeaks)
			{
				// Peaks with zero or negative Conc are left out of both the mean and the weights
				// and keep whatever Conc2 they had; a name with no positive peak is skipped. The
				// query is lazy and re-runs for each Sum, Count and loop, yielding the same peaks
				// each time because only Conc is filtered and only Conc2 is written.
				var curPeaks = from p in allPeaks where p.Name == @group.Key && p.Conc.Value > 0 select p;
				if (!curPeaks.Any()) continue;
				var conc2Value = curPeaks.Sum(p => p.Conc.Value);
				// Each peak weighs 1/u²; a peak whose Conc.Delta is 0 makes the sum infinite and
				// the resulting Delta 0.
				var sumWeights = curPeaks.Sum(p => 1 / Math.Pow(p.Conc.Delta, 2));
				var conc2 = new DeltaValue { Value = conc2Value / curPeaks.Count(), Delta = Math.Sqrt(curPeaks.Count() / sumWeights)};
				foreach (var peak in curPeaks) peak.Conc2 = conc2;
			}
		}

		/// <summary>
		/// Расчет молярной (мольной) доли, молярной и объемной концентраций
		/// с учетом коэффициента сжимаемости.
		/// Поправка на сумму долей - множитель при погрешности
		/// </summary>
		public static void GetMolarMassVolumeConc(List<PeakWrapper> allPeaks, Gost31369Settings settings)
		{
			// Normalises concentrations to fractions summing to one and derives the other two
			// kinds of fraction, twice: from each chromatogram's own Conc into ConcMolar, ConcMass
			// and ConcVolume, and from the name-averaged Conc2 into the same properties with
			// suffix 2. Conc2 must already be filled by CalcConc2. The two derived kinds keep the
			// relative uncertainty of the normalised one.
			var concType = settings.ConcType;
			var isInPercent = settings.ConcUnit == ConcUnit.Percent;
			var basicTemperature = settings.MeasurementTemperature;
			var pressure = settings.Pressure;

			// Sum and squared-uncertainty sum of Conc2, taking one peak per name (the first with
			// positive Conc2), since all peaks of a name share the Conc2 set by CalcConc2.
			var sumX1 = 0.0;
			var sumDeltaX1 = 0.0;
			var groupPeaks = from p in allPeaks group p by p.Name;
			foreach (var group in groupPeaks)
			{
				var curPeak = allPeaks.FirstOrDefault(p => p.Name == group.Key && p.Conc2.Value > 0);
				if (curPeak == null) continue;
				sumX1 += curPeak.Conc2.Value;
				sumDeltaX1 += Math.Pow(curPeak.Conc2.Delta, 2);
			}

			// Percent inputs are scaled to fractions here only for the uncertainty formulas and
			// the sum-to-one test; values divided by a sum are already dimensionless.
			var conv = isInPercent ? 0.01 : 1.0; 

			// When the sum is within 1e-6 of one (100 in percent mode) the normalisation counts as
			// exact and each fraction's uncertainty is just its converted Delta; otherwise the
			// sum's own uncertainty is propagated into every fraction.
			var sumWithDelta = ! ((sumX1 * conv).IsEqual(1.0, 0.000001));

			var sumXn = 0.0;
			var sumXn2 = 0.0;
			var sumMXn = 0.0;
			var sumMXn2 = 0.0;
			var sumVXn = 0.0;
			var sumVXn2 = 0.0;
			foreach (var group in groupPeaks)
			{
				var curPeak = allPeaks.FirstOrDefault(p => p.Name == group.Key && p.Conc2.Value > 0);
				if (curPeak == null) continue;
				// Fraction of this name in the averaged composition; the sum pairs below are the
				// denominators that turn one kind of fraction into the others, and only the pair
				// for the configured ConcType is filled.
				var x1 = curPeak.Conc2.Value/sumX1;
				var m = curPeak.MolarMass(Id, 0);
				var z = CalcCompressFactor(curPeak, pressure, basicTemperature);
				// Mass fractions w become molar ones as (w/M)/Σ(w/M) and volume ones as
				// (w·z/M)/Σ(w·z/M).
				if (concType == Mass)
				{
					sumMXn += x1/m;
					sumMXn2 += x1 * z / m;

				}
				// Molar fractions x become mass ones as x·M/Σ(x·M) and volume ones as x·z/Σ(x·z);
				// x = 0.9, M = 16 with x = 0.1, M = 30 gives Σ = 17.4 and a mass fraction
				// 14.4/17.4 ≈ 0.828 for the first.
				if (concType == Molar)
				{
					sumXn += x1 * m;
					sumXn2 += x1 * z;

				}
				// Volume fractions v become mass ones as (v·M/z)/Σ(v·M/z) and molar ones as
				// (v/z)/Σ(v/z).
				if (concType == Volume)
				{
					sumVXn += x1 * m / z;
					sumVXn2 += x1 / z;
				}
			}

			// Per-chromatogram pass: fractions from each peak's own Conc are normalised only
			// within its chromatogram, while the suffix-2 properties use the averaged sums
			// gathered above.
			var groupAllPeaks = from p in allPeaks group p by p.ChromId;
			foreach (var group in groupAllPeaks)
			{
				var curPeaks = from p in allPeaks where p.ChromId == @group.Key select p;
				// This sum runs over every peak of the chromatogram, whatever its Conc.
				var allConc2 = curPeaks.Sum(p => p.Conc.Value);
				var allDelta2 = curPeaks.Sum(p => Math.Pow(p.Conc.Delta, 2));
				var curWithDelta = ! ((allConc2*conv).IsEqual(1.0, 0.000001));
				var allX1 = 0.0;
				var allX2 = 0.0;
				var allMXn = 0.0;
				var allMXn2 = 0.0;
				var allVXn = 0.0;
				var allVXn2 = 0.0;
				foreach (var curPeak in curPeaks)
				{
					var m = curPeak.MolarMass(Id, 0);
					var z = CalcCompressFactor(curPeak, pressure, basicTemperature);
					var x1 = (double) curPeak.Conc.Value/allConc2;
					if (concType == Mass)
					{
						allMXn += x1/m;
						allMXn2 += x1 * z / m;
					}
					if (concType == Molar)
					{
						allX1 += x1 * m;
						allX2 += x1 * z;
					}
					if (concType == Volume)
					{
						allVXn += x1 * m / z;
						allVXn2 += x1 / z;
					}
				}

				// A second loop over the same peaks, because the denominators from the loop above
				// must be complete before any fraction is converted.
				foreach (var curPeak in curPeaks)
				{
					var m = curPeak.MolarMass(Id, 0);
					var z = CalcCompressFactor(curPeak, pressure, basicTemperature);

					if (concType == Mass)
					{
						curPeak.ConcMass = curPeak.Conc.Value /allConc2;
						// Uncertainty of x/S as sqrt(((1 − 2w)(u·c)² + w²·ΣU²·c²)/(S·c)²), with w
						// = x/S and c the percent factor. In percent, peaks 90 ± 0.5 and 9 ± 0.2
						// give S = 99, w ≈ 0.909, ΣU² = 0.29 and a Delta of about 0.00189 on the
						// fraction 0.909; with S = 100 the Delta would simply be 0.005.
						curPeak.ConcMass.Delta = curWithDelta
							? Math.Sqrt(((1 - 2 * curPeak.Conc.Value / allConc2) * Math.Pow(curPeak.Conc.Delta * conv, 2) +
										Math.Pow(curPeak.Conc.Value / allConc2, 2) * allDelta2 * Math.Pow(conv, 2)) /
							  Math.Pow(allConc2 * conv, 2))
							: conv * curPeak.Conc.Delta;
						// The converted value comes from DeltaValue division; the next line then
						// replaces whatever Delta that produced so the relative uncertainty equals
						// the mass fraction's.
						curPeak.ConcMolar = curPeak.ConcMass / m / allMXn;
						curPeak.ConcMolar.Delta = curPeak.ConcMass.Delta * curPeak.ConcMolar.Value / curPeak.ConcMass.Value;
						curPeak.ConcVolume = curPeak.ConcMass  * z / m / allMXn2;
						curPeak.ConcVolume.Delta = curPeak.ConcMass.Delta * curPeak.ConcVolume.Value / curPeak.ConcMass.Value;

						// Same normalisation for the averaged composition, using sumX1, sumDeltaX1
						// and sumWithDelta, so peaks of a name that share Conc2 get the same
						// suffix-2 values in every chromatogram.
						curPeak.ConcMass2 = curPeak.Conc2.Value / sumX1;
						curPeak.ConcMass2.Delta = sumWithDelta
							? Math.Sqrt(((1 - 2 * curPeak.Conc2.Value / sumX1) * Math.Pow(curPeak.Conc2.Delta * conv, 2) +
										Math.Pow(curPeak.Conc2.Value / sumX1, 2) * sumDeltaX1 * Math.Pow(conv, 2)) /
							  Math.Pow(sumX1 * conv, 2))
							: conv * curPeak.Conc2.Delta;
						curPeak.ConcMolar2 = curPeak.ConcMass2 / m / sumMXn;
						curPeak.ConcMolar2.Delta = curPeak.ConcMass2.Delta * curPeak.ConcMolar2.Value / curPeak.ConcMass2.Value;
						curPeak.ConcVolume2 = curPeak.ConcMass2 * z / m / sumMXn2;
						curPeak.ConcVolume2.Delta = curPeak.ConcMass2.Delta * curPeak.ConcVolume2.Value / curPeak.ConcMass2.Value;
					}
					if (concType == Molar)
					{
						curPeak.ConcMolar = curPeak.Conc.Value / allConc2;
						curPeak.ConcMolar.Delta = curWithDelta
							? Math.Sqrt(((1 - 2 * curPeak.Conc.Value / allConc2) * Math.Pow(curPeak.Conc.Delta * conv, 2) +
										Math.Pow(curPeak.Conc.Value / allConc2, 2) * allDelta2 * Math.Pow(conv, 2)) /
							  Math.Pow(allConc2 * conv, 2))
							: conv * curPeak.Conc.Delta;
						// Each converted Delta is scaled by converted/source value, keeping the
						// source's relative uncertainty.
						curPeak.ConcMass = curPeak.ConcMolar * m / allX1;
						curPeak.ConcMass.Delta = curPeak.ConcMolar.Delta * curPeak.ConcMass.Value / curPeak.ConcMolar.Value;
						curPeak.ConcVolume = curPeak.ConcMolar * z / allX2;
						curPeak.ConcVolume.Delta = curPeak.ConcMolar.Delta * curPeak.ConcVolume.Value / curPeak.ConcMolar.Value;

						curPeak.ConcMolar2 = curPeak.Conc2.Value / sumX1;
						curPeak.ConcMolar2.Delta = sumWithDelta
							? Math.Sqrt(((1 - 2 * curPeak.Conc2.Value / sumX1) * Math.Pow(curPeak.Conc2.Delta * conv, 2) +
										Math.Pow(curPeak.Conc2.Value / sumX1, 2) * sumDeltaX1 * Math.Pow(conv, 2)) /
							  Math.Pow(sumX1 * conv, 2))
							: conv * curPeak.Conc2.Delta;
						curPeak.ConcMass2 = curPeak.ConcMolar2 * m / sumXn;
						curPeak.ConcMass2.Delta = curPeak.ConcMolar2.Delta * curPeak.ConcMass2.Value / curPeak.ConcMolar2.Value;
						curPeak.ConcVolume2 = curPeak.ConcMolar2 * z / sumXn2;
						curPeak.ConcVolume2.Delta = curPeak.ConcMolar2.Delta * curPeak.ConcVolume2.Value / curPeak.ConcMolar2.Value;
					}
					if (concType == Volume)
					{
						curPeak.ConcVolume = curPeak.Conc.Value / allConc2;
						curPeak.ConcVolume.Delta = curWithDelta
							? Math.Sqrt(((1 - 2*curPeak.Conc.Value/allConc2)*Math.Pow(curPeak.Conc.Delta*conv, 2) +
										Math.Pow(curPeak.Conc.Value/allConc2, 2)*allDelta2*Math.Pow(conv, 2))/
							  Math.Pow(allConc2*conv, 2))
							: conv*curPeak.Conc.Delta;
						curPeak.ConcMass = curPeak.ConcVolume * m / z / allVXn;
						curPeak.ConcMass.Delta = curPeak.ConcVolume.Delta * curPeak.ConcMass.Value / curPeak.ConcVolume.Value;
						curPeak.ConcMolar = curPeak.ConcVolume / z / allVXn2;
						curPeak.ConcMolar.Delta = curPeak.ConcVolume.Delta * curPeak.ConcMolar.Value / curPeak.ConcVolume.Value;

						curPeak.ConcVolume2 = curPeak.Conc2.Value / sumX1;
						curPeak.ConcVolume2.Delta = sumWithDelta
							? Math.Sqrt(((1 - 2 * curPeak.Conc2.Value / sumX1) * Math.Pow(curPeak.Conc2.Delta * conv, 2) +
										Math.Pow(curPeak.Conc2.Value / sumX1, 2) * sumDeltaX1 * Math.Pow(conv, 2)) /
							  Math.Pow(sumX1 * conv, 2))
							: conv * curPeak.Conc2.Delta;
						curPeak.ConcMass2 = curPeak.ConcVolume2 * m / z / sumVXn;
						curPeak.ConcMass2.Delta = curPeak.ConcVolume2.Delta * curPeak.ConcMass2.Value / curPeak.ConcVolume2.Value;
						curPeak.ConcMolar2 = curPeak.ConcVolume2 / z / sumVXn2;
						curPeak.ConcMolar2.Delta = curPeak.ConcVolume2.Delta * curPeak.ConcMolar2.Value / curPeak.ConcVolume2.Value;
					}
				}
			}
		}

		/// <summary>
		/// Расчет физических характеристк
		/// </summary>
		/// <param name="components"></param>
		/// <param name="settings"></param>
		/// <returns></returns>
		public static Gost31369Result21[] CalcPhysicalParameters(List<Gost31369Component> components, Gost31369Settings settings)
		{
			// Index 0 holds the ideal-gas variant (volume, densities and Wobbe without the
			// compressibility factor) and index 1 the real-gas variant using zb1; molar mass,
			// summation factor, compressibility and the molar and mass heats are identical in
			// both. X must be fractions, and Rxx and Rmm must follow the same component order as
			// the list.
			var physParams = new Gost31369Result21[] { new Gost31369Result21(), new Gost31369Result21() };

			var round = settings.Round;
			double sumXM = 0;
			double sumXS = 0;
			double sumXS0 = 0;
			double sumXHcg = 0;
			double sumXBHalf = 0;
			foreach (var component in components)
			{
				sumXM += component.X * component.M;
				sumXS += component.X * component.S;
				sumXS0 += component.X * component.S0;
				sumXHcg += component.X * component.Hcg;
				// B is the hydrogen atom count filled by SetComponents, so x·B·Enthalpy/2 is what
				// separates the low heat from the high one; e.g. B = 4, Enthalpy = 44 and Hcg =
				// 890 give 890 − 88 = 802.
				sumXBHalf += component.X * component.B * settings.Enthalpy.Value / 2;
			}
			var sumXHcn = sumXHcg - sumXBHalf;
			// Mass-based heats divide the molar sums by the mixture molar mass ΣxM.
			var hs = sumXHcg / sumXM;
			var hi = sumXHcn / sumXM;
			double sumMUx2 = 0;
			double sumX2Us2 = 0;
			double sumSUx2 = 0;
			double sumXUs2 = 0;
			double sumFactorVar = 0;
			double molarMassVarX = 0;
			double molarMassVarM = 0;
			double sumXUHcg2 = 0;
			double highMolarVar = 0;
			double sumXB = 0;

			var lowMolarVar = 0.0;
			var highMassVar = 0.0;
			var lowMassVar = 0.0;
			var highVolumeVar1 = 0.0;
			var lowVolumeVar1 = 0.0;
			var highVolumeVar2 = 0.0;
			var lowVolumeVar2 = 0.0;
			var sumXUs2Compress = 0.0;
			var highWobbeVar1 = 0.0;
			var highWobbeVar2 = 0.0;
			var lowWobbeVar1 = 0.0;
			var lowWobbeVar2 = 0.0;

			// Compressibility from the summation factors, z = 1 − (p/101.325)·(Σx·s)²; zb1 uses
			// factors at the measurement temperature and feeds every real-gas value, while zb0
			// uses factors at 0 and is only checked.
			var zb1 = 1 - settings.Pressure/101.325 * Math.Pow(sumXS, 2);
			var zb0 = 1 - settings.Pressure/101.325 * Math.Pow(sumXS0, 2);
			// A zb0 below 0.9 adds a message cell to result 0 only; the calculation continues.
			if (zb0 < 0.9) physParams[0].Messages.AddCell(Resources.Gost31369CompressFactorError, "R");
			// Ideal molar volume R·T/p with T in kelvin; the real-gas volume scales it by zb1, so
			// zb1 = 0.998 shrinks it by 0.2 %.
			var vu0 = settings.R.Value * (settings.MeasurementTemperature + 273.15)/settings.Pressure;
			var vu = zb1 * vu0;
			// Relative density is ΣxM/Mair for the ideal gas and is multiplied by Zair/zb1 for the
			// real gas; densities are ΣxM over the ideal volume, divided by zb1 for the real one.
			var md0 = sumXM/settings.Mair.Value;
			var md = md0 * settings.Zair.Value/zb1;
			var den0 = sumXM / vu0;
			var den = den0 / zb1;
			double densityAbsVar2 = 0;
			foreach (var component in components)
			{
				// Per-component low heat used by the diagonal terms below.
				var hcn = component.Hcg - settings.Enthalpy.Value * component.B / 2;

				sumMUx2 += Math.Pow(component.M * component.Ux, 2);
				sumX2Us2 += Math.Pow(component.X, 2) * Math.Pow(component.Us, 2);
				sumSUx2 += Math.Pow(component.S * component.Ux, 2);
				sumXUs2 += Math.Pow(component.X * component.Us, 2);
				sumXUHcg2 += Math.Pow(component.X * component.UHcg, 2);
				// With a single (identity) correlation matrix only diagonal terms exist, so each
				// uncertainty sum is built here as Σ(coefficient·Ux)²; otherwise these sums come
				// from the full Rxx loop further down, and this loop only collects the parts that
				// do not depend on Rxx.
				if (settings.IsSingleCorrelationMatrix)
				{
					highMolarVar += Math.Pow(component.Hcg * component.Ux, 2);
				}
				sumXB += component.X * component.B;
				sumXUs2Compress += Math.Pow(component.X * component.Us, 2);
				if (!settings.IsSingleCorrelationMatrix) continue;

				lowMolarVar += Math.Pow(hcn * component.Ux, 2);
				highMassVar += Math.Pow((component.Hcg / sumXHcg - component.M / sumXM) * component.Ux, 2);
				lowMassVar += Math.Pow((hcn / sumXHcn - component.M / sumXM) * component.Ux, 2);
				highVolumeVar1 += Math.Pow(component.Hcg * component.Ux / sumXHcg, 2);
				lowVolumeVar1 += Math.Pow(hcn * component.Ux / sumXHcn, 2);
				// Real-gas terms add 2·s·Σxs/zb1 per component, which carries the dependence
				// through the compressibility; Wobbe terms add half of it and halve the molar-mass
				// term because the index divides by the square root of relative density.
				highVolumeVar2 += Math.Pow((component.Hcg / sumXHcg + 2 * component.S * sumXS / zb1) * component.Ux, 2);
				lowVolumeVar2 += Math.Pow((hcn / sumXHcn + 2 * component.S * sumXS / zb1) * component.Ux, 2);
				densityAbsVar2 += Math.Pow((component.M / sumXM + 2 * component.S * sumXS / zb1) * component.Ux, 2);
				highWobbeVar1 += Math.Pow((component.Hcg / sumXHcg - component.M / (2 * sumXM)) * component.Ux, 2);
				highWobbeVar2 += Math.Pow((component.Hcg / sumXHcg + component.S * sumXS / zb1 - component.M / (2 * sumXM)) * component.Ux, 2);
				lowWobbeVar1 += Math.Pow((hcn / sumXHcn - component.M / (2 * sumXM)) * component.Ux, 2);
				lowWobbeVar2 += Math.Pow((hcn / sumXHcn + component.S * sumXS / zb1 - component.M / (2 * sumXM)) * component.Ux, 2);
			}
			// Relative variance that the summation factors' own uncertainties Us add through zb1:
			// (2·Σxs)²·Σ(x·Us)²/zb1².
			var compressVar = 4 * Math.Pow(sumXS, 2) * sumXUs2Compress / Math.Pow(zb1, 2);

			// Теплота сгорания объемная высшая (идеальный газ)
			var Cb11 = sumXHcg / vu0;
			// Теплота сгорания объемная низшая (идеальный газ)
			var Cb12 = sumXHcn / vu0;
			// Теплота сгорания объемная высшая (реальный газ)
			var Cb21 = sumXHcg / vu;
			// Теплота сгорания объемная низшая (реальный газ)
			var Cb22 = sumXHcn / vu;

			// Wobbe indices divide a volume heat by the square root of relative density, ideal
			// ones by md0 and real ones by md; 40 with md0 = 0.64 gives 40/0.8 = 50.
			var Cb11relHcg = Cb11 / Math.Sqrt(md0);
			var Cb12relHcn = Cb12 / Math.Sqrt(md0);
			var Cb21relHcg = Cb21 / Math.Sqrt(md);
			var Cb22relHcn = Cb22 / Math.Sqrt(md);

			// A null Rxx makes both lengths 0 and skips the loop, leaving the matrix-based sums at
			// zero. Rmm is indexed with Rxx's bounds and components with both, so both matrices
			// and the list must be at least that large.
			var intMatrixXXLength = settings.Rxx?.GetLength(0) ?? 0;
			var intMatrixXXLength2 = settings.Rxx?.GetLength(1) ?? 0;
			for (var i = 0; i < intMatrixXXLength; i++)
			{
				for (var j = 0; j < intMatrixXXLength2; j++)
				{
					// Each iteration adds one covariance term c_i·u_i·c_j·u_j·R_ij; with Rxx's
					// diagonal set to 1 by CalcCorellationMatrixComponents, it also supplies the
					// squared terms that the single-matrix path adds in the loop above.
					var mRIX = components[i].M;
					var mRJJ = components[j].M;
					var mRIX_Ux = components[i].Um;
					var mRJJ_Ux = components[j].Um;
					var mFracIDX = components[i].X;
					var mFracJDX = components[j].X;
					var dFracIDX = components[i].Ux;
					var dFracJDX = components[j].Ux;
					var mLimIDX = components[i].S;
					var mLimJDX = components[j].S;
					var mHcgI = components[i].Hcg;
					var mHcgJ = components[j].Hcg;
					molarMassVarX += mRIX * mRJJ * dFracIDX * dFracJDX * settings.Rxx[i, j];
					// The molar-mass part always uses Rmm with the molar-mass uncertainties Um,
					// whatever the flag.
					molarMassVarM += mFracIDX * mFracJDX * mRIX_Ux * mRJJ_Ux * settings.Rmm[i, j];
					sumFactorVar += mLimIDX * dFracIDX * mLimJDX * dFracJDX * settings.Rxx[i, j];
					// In single-matrix mode the heat terms were already summed per component, so
					// they are not added again from the matrix.
					if (settings.IsSingleCorrelationMatrix) continue;

					var hcnI = components[i].Hcg - settings.Enthalpy.Value * components[i].B / 2;
					var hcnJ = components[j].Hcg - settings.Enthalpy.Value * components[j].B / 2;
					highMolarVar += mHcgI * dFracIDX * mHcgJ * dFracJDX * settings.Rxx[i, j];
					lowMolarVar += hcnI * dFracIDX * dFracJDX * settings.Rxx[i, j] * hcnJ;
					highMassVar += (mHcgI / sumXHcg - mRIX / sumXM) * dFracIDX * (mHcgJ / sumXHcg - mRJJ / sumXM) * dFracJDX * settings.Rxx[i, j];
					lowMassVar += (hcnI / sumXHcn - mRIX / sumXM) * dFracIDX * (hcnJ / sumXHcn - mRJJ / sumXM) * dFracJDX * settings.Rxx[i, j];
					highVolumeVar1 += mHcgI / sumXHcg * dFracIDX * (mHcgJ / sumXHcg) * dFracJDX * settings.Rxx[i, j];
					lowVolumeVar1 += hcnI / sumXHcn * dFracIDX * (hcnJ / sumXHcn) * dFracJDX * settings.Rxx[i, j];
					highVolumeVar2 += (mHcgI / sumXHcg + 2 * mLimIDX * sumXS / zb1) * dFracIDX * (mHcgJ / sumXHcg + 2 * mLimJDX * sumXS / zb1) * dFracJDX * settings.Rxx[i, j];
					lowVolumeVar2 += (hcnI / sumXHcn + 2 * mLimIDX * sumXS / zb1) * dFracIDX * (hcnJ / sumXHcn + 2 * mLimJDX * sumXS / zb1) * dFracJDX * settings.Rxx[i, j];
					densityAbsVar2 += (mRIX / sumXM + 2 * mLimIDX * sumXS / zb1) * dFracIDX * (mRJJ / sumXM + 2 * mLimJDX * sumXS / zb1) * dFracJDX * settings.Rxx[i, j];
					highWobbeVar1 += (mHcgI / sumXHcg - mRIX / (2 * sumXM)) * dFracIDX * (mHcgJ / sumXHcg - mRJJ / (2 * sumXM)) * dFracJDX * settings.Rxx[i, j];
					highWobbeVar2 += (mHcgI / sumXHcg - mRIX / (2 * sumXM) + mLimIDX * sumXS / zb1) * dFracIDX * (mHcgJ / sumXHcg - mRJJ / (2 * sumXM) + mLimJDX * sumXS / zb1) * dFracJDX * settings.Rxx[i, j];
					lowWobbeVar1 += (hcnI / sumXHcn - mRIX / (2 * sumXM)) * dFracIDX * (hcnJ / sumXHcn - mRJJ / (2 * sumXM)) * dFracJDX * settings.Rxx[i, j];
					lowWobbeVar2 += (hcnI / sumXHcn - mRIX / (2 * sumXM) + mLimIDX * sumXS / zb1) * dFracIDX * (hcnJ / sumXHcn - mRJJ / (2 * sumXM) + mLimJDX * sumXS / zb1) * dFracJDX * settings.Rxx[i, j];
				}
			}
			
			// Picks which computed sum counts: single mode takes the diagonal sums ΣS²Ux² and
			// ΣM²Ux², matrix mode the Rxx sums; both add the summation-factor and Rmm molar-mass
			// parts.
			sumFactorVar = settings.IsSingleCorrelationMatrix ? sumSUx2 + sumXUs2 : sumFactorVar + sumX2Us2;
			var molarMassVar = settings.IsSingleCorrelationMatrix ? sumMUx2 + molarMassVarM : molarMassVarX + molarMassVarM;
			// Relative variance of the gas constant, added to every quantity that uses the molar
			// volume.
			var rRel2 = Math.Pow(settings.R.Delta / settings.R.Value, 2);
			// Relative variance from the enthalpy value's uncertainty, weighted by Σx·B/2 over the
			// low molar heat; used only by the low mass, volume and Wobbe values.
			var enthalpyTerm = Math.Pow(sumXB / (2 * sumXHcn), 2) * Math.Pow(settings.Enthalpy.Delta, 2);
			// Air terms are halved because Wobbe depends on the square root of relative density.
			var airTerm = Math.Pow(settings.Mair.Delta / (2 * settings.Mair.Value), 2) + Math.Pow(settings.Zair.Delta / (2 * settings.Zair.Value), 2);

			// Ур.21 - молярная масса
			var molarMassDelta = Math.Sqrt(molarMassVar);
			// Each quantity is stored twice in both results: plain with the base unit from GetUnit
			// with null settings, and Ext with the unit chosen by settings.ExtCalc; only the unit
			// argument passed differs.
			physParams[0].MolarMass = new Gost31369Param(sumXM, molarMassDelta, GetUnit(MolarMass, null), round);
			physParams[1].MolarMass = new Gost31369Param(sumXM, molarMassDelta, GetUnit(MolarMass, null), round);
			physParams[0].MolarMassExt = new Gost31369Param(sumXM, molarMassDelta, GetUnit(MolarMass, settings), round);
			physParams[1].MolarMassExt = new Gost31369Param(sumXM, molarMassDelta, GetUnit(MolarMass, settings), round);

			// Ур.23
			var U1 = Math.Sqrt(sumFactorVar);
			// Summation factor Σx·s with uncertainty U1, identical in both results.
			physParams[0].SumFactor = new DeltaValue() { Value = sumXS, Delta = U1};
			physParams[1].SumFactor = new DeltaValue() { Value = sumXS, Delta = U1};

			// Ур.24 - коэффициент сжимаемости
			var Uza = 2 * physParams[0].SumFactor.Value * U1;
			// Uncertainty of zb1 taken as 2·Σxs·U1; e.g. 0.045 and 0.001 give 0.00009.
			physParams[0].CompressFactor = new Gost31369Param(zb1, Uza, "-", round);
			physParams[1].CompressFactor = new Gost31369Param(zb1, Uza, "-", round);


			// The uncertainty of the tabulated high heats, Σ(x·UHcg)², is added once after the
			// matrix terms.
			highMolarVar += sumXUHcg2;
			// Ур.40
			var delta1 = Math.Sqrt(highMolarVar);
			// Molar heats carry an absolute uncertainty, the same in all four params.
			physParams[0].HighCombustionHeatMolar = new Gost31369Param(sumXHcg, delta1,
				GetUnit(CombustionHeatMolar, null), round);
			physParams[1].HighCombustionHeatMolar = new Gost31369Param(sumXHcg, delta1,
				GetUnit(CombustionHeatMolar, null), round);
			physParams[0].HighCombustionHeatMolarExt = new Gost31369Param(sumXHcg, delta1,
				GetUnit(CombustionHeatMolar, settings), round);
			physParams[1].HighCombustionHeatMolarExt = new Gost31369Param(sumXHcg, delta1,
				GetUnit(CombustionHeatMolar, settings), round);

			// Ур.41
			lowMolarVar += sumXUHcg2 + Math.Pow(sumXB / 2, 2) * Math.Pow(settings.Enthalpy.Delta, 2);
			// The low molar heat also carries the enthalpy uncertainty through (Σx·B/2)².
			var delta2 = Math.Sqrt(lowMolarVar);
			physParams[0].LowCombustionHeatMolar = new Gost31369Param(sumXHcn, delta2, GetUnit(CombustionHeatMolar, null), round);
			physParams[1].LowCombustionHeatMolar = new Gost31369Param(sumXHcn, delta2, GetUnit(CombustionHeatMolar, null), round);
			physParams[0].LowCombustionHeatMolarExt = new Gost31369Param(sumXHcn, delta2, GetUnit(CombustionHeatMolar, settings), round);
			physParams[1].LowCombustionHeatMolarExt = new Gost31369Param(sumXHcn, delta2, GetUnit(CombustionHeatMolar, settings), round);


			// Ур.42
			highMassVar += sumXUHcg2 / Math.Pow(sumXHcg, 2) + molarMassVarM / Math.Pow(sumXM, 2);
			// From here the variances are relative, and each uncertainty is sqrt(variance) times
			// the value; a relative variance of 1e-6 on 50 gives 0.05.
			var delta3 = Math.Sqrt(highMassVar) * hs;
			physParams[0].HighCombustionHeatMass = new Gost31369Param(hs, delta3, GetUnit(CombustionHeatMass, null), round);
			physParams[1].HighCombustionHeatMass = new Gost31369Param(hs, delta3, GetUnit(CombustionHeatMass, null), round);
			physParams[0].HighCombustionHeatMassExt = new Gost31369Param(hs, delta3, GetUnit(CombustionHeatMass, settings), round);
			physParams[1].HighCombustionHeatMassExt = new Gost31369Param(hs, delta3, GetUnit(CombustionHeatMass, settings), round);

			// Ур.43
			lowMassVar += sumXUHcg2 / Math.Pow(sumXHcn, 2) + molarMassVarM / Math.Pow(sumXM, 2) + enthalpyTerm;
			var delta4 = Math.Sqrt(lowMassVar) * hi;
			physParams[0].LowCombustionHeatMass = new Gost31369Param(hi, delta4, GetUnit(CombustionHeatMass, null), round);
			physParams[1].LowCombustionHeatMass = new Gost31369Param(hi, delta4, GetUnit(CombustionHeatMass, null), round);
			physParams[0].LowCombustionHeatMassExt = new Gost31369Param(hi, delta4, GetUnit(CombustionHeatMass, settings), round);
			physParams[1].LowCombustionHeatMassExt = new Gost31369Param(hi, delta4, GetUnit(CombustionHeatMass, settings), round);


			// Ур.50 - 1ый способ
			highVolumeVar1 += sumXUHcg2 / Math.Pow(sumXHcg, 2) + rRel2;
			// The first way fills only result 0 with the ideal-gas volume heat; the second way
			// fills result 1 with the real-gas heat and adds compressVar.
			var delta5 = Math.Sqrt(highVolumeVar1) * Cb11;
			physParams[0].HighCombustionHeatVolume = new Gost31369Param(Cb11, delta5, GetUnit(CombustionHeatVolume, null), round);
			physParams[0].HighCombustionHeatVolumeExt = new Gost31369Param(Cb11, delta5, GetUnit(CombustionHeatVolume, settings), round);

			// Ур.50 - 2ой способ
			highVolumeVar2 += sumXUHcg2 / Math.Pow(sumXHcg, 2) + compressVar + rRel2;
			var delta6 = Math.Sqrt(highVolumeVar2) * Cb21;
			physParams[1].HighCombustionHeatVolume = new Gost31369Param(Cb21, delta6, GetUnit(CombustionHeatVolume, null), round);
			physParams[1].HighCombustionHeatVolumeExt = new Gost31369Param(Cb21, delta6, GetUnit(CombustionHeatVolume, settings), round);

			// Ур.48 - 1ый способ
			lowVolumeVar1 += sumXUHcg2 / Math.Pow(sumXHcn, 2) + rRel2 + enthalpyTerm;
			var delta7 = Math.Sqrt(lowVolumeVar1) * Cb12;
			physParams[0].LowCombustionHeatVolume = new Gost31369Param(Cb12, delta7, GetUnit(CombustionHeatVolume, null), round);
			physParams[0].LowCombustionHeatVolumeExt = new Gost31369Param(Cb12, delta7, GetUnit(CombustionHeatVolume, settings), round);

			// Ур.48 -  2ой способ
			lowVolumeVar2 += sumXUHcg2 / Math.Pow(sumXHcn, 2) + compressVar + rRel2 + enthalpyTerm;
			var delta8 = Math.Sqrt(lowVolumeVar2) * Cb22;
			physParams[1].LowCombustionHeatVolume = new Gost31369Param(Cb22, delta8, GetUnit(CombustionHeatVolume, null), round);
			physParams[1].LowCombustionHeatVolumeExt = new Gost31369Param(Cb22, delta8, GetUnit(CombustionHeatVolume, settings), round);

			// Ур.53 - 1ый способ
			var utd = Math.Pow(molarMassDelta / sumXM, 2) + rRel2;
			// Ideal density: relative molar-mass variance plus the gas constant's.
			var delta9 = Math.Sqrt(utd) * den0;
			physParams[0].DensityAbs = new Gost31369Param(den0, delta9, GetUnit(DensityAbs, null), round);
			physParams[0].DensityAbsExt = new Gost31369Param(den0, delta9, GetUnit(DensityAbs, settings), round);

			// Ур.53 - 2ой способ
			densityAbsVar2 += molarMassVarM / Math.Pow(sumXM, 2) + compressVar + rRel2;
			var delta10 = Math.Sqrt(densityAbsVar2) * den;
			physParams[1].DensityAbs = new Gost31369Param(den, delta10, GetUnit(DensityAbs, null), round);
			physParams[1].DensityAbsExt = new Gost31369Param(den, delta10, GetUnit(DensityAbs, settings), round);

			// Ур.55 - 1ый способ
			var utdPDens = Math.Pow(molarMassDelta / sumXM, 2) + Math.Pow(settings.Mair.Delta / settings.Mair.Value, 2) + Math.Pow(settings.Zair.Delta / settings.Zair.Value, 2);
			// Ideal relative density: molar-mass and air relative variances only, since md0 does
			// not depend on R.
			var deltaPDens = Math.Sqrt(utdPDens) * md0;
			physParams[0].DensityRel = new Gost31369Param(md0, deltaPDens, "%", round);

			// Ур.55 - 2ой способ
			var utdPDensRel = Math.Pow(delta10 / den, 2) - rRel2 + Math.Pow(settings.Mair.Delta / settings.Mair.Value, 2) + Math.Pow(settings.Zair.Delta / settings.Zair.Value, 2);
			// Real relative density reuses the real density's relative variance, removes the
			// gas-constant part because md does not depend on R, and adds the air terms.
			var deltaPDensRel = Math.Sqrt(utdPDensRel) * md;
			physParams[1].DensityRel = new Gost31369Param(md, deltaPDensRel, "%", round);

			// Ур.56 - 1ый способ
			highWobbeVar1 += sumXUHcg2 / Math.Pow(sumXHcg, 2) + molarMassVarM / (4 * Math.Pow(sumXM, 2)) + rRel2 + airTerm;
			// Molar-mass and compressibility contributions are divided by 4 here because of the
			// square-root dependence.
			var delta11 = Math.Sqrt(highWobbeVar1) * Cb11relHcg;
			physParams[0].HighWobbe = new Gost31369Param(Cb11relHcg, delta11, GetUnit(CombustionHeatVolume, null), round);
			physParams[0].HighWobbeExt = new Gost31369Param(Cb11relHcg, delta11, GetUnit(CombustionHeatVolume, settings), round);

			// Ур.56 - 2ой способ
			highWobbeVar2 += sumXUHcg2 / Math.Pow(sumXHcg, 2) + molarMassVarM / (4 * Math.Pow(sumXM, 2)) + compressVar / 4 + rRel2 + airTerm;
			var delta12 = Math.Sqrt(highWobbeVar2) * Cb21relHcg;
			physParams[1].HighWobbe = new Gost31369Param(Cb21relHcg, delta12, GetUnit(CombustionHeatVolume, null), round);
			physParams[1].HighWobbeExt = new Gost31369Param(Cb21relHcg, delta12, GetUnit(CombustionHeatVolume, settings), round);

			// Ур.57 - 1ый способ
			lowWobbeVar1 += sumXUHcg2 / Math.Pow(sumXHcn, 2) + molarMassVarM / (4 * Math.Pow(sumXM, 2)) + rRel2 + airTerm + enthalpyTerm;
			var delta13 = Math.Sqrt(lowWobbeVar1) * Cb12relHcn;
			physParams[0].LowWobbe = new Gost31369Param(Cb12relHcn, delta13, GetUnit(CombustionHeatVolume, null), round);
			physParams[0].LowWobbeExt = new Gost31369Param(Cb12relHcn, delta13, GetUnit(CombustionHeatVolume, settings), round);

			// Ур.57 - 2ой способ
			lowWobbeVar2 += sumXUHcg2 / Math.Pow(sumXHcn, 2) + molarMassVarM / (4 * Math.Pow(sumXM, 2)) + compressVar / 4 + rRel2 + airTerm + enthalpyTerm;
			var delta14 = Math.Sqrt(lowWobbeVar2) * Cb22relHcn;
			physParams[1].LowWobbe = new Gost31369Param(Cb22relHcn, delta14, GetUnit(CombustionHeatVolume, null), round);
			physParams[1].LowWobbeExt = new Gost31369Param(Cb22relHcn, delta14, GetUnit(CombustionHeatVolume, settings), round);
			return physParams;
		}

		#region API функции

		/// <summary>
		/// Расчет относительной неопределенности численных значений молярных масс
		/// компонентов.
		/// </summary>
		/// <param name="molarMassUncerts">Информация о неопределенностях численных значений молярных масс</param>
		/// <returns>Относительная неопределенность численного значения молярной массы смеси</returns>
		public static double CalcMolarMassUncert(List<MolarMassUncertainty> molarMassUncerts)
		{
			// Both loops cover every entry.
			for (var i = 0; i < molarMassUncerts.Count; i++)
			{
				// r is built from the five coefficient pairs A…E of entries i and j and entry i's
				// uncertainties Ua…Ue, divided by the product of both molar-mass uncertainties; a
				// 0/0 gives NaN, which becomes 0.
				for (var j = 0; j < molarMassUncerts.Count; j++)
				{
					var xA = molarMassUncerts[i].A;
					var yA = molarMassUncerts[j].A;
					var xUa = molarMassUncerts[i].Ua;
					var xB = molarMassUncerts[i].B;
					var yB = molarMassUncerts[j].B;
					var xUb = molarMassUncerts[i].Ub;
					var xC = molarMassUncerts[i].C;
					var yC = molarMassUncerts[j].C;
					var xUc = molarMassUncerts[i].Uc;
					var xD = molarMassUncerts[i].D;
					var yD = molarMassUncerts[j].D;
					var xUd = molarMassUncerts[i].Ud;
					var xE = molarMassUncerts[i].E;
					var yE = molarMassUncerts[j].E;
					var xUe = molarMassUncerts[i].Ue;
					var xMD = molarMassUncerts[i].MolarMass.Delta;
					var yMD = molarMassUncerts[j].MolarMass.Delta;
					var r = (xA * yA * Math.Pow(xUa, 2) + xB * yB * Math.Pow(xUb, 2) + xC * yC * Math.Pow(xUc, 2) + xD * yD * Math.Pow(xUd, 2) + xE * yE * Math.Pow(xUe, 2)) / (xMD * yMD);
					if (double.IsNaN(r)) r = 0.0;
					molarMassUncerts[i].R = r;
					molarMassUncerts[j].R = r;
				}
			}
			var summa = 0.0;
			// Sums M_i·M_j·u_i·u_j·R_ij with u the ConcUncert2 of each entry. Example: M = 16 and
			// 30, u = 0.01 and 0.005, r = 0.5 give 0.0256 + 0.0225 + 2·0.012 = 0.0721.
			var rMatrix = CalcCorellationMatrix(molarMassUncerts);
			for (var i = 0; i < molarMassUncerts.Count; i++)
			{
				for (var j = 0; j < molarMassUncerts.Count; j++)
				{
					var xA = molarMassUncerts[i].MolarMass.Value;
					var yA = molarMassUncerts[j].MolarMass.Value;
					var xUa = molarMassUncerts[i].ConcUncert2;
					var yUa = molarMassUncerts[j].ConcUncert2;
					var r = rMatrix[i, j];
					if (double.IsNaN(r)) r = 0.0;
					var d = i == j ? 1 : 0;
					// The diagonal term is counted once, through d; off-diagonal terms use r.
					var su = xA * yA * xUa * yUa * d + xA * yA * xUa * yUa * (1 - d) * r;
					summa += su;
				}

			}
			return summa;
		}


		/// <summary>
		/// Получение единицы измерения расчета
		/// </summary>
		private static string GetUnit(string key, Gost31369Settings settings = null)
		{
			// Builds the case label by joining the quantity key with settings.ExtCalc, or with
			// None when settings is null; e.g. CombustionHeatMass with ExtCalc Kwh matches the Kwh
			// case. Molar mass and absolute density return the SI label for the Calorie and Kwh
			// suffixes, and any unmatched combination returns an empty string.
			var calcType = settings == null ? None : settings.ExtCalc;
			var key1 = key + calcType;
			switch (key1)
			{
				case "MolarMass" + None:
				case "MolarMass" + Calorie:
				case "MolarMass" + Kwh:
					return Resources.Gost31369MolarMassSi;
				case "MolarMass" + English:
					return Resources.Gost31369MolarMassEng;
				case "CombustionHeatMolar" + None:
					return Resources.Gost31369CombustionHeatMolarSi;
				case "CombustionHeatMolar" + Calorie:
					return Resources.Gost31369CombustionHeatMolarCalorie;
				case "CombustionHeatMolar" + Kwh:
					return Resources.Gost31369CombustionHeatMolarKwh;
				case "CombustionHeatMolar" + English:
					return Resources.Gost31369CombustionHeatMolarEng;
				case "CombustionHeatMass" + None:
					return Resources.Gost31369CombustionHeatMassSi;
				case "CombustionHeatMass" + Calorie:
					return Resources.Gost31369CombustionHeatMassCalorie;
				case "CombustionHeatMass" + Kwh:
					return Resources.Gost31369CombustionHeatMassKwh;
				case "CombustionHeatMass" + English:
					return Resources.Gost31369CombustionHeatMassEng;
				case "CombustionHeatVolume" + None:
					return Resources.Gost31369CombustionHeatVolumeSi;
				case "CombustionHeatVolume" + Calorie:
					return Resources.Gost31369CombustionHeatVolumeCalorie;
				case "CombustionHeatVolume" + Kwh:
					return Resources.Gost31369CombustionHeatVolumeKwh;
				case "CombustionHeatVolume" + English:
					return Resources.Gost31369CombustionHeatVolumeEng;
				case "Wobbe" + None:
					return Resources.Gost31369CombustionHeatVolumeSi;
				case "Wobbe" + Calorie:
					return Resources.Gost31369CombustionHeatVolumeCalorie;
				case "Wobbe" + Kwh:
					return Resources.Gost31369CombustionHeatVolumeKwh;
				case "Wobbe" + English:
					return Resources.Gost31369CombustionHeatVolumeEng;
				case "DensityAbs" + None:
				case "DensityAbs" + Calorie:
				case "DensityAbs" + Kwh:
					return Resources.Gost31369DensityAbsSi;
				case "DensityAbs" + English:
					return Resources.Gost31369DensityAbsEng;
			}
			return "";
		}

		/// <summary>
		/// Returns fixed value and uncertainty pairs for temperatures 0, 15 and 15.55 and one more
		/// pair for any other temperature; the 1e-15 tolerance means only those exact inputs match,
		/// so 15.5 or 20 get the last pair.
		/// </summary>
		private static DeltaValue GetZair(double temperature)
		{
			if (temperature.IsEqual(0, 1e-15)) return new DeltaValue() { Value = 0.999419, Delta = 0.000015 };
			if (temperature.IsEqual(15, 1e-15)) return new DeltaValue() { Value = 0.999595, Delta = 0.000015 };
			if (temperature.IsEqual(15.55, 1e-15)) return new DeltaValue() { Value = 0.999601, Delta = 0.000015 };
			return new DeltaValue() { Value = 0.999645, Delta = 0.000015 };
		}

		/// <summary>
		/// Получение необходимого набора данных для расчета
		/// </summary>
		/// <param name="allPeaks"></param>
		/// <param name="settings"></param>
		/// <returns></returns>
		public static List<Gost31369Component> SetComponents(List<PeakWrapper> allPeaks, Gost31369Settings settings)
		{
			// Builds one component per distinct peak name from the first peak with that name, in
			// first-appearance order, taking composition from ConcMolar2 and Conc2, so
			// GetMolarMassVolumeConc must have run. The molar-mass uncertainty records gathered
			// alongside become settings.Rmm, aligned index by index with the returned list.
			var result = new List<Gost31369Component>();
			var molarMassUncerts = new List<MolarMassUncertainty>();
			// Used only for a peak whose name the reference package treats as a synonym of air.
			var deltaMolarMassAir = GetConstantRef(settings.Reference, Mair).Delta;
			var groupPeaks = from p in allPeaks group p by p.Name;
			foreach (var group in groupPeaks)
			{
				var curPeak = allPeaks.FirstOrDefault(p => p.Name == group.Key);
				if (curPeak == null) continue;
				// Air uses the constructor taking the atom molar masses and the air uncertainty;
				// every other peak uses the one taking the peak itself.
				var molarMassUncert = !settings.Reference.IsRefSynonim(curPeak.Name, "air") ?
					new MolarMassUncertainty(curPeak, Id, settings.AtomMolarMass) :
					new MolarMassUncertainty(settings.AtomMolarMass, deltaMolarMassAir);
				// ConcUncert2 is what CalcMolarMassUncert reads as each entry's concentration
				// uncertainty.
				molarMassUncert.ConcUncert2 = curPeak.ConcMolar2.Delta;
				var molarMass = molarMassUncert.MolarMass.Value;
				molarMassUncerts.Add(molarMassUncert);
				// B counts H atoms in the formula for the low-heat calculation; the summation
				// factor is read at the measurement temperature for S and Us and at 0 for S0,
				// which gives zb0.
				result.Add(new Gost31369Component()
				{
					Name = curPeak.Name,
					X = curPeak.ConcMolar2.Value,
					Ux = curPeak.ConcMolar2.Delta,
					Xk = curPeak.Conc2.Value,
					Uxk = curPeak.Conc2.Delta,
					M = molarMass,
					Um = molarMassUncert.MolarMass.Delta,
					S = curPeak.SumFactor(Id, settings.MeasurementTemperature).Value,
					S0 = curPeak.SumFactor(Id, 0).Value,
					B = molarMassUncert.Formula.AtomCount("H"),
					Hcg = curPeak.HighCombustionHeat(Id, settings.CombustionTemperature).Value,
					UHcg = curPeak.HighCombustionHeat(Id, settings.CombustionTemperature).Delta,
					Us = curPeak.SumFactor(Id, settings.MeasurementTemperature).Delta
				});
			}
			settings.Rmm = CalcCorellationMatrix(molarMassUncerts);
			return result;
		}

		/// <summary>
		/// Получение константы из справочников
		/// </summary>
		/// <param name="reference"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		private static DeltaValue GetConstantRef(ReferencePackage reference, string name)
		{
			// Takes the first row of the Constants table that holds the name as one of its cells;
			// cell 1 is the value and cell 2 the uncertainty, each NaN if it does not parse.
			// Returns null when no row matches or the row has fewer than three cells.
			var tbl = reference.GetTable(Constants);
			var con = tbl.FirstOrDefault(c => c.Contains(name));
			if (con == null || con.Count < 3) return null;
			return new DeltaValue { Value = con[1].ToDoubleSafe(double.NaN), Delta = con[2].ToDoubleSafe(double.NaN) };
		}
		/// <summary>
		/// Расчет корреляционной матрицы
		/// </summary>
		/// <param name="molarMassUncerts"></param>
		/// <returns></returns>
		public static double[,] CalcCorellationMatrix(List<MolarMassUncertainty> molarMassUncerts)
		{
			// Square matrix with 1 on the diagonal; an off-diagonal (i, j) entry is Σ over A…E of
			// coefficient_i·coefficient_j·u_i², using entry i's uncertainties, over the two
			// molar-mass uncertainties. A = 1 and 2, Ua = 0.001, other pairs 0 and deltas 0.001
			// and 0.002 give 2e-6/2e-6 = 1.
			var len = molarMassUncerts.Count;
			var matrix = new double[len, len];
			for (var i = 0; i < len; i++)
			{
				for (var j = 0; j < len; j++)
				{
					if (i == j) { matrix[i, j] = 1; continue; }

					var xA = molarMassUncerts[i].A;
					var yA = molarMassUncerts[j].A;
					var xUa = molarMassUncerts[i].Ua;
					var xB = molarMassUncerts[i].B;
					var yB = molarMassUncerts[j].B;
					var xUb = molarMassUncerts[i].Ub;
					var xC = molarMassUncerts[i].C;
					var yC = molarMassUncerts[j].C;
					var xUc = molarMassUncerts[i].Uc;
					var xD = molarMassUncerts[i].D;
					var yD = molarMassUncerts[j].D;
					var xUd = molarMassUncerts[i].Ud;
					var xE = molarMassUncerts[i].E;
					var yE = molarMassUncerts[j].E;
					var xUe = molarMassUncerts[i].Ue;
					var xMD = molarMassUncerts[i].MolarMass.Delta;
					var yMD = molarMassUncerts[j].MolarMass.Delta;

					matrix[i, j] = (xA * yA * Math.Pow(xUa, 2) + xB * yB * Math.Pow(xUb, 2) + xC * yC * Math.Pow(xUc, 2) + xD * yD * Math.Pow(xUd, 2) + xE * yE * Math.Pow(xUe, 2)) / (xMD * yMD);
				}
			}
			return matrix;
		}

		/// <summary>
		/// Расчет корреляционной матрицы - расчет концентраций компонентов (ChromAndTrap)
		/// </summary>
		/// <param name="allPeaks"></param>
		/// <param name="settings"></param>
		public static void CalcCorellationMatrixComponents(List<PeakWrapper> allPeaks, Gost31369Settings settings)
		{
			// Builds settings.Rxx, the correlation matrix of the component fractions, and may set
			// IsSingleCorrelationMatrix; it reads ConcMolar2 and Conc2, so GetMolarMassVolumeConc
			// must run first. An empty list returns at once and leaves Rxx unchanged.
			if (allPeaks.Count < 1) return;
			// One entry per component of every chromatogram, the first peak of each name, so the
			// matrix rows follow the component list that SetComponents builds.
			var peaks = from g in allPeaks.GroupBy(p => p.Name) let p = g.First() select new { X = new DeltaValue { Value = p.ConcMolar2.Value, Delta = p.ConcMolar2.Delta }, Xn = new DeltaValue { Value = p.Conc2.Value, Delta = p.Conc2.Delta }, p.Name };
			var arrPeaks = peaks.ToArray();
			int lenX = arrPeaks.Length;
			var matrix = new double[lenX, lenX];
			var Igs2 = 0.0;
			var sumXns = 0.0;
			foreach (var peak in arrPeaks)
			{
				// Igs2 sums the squared measured uncertainties of all components except the main
				// one; with no main component named it covers every component.
				if (peak.Name != settings.MainComponent) Igs2 += Math.Pow(peak.Xn.Delta, 2);
				sumXns += peak.Xn.Value;
			}
			var mainComponent = arrPeaks.FirstOrDefault(c => c.Name == settings.MainComponent);
			if (mainComponent != null)
			{
				// The main component's uncertainty is replaced with the quadrature sum of all
				// other components' measured uncertainties, in the original units.
				mainComponent.Xn.Delta = Math.Sqrt(Igs2);
			}
			// Percent input is scaled to fractions after the main component's delta is set, so
			// that delta is scaled with the rest; Igs2, a sum of squares, is divided by 100².
			if (settings.ConcUnit == ConcUnit.Percent)
			{
				sumXns /= 100;
				Igs2 /= 100 * 100;
				foreach (var peak in arrPeaks)
				{
					peak.Xn.Value /= 100;
					peak.Xn.Delta /= 100;
				}
			}
			// Identity mode is chosen only when no main component is named and the measured sum is
			// one within 1e-6; this method never clears the flag, so a true set earlier stays.
			if (string.IsNullOrEmpty(settings.MainComponent) && sumXns.IsEqual(1.0, 0.000001)) settings.IsSingleCorrelationMatrix = true;  
			for (var i = 0; i < lenX; i++)
			{
				for (var j = 0; j < lenX; j++)
				{
					if (settings.IsSingleCorrelationMatrix)
					{
						matrix[i, j] = (i == j ? 1 : 0);
						continue;
					}
					// Without a main component, off-diagonal correlations come from normalising by
					// the common sum: (−x_i·u_nj² − x_j·u_ni² + x_i·x_j·Igs2)/S², divided by the
					// two fraction uncertainties.
					if (string.IsNullOrEmpty(settings.MainComponent))
					{
						if (i == j)
						{
							matrix[i, j] = 1;
						}
						else
						{
							var xi = arrPeaks[i].X.Value;
							var deltaXni = arrPeaks[i].Xn.Delta;
							var deltaXi = arrPeaks[i].X.Delta;
							var xj = arrPeaks[j].X.Value;
							var deltaXnj = arrPeaks[j].Xn.Delta;
							var deltaXj = arrPeaks[j].X.Delta;

							var summ = (-xi * Math.Pow(deltaXnj, 2) - xj * Math.Pow(deltaXni, 2) + xi * xj * Igs2) / Math.Pow(sumXns, 2);
							matrix[i, j] = summ / (deltaXi * deltaXj);
						}
					}
					else
					{
						// With a main component only pairs involving it are correlated, as
						// −u_other/u_main; other uncertainties 0.3 and 0.4 give u_main = 0.5 and
						// correlations −0.6 and −0.8.
						if (i == j)
						{
							matrix[i, j] = 1;
						}
						else
						{
							matrix[i, j] = 0;
							if (arrPeaks[i].Name == settings.MainComponent || arrPeaks[j].Name == settings.MainComponent)
							{
								var value = arrPeaks[i].Name == settings.MainComponent ? arrPeaks[j].Xn.Delta : arrPeaks[i].Xn.Delta;
								matrix[i, j] = -value / mainComponent.Xn.Delta;
							}
						}
					}
				}
			}
			// Replaces any previous matrix; CalcPhysicalParameters reads it by component index.
			settings.Rxx = matrix;
		}
		#endregion
	}
}
