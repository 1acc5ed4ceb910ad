/*
 * Derives the gas composition from the checked runs in a fixed sequence driven entirely by the
 * constructor. Each run is wrapped as an RFentaNixInjection, and the runs are checked for the same
 * positive-response components and the same calibration. Concentrations are then recalculated,
 * optionally air-corrected, normalised and finally averaged per component name across runs.
 * Alongside this it runs the calibration check, the optional ISO6976 and OST calculations, peak
 * resolution and signal-to-noise. Results are read afterwards through the public properties; a
 * failed check leaves the later results null, with the reason in Remark.
 */
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST_P_53367_2009;
using Rennodex.NaturalGas.Plugins.Utils;
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
	public class RFentaNixCalculation : BaseCalculation<PluginFentaNixSettings>
	{
		/// <summary>
		/// Градуировочная проверка
		/// </summary>
		public RFentaNixGradCheck GradCheck { get; private set; }
		/// <summary>
		/// Сигно/шум
		/// </summary>
		public List<SignalNoiseComponent> SignalNoiseComponents { get; private set; }
		/// <summary>
		/// Разделение
		/// </summary>
		public List<ResolutionCheck> Resolution { get; private set; }
		/// <summary>
		/// Метод ОСТ для 15339
		/// </summary>
		public CalcOst Ost { get; private set; }
		/// <summary>
		/// Расчет по ISO
		/// </summary>
		public Calculation31369 Iso6976 { get; private set; }
		
		/// <summary>
		/// Расчет по 31369
		/// </summary>
		public Calculation31369 Calculation31369 { get; private set; }

		public List<RFentaNixMiddleComponent> MiddleComponents { get; private set; }
		public List<RFentaNixInjection> RFentaNixInjections { get; private set; }
		public List<RFentaNixInjection> SourceRecalcData { get; private set; }

		public Remark<RFentaNixRemark> Remark { get; private set; }

		public RFentaNixCalculation(CalculationData data)
			: base(data)
		{
			RFentaNix.NeedInitReference = true;
			RFentaNixInjections = new List<RFentaNixInjection>();
			MiddleComponents = new List<RFentaNixMiddleComponent>();
			Remark = new Remark<RFentaNixRemark>();
			SourceRecalcData = new List<RFentaNixInjection>();
			// IsComponentIdenty must run first, because it is also what fills RFentaNixInjections,
			// which every later step iterates.
			if (!IsComponentIdenty())
			{
				// On this mismatch, or on the calibration mismatch below, the constructor stops.
				// GradCheck, Resolution and the other results stay null and MiddleComponents stays
				// empty.
				Remark += RFentaNixRemark.HaveDifferentComponents;
				return;
			}

			if (!Helper.IsSameGrad(CheckChroms, AllChroms))
			{
				Remark += RFentaNixRemark.HaveDifferentGrad;
				return;
			}

			CheckGrad();
			// Order matters here. RecalcConcentration sets Kmid, which the N2 correction uses to
			// turn the corrected area back into a concentration. Normalisation follows the
			// correction, so the reduced N2 and zeroed O2 are included in its sums.
			RecalcConcentration();
			if (Settings.AirCorrectionMode == AirCorrectMode.AirSeparate)
				DoAirCorrection();
			NormalizeConcentration();

			CalcIso6976();
			CalcOst15339();
			CalcResolution();
			CalcSignalNoise();
			// Grouping comes after signal-to-noise, so that step works on the ungrouped
			// components, while the averages below use whatever GroupComponents leaves in each
			// run.
			GroupComponentIfNeeded();
			CalcMiddleConcentration();
		}

		private void CheckGrad()
		{
			// The calibration check gets its own CalculationData built from all runs, only the
			// first checked run and the same settings. It therefore needs at least one entry in
			// CheckChroms.
			CalculationData data = new CalculationData()
			{
				InjectionsFull = AllChroms,
				InjectionsUsed = new InjectionList { CheckChroms[0] },
				Options = Settings
			};
			GradCheck = new RFentaNixGradCheck(data);
		}

		private void CalcOst15339()
		{
			if (Settings.NeedCalcOst)
				Ost = new CalcOst(Settings, CheckChroms);
		}

		private void CalcIso6976()
		{
			if (!Settings.DoCalcIso6976)
				return;

			Iso6976 = RFentaNix.ExecuteISO6976(Settings, CheckChroms, false);
		}

		private void CalcResolution()
		{
			// Resolution is set to an empty list first, so it is not null after this step even
			// with no checked runs. Component names are taken from the first run only.
			Resolution = new List<ResolutionCheck>();
			if (CheckChroms.Count < 1)
				return;

			var list = new List<string>();
			foreach (Injection.Component component in CheckChroms[0].Components)
			{
				list.Add(component.Name);
			}
			Resolution = CheckP53367.CalcResolution(CheckChroms, list);
		}

		private void CalcSignalNoise()
		{
			// SignalNoiseComponents stays null, not empty, when the option is off or the zero run
			// is unnamed or not found.
			if (!Settings.DoCalcSignalNoise)
				return;

			if (string.IsNullOrEmpty(Settings.ZeroChrom))
				return;

			Injection zeroChrom = AllChroms.Find(Settings.ZeroChrom);
			if (ReferenceEquals(zeroChrom, null))
				return;

			// First pass: each component divides its peak height by a noise value taken from the
			// zero run. A component whose sensor has no channel there keeps NaN.
			foreach (RFentaNixInjection injection in RFentaNixInjections)
			{
				foreach (RFentaNixCalculationComponent component in injection.Components)
				{
					component.CalcSignalNoise(zeroChrom);
				}
			}

			SignalNoiseComponents = new List<SignalNoiseComponent>();
			bool isNeedAdd;
			// Second pass groups by name: a component joins the first entry with the same name,
			// otherwise it starts a new one. Each name thus appears once, averaged over runs.
			// Example: 200, 220 and 240 in three runs give one entry reading 220.
			foreach (RFentaNixInjection injection in RFentaNixInjections)
			{
				foreach (RFentaNixCalculationComponent component in injection.Components)
				{
					isNeedAdd = true;
					foreach (SignalNoiseComponent signalComponent in SignalNoiseComponents)
					{
						if (signalComponent.AddComponent(component))
						{
							isNeedAdd = false;
							break;
						}
					}
					if (isNeedAdd)
						SignalNoiseComponents.Add(new SignalNoiseComponent(component));
				}
			}
		}

		private void NormalizeConcentration()
		{
			foreach (var component in RFentaNixInjections)
			{
				component.NormalizeConcentration();
				// One copy per run is kept right after normalisation. The copy shares the run's
				// Components list object and its component instances.
				SourceRecalcData.Add(new RFentaNixInjection(component));
			}
		}

		private void RecalcConcentration()
		{
			foreach (var component in RFentaNixInjections)
			{
				component.RecalcConcentration();
			}
		}

		/// <summary>
		/// All or nothing: runs are corrected in order, and at the first run that cannot be
		/// corrected, every run already corrected has its areas restored and its concentrations
		/// recomputed. A remark is added only when N2 would go negative; a run lacking a detected
		/// O2 or N2 also aborts the correction, but silently.
		/// </summary>
		private bool DoAirCorrection()
		{
			var recalcedAirCorr = new List<RFentaNixInjection>();
			foreach (RFentaNixInjection injection in RFentaNixInjections)
			{
				if (!injection.DoAirCorrection())
				{
					if (injection.AirCorrectionWasBrokenByN2Area)
						Remark += RFentaNixRemark.AirCorrectionIsAborted;

					foreach (RFentaNixInjection recaledInjection in recalcedAirCorr)
					{
						recaledInjection.RestoreDefaultArea();
					}
					return false;
				}
				recalcedAirCorr.Add(injection);
			}
			return true;
		}

		/// <summary>
		/// Keeps only components with a positive response, so zero-response peaks do not take part
		/// in the identity comparison.
		/// </summary>
		private Injection.ComponentList GetComponentList(Injection chrom)
		{
			var result = new Injection.ComponentList(chrom);
			foreach (Injection.Component component in chrom.Components)
			{
				if (component.Response > 0)
					result.Add(component);
			}
			return result;
		}

		/// <summary>
		/// Compares by name only: the counts must be equal and every name in the first list must be
		/// found in the second. Duplicates are not tracked, so [A, A] matches [A, B].
		/// </summary>
		private bool IsComponentsEqual(IList<Injection.Component> components1, IList<Injection.Component> components2)
		{
			if (components1.Count != components2.Count)
				return false;

			bool isFind;
			foreach (Injection.Component component1 in components1)
			{
				isFind = false;
				foreach (Injection.Component component2 in components2)
				{
					if (component1.Name == component2.Name)
					{
						isFind = true;
						break;
					}
				}
				if (!isFind)
					return false;
			}
			return true;
		}

		private void GroupComponentIfNeeded()
		{
			if (!Settings.DoGroupSummation)
				return;

			foreach (RFentaNixInjection injection in RFentaNixInjections)
			{
				injection.GroupComponents();
			}
		}

		private void CalcMiddleConcentration()
		{
			bool isNeedAdd;
			// Components are pooled by name into MiddleComponents, with the first occurrence
			// becoming the entry's parent. Averages are computed only after all runs have been
			// added.
			foreach (RFentaNixInjection injection in RFentaNixInjections)
			{
				foreach (RFentaNixCalculationComponent component in injection.Components)
				{
					isNeedAdd = true;
					foreach (var mComponent in MiddleComponents)
					{
						if (mComponent.AddIfSame(component))
						{
							isNeedAdd = false;
							break;
						}
					}
					if (isNeedAdd)
						MiddleComponents.Add(new RFentaNixMiddleComponent(component));
				}
			}
			foreach (RFentaNixMiddleComponent rFentaNixMiddleComponent in MiddleComponents)
			{
				rFentaNixMiddleComponent.CalcMiddleConcentration();
			}
		}

		private bool IsComponentIdenty()
		{
			// The first run's positive-response components become the reference that every later
			// run must match. The loop stops at the first mismatch, so runs after it get no
			// wrapper.
			IList<Injection.Component> etalonComponents = null;
			Injection.ComponentList hasComponents;
			foreach (Injection injection in CheckChroms)
			{
				hasComponents = GetComponentList(injection);
				// Wrapper objects are created here for every run checked, so RFentaNixInjections is
				// filled as a side effect even when the check fails.
				RFentaNixInjections.Add(new RFentaNixInjection(injection, AllChroms));
				if (ReferenceEquals(etalonComponents, null))
				{
					etalonComponents = hasComponents;
					continue;
				}

				if (!IsComponentsEqual(etalonComponents, GetComponentList(injection)))
					return false;
			}
			return true;
		}
	}
}
