using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Collections;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Mathematic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Details;


namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7 {
	/// <summary>
	/// Предмет: проверка сходимости <see cref="Analyse"/> и <see cref="AnalyseComponentMatrix"/>.
	/// </summary>
	public class ConvergenceA : EnumerableBase<List<ConvergenceA.Item>, ConvergenceA.Item> {
		#region TypeDeclarations

		/// <summary>
		/// Представляет <see cref="ConvergenceA"/> как элемент.
		/// </summary>
		public class Item {
			public string Name { get; private set; }
			public string Group { get; private set; }
			/// <summary>
			/// Концентрация по поверочной смеси.
			/// </summary>
			public double Concentration { get; private set; }
			/// <summary>
			/// Минимальное значение концентрации по методу ГОСТ 31371.1.
			/// </summary>
			public double ConcentrationMinimum { get; private set; }
			/// <summary>
			/// Максимальное значение концентрации по методу ГОСТ 31371.1.
			/// </summary>
			public double ConcentrationMaximum { get; private set; }
			public double Divergence { get; private set; }
			/// <summary>
			/// Расширенная абсолютная неопределённость.
			/// </summary>
			public double ExtAbsUncert { get; private set; }
			public int RoundTo { get; private set; }
			/// <summary>
			/// Концентрация соответствует справочным данным?
			/// </summary>
			public bool IsConcentrationConform() {
				// NaN bounds are swapped for -1 and 101, which lie outside any percentage, so a
				// missing limit never rejects a concentration.
				return (Concentration >= AuxMath.SwapNaN(ConcentrationMinimum, -1.0) && Concentration <= AuxMath.SwapNaN(ConcentrationMaximum, 101));
			}
			/// <summary>
			/// Фабричный метод-конструктор.
			/// </summary>
			/// <param name="name">Имя контролируемого компонента.</param>
			/// <param name="c">Концентрация по поверочной смеси.</param>
			/// <param name="cmin">Минимальное значение концентрации по методу ГОСТ 31371.1.</param>
			/// <param name="cmax">Максимальное значение концентрации по методу ГОСТ 31371.1.</param>
			/// <param name="maxdiv">Пиковое значение расхождения.</param>
			/// <param name="uncert">Расширенная абсолютная неопределённость.</param>
			/// <returns>Вычисленный элемент <see cref="ConvergenceA.Item"/>.</returns>
			public static Item Make(string name, string group, double c, double cmin, double cmax, double maxdiv, double uncert, int roundto) {
				return new Item {
					Name = name,
					Group = group,
					Concentration = c,
					ConcentrationMinimum = cmin,
					ConcentrationMaximum = cmax,
					Divergence = maxdiv,
					ExtAbsUncert = uncert,
					RoundTo = roundto
				};
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Генерирует <see cref="ConvergenceA"/> по измеренной концентрации и поверочной смесе.
		/// </summary>
		/// <param name="middle">Пробный экземпляр <see cref="MiddleValue"/> (или <see cref="Check"/>).</param>
		/// <param name="matrix">Матрица концентраций компонентов (см. <see cref="AnalyseComponentMatrix.Build"/>).</param>
		/// <param name="calmix">Поверочная смесь.</param>
		/// <param name="options">Опции вычисления.</param>
		public ConvergenceA(Analyse middle, AnalyseComponentMatrix matrix, Calibration calmix, CalculationOptions options) {
			// The list is also stored as the enumerated backing store, so every item added below
			// becomes visible through this object.
			var items = impl = new List<ConvergenceA.Item>();
			var uncert = 0.0;
			CalibrationComponent calcomp;
			double maxdiv;
			int roundto;
			AnalyseComponent[] line;
			foreach (var cmpmid in middle.Components) {
				calcomp = calmix.Components.Find(cmpmid, options.DoGroupSummation);
				maxdiv = double.NaN;
				uncert = double.NaN;
				roundto = -1;
				line = matrix[cmpmid.Name];
				// With one analysis or none there is no spread, so divergence and uncertainty stay
				// NaN and RoundTo stays -1.
				if (line.Length > 1) {
					// Divergence is the max minus the min concentration across repeated analyses;
					// for 90.1, 90.4 and 90.2 it gives 0.3.
					maxdiv = line.Compute((v, c) => Math.Max(v, c.Concentration), double.MinValue)
						- line.Compute((v, c) => Math.Min(v, c.Concentration), double.MaxValue);
					// Undetected methane takes its variance from the sum over all other
					// components, since its value follows from theirs rather than from its own
					// readings.
					if (cmpmid.Reference.IsMethan && !cmpmid.IsDetectedByAnalyse()) {
						uncert = 0;
						foreach (var cmpmid2 in middle.Components) {
							if (cmpmid != cmpmid2) {
								var line2 = matrix[cmpmid2.Name];
								// Each squared deviation is divided by n-1, so the sum is the
								// sample variance around the middle value.
								Array.ForEach(line2, c => { uncert += Math.Pow(c.Concentration - cmpmid2.Concentration, 2) / (line2.Length-1); });
								uncert += __AmbientUncertaintyFactor(cmpmid2, options, calmix.Components.Find(cmpmid2, options.DoGroupSummation));
							}
						}
						// The factor 2 turns the combined standard deviation into an expanded
						// uncertainty.
						uncert = 2 * Math.Sqrt(uncert);
					} else {//не-метан или же метан обнаружен прибором
						uncert = 0;
						Array.ForEach(line, c => { uncert += Math.Pow(c.Concentration - cmpmid.Concentration, 2) / (line.Length-1); });
						uncert += __AmbientUncertaintyFactor(cmpmid, options, calcomp);
						uncert = 2 * Math.Sqrt(uncert);
					}
					// The first precision where the uncertainty reaches 3 units of the last digit
					// wins; for 0.05 it stops at 2, since 0.05 >= 0.03. If nothing reaches it, the
					// loop leaves 8.
					for (roundto = 0; roundto < 8; ++roundto) {
						if (uncert >= 3.0 / Math.Pow(10.0, roundto)) {
							break;
						}
					}
				}

				// Limits from the component take priority; the calibration mixture supplies them
				// only when they are NaN and a matching mixture component exists, otherwise they
				// stay NaN.
				var cmin = double.IsNaN(cmpmid.ConcentrationMinimum) && (calcomp != null) ? DeviationInspector.ConcentrationMinimum(calcomp.Concentration) : cmpmid.ConcentrationMinimum;
				var cmax = double.IsNaN(cmpmid.ConcentrationMaximum) && (calcomp != null) ? DeviationInspector.ConcentrationMaximum(calcomp.Concentration) : cmpmid.ConcentrationMaximum;

				items.Add(Item.Make(cmpmid.Name, cmpmid.Group, cmpmid.Concentration, cmin, cmax, maxdiv, uncert, roundto));
			}
		}

		/// <summary>
		/// Вычисляет фактор неопределённости измерения концентрации компонента.
		/// </summary>
		/// <param name="calcomp">Подходящий по имени компонент поверочной смеси.</param>
		private double __AmbientUncertaintyFactor(AnalyseComponent cmpmid, CalculationOptions options, CalibrationComponent calcomp) {
			// Relative uncertainties in percent are squared and summed, divided by 3, turned back
			// to a fraction by 100² and scaled by the squared concentration, which yields a
			// variance in concentration units.
			return
				Math.Abs(Math.Pow(calcomp == null ? 0 : calcomp.PassportUncertainty / calcomp.Concentration * 100, 2)
					+ Math.Pow(options.RelUncertAmbientTemperature, 2)
					+ Math.Pow(options.RelUncertAmbientPressure, 2)
					+ Math.Pow(options.RelUncertDetectorNonlinearity, 2)
					+ Math.Pow(options.RelUncertOther, 2)) / 3 / Math.Pow(100.0, 2) * Math.Pow(cmpmid.Concentration, 2);
		}

		#endregion
	}
}
