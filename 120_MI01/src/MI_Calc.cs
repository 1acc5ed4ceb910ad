/*
 * Turns a set of injections into per-component results: concentrations, their uncertainties,
 * derived gas properties and optional hydrocarbon-group totals. Calc is the only entry point and
 * its order matters. It first collects per-injection component values into Components, sets
 * methane by difference for each injection and combines uncertainties. It then feeds the
 * aggregated components to the ISO 6976 calculation, whose compressibility result the OST 153 step
 * reads, before optional group summation replaces Components. The result properties and lists are
 * filled as Calc runs, so they are meaningful only after it returns.
 */
using System;
using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;

namespace MI_01
{
	/// <summary>
	/// Holds the state of one calculation run; every public result property is written by Calc or
	/// by the steps it calls.
	/// </summary>
	public class MI_Calc
	{
		/// <summary>
		/// Appended to by DoOST153, one entry per enabled carbon threshold (3 and/or 5).
		/// </summary>
		public List<CommonPlugin.OST153Result<CommonPlugin.OST153Parameter>> Ost153Results = new List<CommonPlugin.OST153Result<CommonPlugin.OST153Parameter>>();

		public CommonPlugin.ISO6976Result<CommonPlugin.ISO6976Parameter> Iso6976 { get; private set; }

		public MI_01.Calc.Calculation.MI_Settings Settings { get; private set; }

		/// <summary>
		/// Appended to by DoCalcC5C6, one entry per enabled threshold (5 and/or 6).
		/// </summary>
		public List<MI_Calc.CarbonComponent> ListCarbon = new List<MI_Calc.CarbonComponent>();

		public Rennodex.NaturalGas.Plugins.Base.BaseGroups<MI_CalcComponent, MI_Component> Components { get; private set; }

		public Rennodex.IO.ProjectAccess.InjectionList GradChroms { get; private set; }

		public Rennodex.IO.ProjectAccess.InjectionList InjectionUsed { get; private set; }

		public Rennodex.IO.ProjectAccess.InjectionList InjectionFull { get; private set; }

		public Rennodex.NaturalGas.Plugins.Base.BaseSingleValueList<Rennodex.IO.ProjectAccess.Injection.Component> GradEmptyComponents { get; private set; }

		public bool IsHomogeneous { get; set; }

		public bool IsGradOk { get; private set; }

		public bool HaveSourceRemarks { get; private set; }

		public bool HaveNormalizeRemarks { get; private set; }

		public bool HaveAccuracyRemarks { get; private set; }

		public bool IsAllHaveCompressFactor { get; private set; }

		public List<Injection.Component> HaveNoCompressFactor { get; private set; }

		public MI_01.Calc.GradControl.MI_GradControl GradControl { get; private set; }

		public InjectionList GradControlChromatograms { get; private set; }

		public bool IsGradControlComplited { get; private set; }

		/// <summary>
		/// Per injection, the sum of the component concentrations; it is 100 when the injection has
		/// a methane point, because methane is then set by difference.
		/// </summary>
		public Dictionary<Injection, double> SummConcentration { get; private set; }

		public MI_Calc(Rennodex.NaturalGas.Calculations.CalculationSetupData sData)
		{
			// The as-cast yields null when the setup options are of another type, and Init then
			// stores that null as Settings.
			Init(sData.SetupResult.Options as MI_01.Calc.Calculation.MI_Settings);
		}

		public MI_Calc(MI_01.Calc.Calculation.MI_Settings settings)
		{
			Init(settings);
		}

		/// <summary>
		/// Creates the empty collections Calc fills; both constructors go through here, so no
		/// collection is null before Calc.
		/// </summary>
		private void Init(MI_01.Calc.Calculation.MI_Settings settings)
		{
			Settings = settings;
			// The converter gives each point's name, which the group collection uses to match
			// points to aggregated components.
			Components = new Rennodex.NaturalGas.Plugins.Base.BaseGroups<MI_CalcComponent, MI_Component>(new Converter<MI_Component, string>((MI_Component a) =>
			{
				return a.Name;
			}));
			GradEmptyComponents = new Rennodex.NaturalGas.Plugins.Base.BaseSingleValueList<Rennodex.IO.ProjectAccess.Injection.Component>(new Converter<Rennodex.IO.ProjectAccess.Injection.Component, string>((Rennodex.IO.ProjectAccess.Injection.Component a) =>
			{
				return a.Name;
			}));
			GradChroms = new Rennodex.IO.ProjectAccess.InjectionList();
			GradControlChromatograms = new Rennodex.IO.ProjectAccess.InjectionList();
			SummConcentration = new Dictionary<Rennodex.IO.ProjectAccess.Injection, double>();
			HaveNoCompressFactor = new List<Rennodex.IO.ProjectAccess.Injection.Component>();
		}

		/// <summary>
		/// injections are the chromatograms being analysed; injectionFull is the wider set used to
		/// find calibration and control chromatograms.
		/// </summary>
		public void Calc(Rennodex.IO.ProjectAccess.InjectionList injections, Rennodex.IO.ProjectAccess.InjectionList injectionFull)
		{
			InjectionUsed = injections;
			InjectionFull = injectionFull;
			// The predicate matches predefined components whose predefined concentration is zero
			// or NaN.
			Rennodex.NaturalGas.Plugins.Utils.Helper.FilterComponents(InjectionUsed, new Converter<Rennodex.IO.ProjectAccess.Injection.Component, bool>((Rennodex.IO.ProjectAccess.Injection.Component component) =>
			{
				return component.Detection == Rennodex.IO.ProjectAccess.DetectionMethod.Predefined && Rennodex.NaturalGas.Plugins.Utils.Helper.IsZeroOrNanValue(component.ConcentrationPredefined);
			}));
			IsHomogeneous = Rennodex.NaturalGas.Plugins.Utils.Helper.CheckHomogeneous(InjectionUsed);
			IsGradOk = true;
			// Each injection gets its own grad check, and its components are merged into the
			// shared Components collection.
			foreach (Injection current in injections)
			{
				MI_01.Calc.GradCheck.MI_GradCheck mI_GradCheck = new MI_01.Calc.GradCheck.MI_GradCheck();
				mI_GradCheck.CalcSingle(current, InjectionFull, false);
				// The returned list holds the aggregated components from this injection's check
				// and is used just below to resolve standards.
				List<MI_CalcComponent> list = Components.Add(mI_GradCheck.Components, new Converter<object, MI_Component>((object a) => new MI_Component((MI_01.Calc.GradCheck.MI_GradCheck_Component)a)));
				// Components the check could not calibrate are rebuilt by GetComponents, which
				// needs the list from the previous line to find a standard's calibration.
				Components.Add(GetComponents(mI_GradCheck.GradEmptyComponents, list, injectionFull));
				foreach (Injection.Component current2 in mI_GradCheck.GradEmptyComponents)
				{
					// Only components with neither a predefined value nor a standard are recorded;
					// GetComponents gives these their raw concentration and a NaN uncertainty.
					if (current2.Detection != Rennodex.IO.ProjectAccess.DetectionMethod.Predefined && current2.Standart == null)
					{
						GradEmptyComponents.Add(current2);
					}
				}
				foreach (Injection current3 in mI_GradCheck.GradChroms)
				{
					// Several injections can share calibration chromatograms, so each is added
					// once.
					if (!GradChroms.Contains(current3))
					{
						GradChroms.Add(current3);
					}
				}
				// The flag stays true only if every injection's check passed; with no injections
				// it remains true.
				IsGradOk &= mI_GradCheck.IsGradOk;
			}
			// Per-component concentrations must exist before UnPack regroups the points by
			// injection.
			foreach (MI_CalcComponent current4 in Components)
			{
				current4.CalcConcentration();
			}
			// Points are regrouped from component-major to injection-major so each injection's
			// composition can be closed to 100.
			Dictionary<Injection, List<MI_Component>> dictionary = UnPack(Components);
			foreach (KeyValuePair<Injection, List<MI_Component>> current5 in dictionary)
			{
				List<MI_Component> injectionComponents = current5.Value;
				MI_Component mI_Component = null;
				double num = 0.0;
				// Sums every non-methane point of the injection and remembers the methane point,
				// if any.
				foreach (MI_Component current6 in injectionComponents)
				{
					if (current6.DicComponent.SpecialComponents == CommonPlugin.SpecialComponents.Methane)
					{
						mI_Component = current6;
					}
					else
					{
						num += current6.Xi;
					}
				}
				// Methane is set by difference; for example, if the other components sum to 7.3,
				// methane becomes 92.7 and the recorded sum is 100. Without a methane point the
				// raw sum, say 99.4, is stored.
				if (mI_Component != null)
				{
					mI_Component.SetConcentration(100.0 - num);
					num = 100.0;
				}
				this.SummConcentration.Add(current5.Key, num);
				// Air correction runs after methane is set, so it sees the closed composition; the
				// two delegates let the helper read each point and write its corrected
				// concentration back.
				if (this.Settings.AirCorrectionMode != Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.AirCorrectMode.None)
				{
					Rennodex.NaturalGas.Plugins.Utils.Helper.DoAirCorection(injectionComponents, this.Settings.AirCorrectionMode, delegate(object a)
					{
						MI_Component mi_Component3 = (MI_Component)a;
						return new Rennodex.NaturalGas.Plugins.Utils.Helper.ComponentInfo(mi_Component3.Name, mi_Component3.Xi, mi_Component3.DicComponent.AirGas, mi_Component3.Identity);
					}, delegate(object comp, double value)
					{
						((MI_Component)comp).SetConcentration(value);
					});
				}
			}
			// num2 accumulates squared uncertainties and num3 accumulates mean concentrations,
			// both over non-methane components only.
			double num2 = 0.0;
			double num3 = 0.0;
			MI_CalcComponent mI_CalcComponent = null;
			foreach (MI_CalcComponent current7 in Components)
			{
				// Computes each aggregated component's mean and uncertainty from its points, using
				// the reporting rounding and range settings.
				current7.MiCalc(this.Settings.ReportRoundLength, this.Settings.OSKORange, this.Settings.UndefinesFHP);
				if (current7.DicComponent.SpecialComponents != CommonPlugin.SpecialComponents.Methane)
				{
					double undefinesAbs = current7.UndefinesAbs;
					num2 += undefinesAbs * undefinesAbs;
					num3 += current7.Xmid;
				}
				else
				{
					mI_CalcComponent = current7;
				}
			}
			// When no injection had a methane point, a placeholder methane component is added so
			// that methane still appears by difference.
			if (mI_CalcComponent == null)
			{
				mI_CalcComponent = new MI_CalcComponent
				{
					IsFake = true
				};
				mI_CalcComponent.Name = "Метан";
				mI_CalcComponent.DicComponent = MI_01.Calc.MICommon.MIDic.Methane;
				// The largest double value, so this component's Order is at least that of any real
				// component.
				mI_CalcComponent.Order = 1.7976931348623157E+308;
				mI_CalcComponent.Identity = Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.IdentityMethod.ByRetention;
				// For example, non-methane means summing to 6.8 give a placeholder mean of 93.2.
				mI_CalcComponent.Xmid = 100.0 - num3;
				Components.Add(mI_CalcComponent);
			}
			// Methane's uncertainty is the quadrature sum of the others; for example, 0.03 and
			// 0.04 give sqrt(0.0009 + 0.0016) = 0.05.
			mI_CalcComponent.SetUndefinesAbsForMethane(Math.Sqrt(num2));
			// Predefined concentrations are filled before ISO 6976 and grouping, so the group step
			// can sum them and CalcAccuracy can compare against them later.
			if (this.Settings.DoControlAccuracy)
			{
				foreach (MI_CalcComponent current8 in Components)
				{
					current8.FillPredefinedConcentration();
				}
			}
			// Must precede DoOST153, because Calc(int) reads the compressibility factor from
			// Iso6976.
			this.DoISO6976();
			// Runs before group summation, so the carbon totals use the individual components
			// rather than group rows.
			this.DoCalcC5C6();
			if (this.Settings.DoOstCalc)
			{
				this.DoOST153();
			}
			// Replaces Components with grouped rows, so every later step works on the grouped
			// list.
			if (this.Settings.DoGroupSummation)
			{
				this.DoGroupSummation(this.Settings.ReportRoundLength);
			}
			// Accuracy is checked on the final, possibly grouped, components.
			if (this.Settings.DoControlAccuracy)
			{
				foreach (MI_CalcComponent current9 in Components)
				{
					current9.CalcAccuracy();
				}
			}
			// The flags are reset, then each becomes true if any component carries a remark of
			// that kind.
			this.HaveSourceRemarks = false;
			this.HaveNormalizeRemarks = false;
			this.HaveAccuracyRemarks = false;
			foreach (MI_CalcComponent current10 in Components)
			{
				this.HaveNormalizeRemarks |= (current10.NormalizeRemarks != MINormalizeRemarks.None);
				this.HaveSourceRemarks |= (current10.SourceRemarks != MISourceRemarks.None);
				this.HaveAccuracyRemarks |= (current10.AccuracyRemarks != MIAccuracyRemarks.None);
			}
			// Runs last and does not change the components above.
			this.DoGradControl();
		}

		/// <summary>
		/// Mol2Mass first fills MassAmount from MolarAmount and molar mass, because the OST 153
		/// calculation reads MassAmount.
		/// </summary>
		private void DoOST153()
		{
			CommonPlugin.ISO6976.Mol2Mass<MI_CalcComponent>(this.Components, (MI_CalcComponent a) => a.MolarAmount, (MI_CalcComponent a) => a.DicComponent.MolarMass, delegate(MI_CalcComponent a, double value)
			{
				a.MassAmount = value;
			}, 0.01);
			if (this.Settings.OST_C3High)
			{
				this.Ost153Results.Add(this.Calc(3));
			}
			if (this.Settings.OST_C5High)
			{
				this.Ost153Results.Add(this.Calc(5));
			}
		}

		/// <summary>
		/// Reads Iso6976, so it is usable only after DoISO6976 has run inside Calc; countC sets the
		/// lowest carbon number included and also appears in the result name.
		/// </summary>
		public CommonPlugin.OST153Result<CommonPlugin.OST153Parameter> Calc(int countC)
		{
			CommonPlugin.OST153Result<CommonPlugin.OST153Parameter> commonPlugin_OST153Result = CommonPlugin.OST153.Calc<MI_CalcComponent, CommonPlugin.OST153Parameter>(this.Components, (MI_CalcComponent a) => a.MolarAmount, (MI_CalcComponent a) => a.MassAmount, (MI_CalcComponent a) => a.UndefinesAbs, (MI_CalcComponent a) => a.DicComponent.MolarMassOst, (MI_CalcComponent a) => a.DicComponent.DensityOst, (MI_CalcComponent a) => a.DicComponent.Formula, countC, this.Iso6976.MolarMassResult.CompressFactor.Value, this.Iso6976.MolarMassResult.CompressFactor.UndefinesAbs, Rennodex.NaturalGas.Plugins.Utils.Helper.TemperatureTokenToValue(this.Settings.TemperatureOST), new CommonPlugin.OST153Parameter());
			commonPlugin_OST153Result.Name = string.Format("C<sub>{0}+высшие</sub> , г/м<sup>3</sup>", countC);
			return commonPlugin_OST153Result;
		}

		private void DoCalcC5C6()
		{
			if (this.Settings.C5High)
			{
				this.ListCarbon.Add(this.DoCalcCarbon(5));
			}
			if (this.Settings.C6High)
			{
				this.ListCarbon.Add(this.DoCalcCarbon(6));
			}
		}

		/// <summary>
		/// Sums the normalised concentrations of OST components with at least countC carbons and
		/// combines their uncertainties in quadrature. For example, C5 at 0.02 ± 0.003 and C6 at
		/// 0.01 ± 0.004 give 0.03 ± 0.005 for countC = 5.
		/// </summary>
		private MI_Calc.CarbonComponent DoCalcCarbon(int countC)
		{
			double num = 0.0;
			double num2 = 0.0;
			int num3 = 0;
			foreach (MI_CalcComponent current in this.Components)
			{
				try
				{
					string formula = current.DicComponent.Formula;
					if (CommonPlugin.OST153.IsOstComponent(formula))
					{
						uint countC2 = Rennodex.NaturalGas.Plugins.Base.BaseFunction.GetCountC(formula);
						// countC2 is unsigned, so countC is promoted for the comparison.
						if (countC2 >= countC)
						{
							num += current.XNorm;
							num2 += current.UndefinesAbs * current.UndefinesAbs;
							num3++;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			// When no component qualifies, both values become NaN, so IsValid reports false.
			num2 = Math.Sqrt(num2);
			return new MI_Calc.CarbonComponent
			{
				Concentration = ((num3 > 0) ? num : double.NaN),
				UndefinesAbs = ((num3 > 0) ? num2 : double.NaN),
				Name = string.Format("C<sub>{0}+высшие</sub>", countC)
			};
		}

		/// <summary>
		/// Helper.GroupComponents builds one group row per OriginalGroup value and fills each row
		/// through MIGroup; the resulting list then replaces Components completely.
		/// </summary>
		private void DoGroupSummation(int round)
		{
			List<MI_CalcComponent> collection = Rennodex.NaturalGas.Plugins.Utils.Helper.GroupComponents<MI_CalcComponent>(Components, (MI_CalcComponent a) => a.OriginalGroup, delegate(MI_CalcComponent a, Rennodex.NaturalGas.Plugins.Utils.Helper.GroupInfo<MI_CalcComponent> b)
			{
				this.MIGroup(a, b, round, this.Settings.OSKORange);
			});
			// Clearing first means only the grouped rows remain, not the members plus their
			// groups.
			Components.Clear();
			this.Components.AddRange(collection);
		}

		/// <summary>
		/// Fills a group row from its members: the group takes its name and dictionary entry from
		/// the group name, sums the predefined and mean concentrations, and uses the smallest
		/// member Order.
		/// </summary>
		private void MIGroup(MI_CalcComponent groupComponent, Rennodex.NaturalGas.Plugins.Utils.Helper.GroupInfo<MI_CalcComponent> value, int round, MI_01.Calc.Calculation.OSKORange oskoRange)
		{
			List<MI_CalcComponent> groupComponents = value.GroupComponents;
			groupComponent.Name = value.GroupName;
			groupComponent.OriginalGroup = value.GroupName;
			groupComponent.DicComponent = MI_01.Calc.MICommon.MIDic[value.GroupName];
			groupComponent.ConcentrationPredefined = Rennodex.NaturalGas.Plugins.Utils.Helper.Sum<MI_CalcComponent>(groupComponents, (MI_CalcComponent a) => a.ConcentrationPredefined);
			groupComponent.Order = Rennodex.NaturalGas.Plugins.Utils.Helper.Min<MI_CalcComponent>(groupComponents, (MI_CalcComponent a) => a.Order).Order;
			groupComponent.Xmid = Rennodex.NaturalGas.Plugins.Utils.Helper.Sum<MI_CalcComponent>(groupComponents, (MI_CalcComponent a) => a.Xmid);
			// Special groups take their uncertainty from the dictionary formula applied to the
			// summed mean; other groups combine member uncertainties in quadrature, for example
			// 0.03 and 0.04 giving 0.05.
			if (MI_01.Calc.MICommon.MIDic.IsSpecialGroup(groupComponent.DicComponent))
			{
				groupComponent.SetUndefinesAbsForMethane(groupComponent.DicComponent.GetCalcUndefines(groupComponent.Xmid));
			}
			else
			{
				groupComponent.SetUndefinesAbsForMethane(Math.Sqrt(Rennodex.NaturalGas.Plugins.Utils.Helper.Sum<MI_CalcComponent>(groupComponents, (MI_CalcComponent a) => a.UndefinesAbs * a.UndefinesAbs)));
			}
			// Pools every member's points so they can be re-summed per injection below.
			List<MI_Component> list = new List<MI_Component>();
			foreach (MI_CalcComponent current in groupComponents)
			{
				foreach (MI_Component current2 in current.Points)
				{
					list.Add(current2);
				}
			}
			// Groups the pooled points by injection identifier, so each injection contributes one
			// point whose concentration is the sum of its members.
			List<MI_Component> list2 = Rennodex.NaturalGas.Plugins.Utils.Helper.GroupComponents<MI_Component>(list, (MI_Component a) => a.Injection.Identifier, new Rennodex.NaturalGas.Plugins.Utils.Helper.Setter<MI_Component, Rennodex.NaturalGas.Plugins.Utils.Helper.GroupInfo<MI_Component>>(this.MISubGroup));
			foreach (MI_Component current3 in list2)
			{
				groupComponent.Points.Add(current3);
			}
			// Runs after Points is filled, since it works on the per-injection points.
			groupComponent.CalcRj(round, oskoRange);
		}

		/// <summary>
		/// Sets one per-injection group point: its concentration is the sum of that injection's
		/// member points, for example 0.12 + 0.05 = 0.17.
		/// </summary>
		private void MISubGroup(MI_Component groupComponent, Rennodex.NaturalGas.Plugins.Utils.Helper.GroupInfo<MI_Component> value)
		{
			List<MI_Component> groupComponents = value.GroupComponents;
			groupComponent.SetConcentration(Rennodex.NaturalGas.Plugins.Utils.Helper.Sum<MI_Component>(groupComponents, (MI_Component a) => a.Xi));
			// The group name here is the injection identifier, which is looked up again in
			// InjectionUsed to bind the point to its injection.
			groupComponent.SetInjection(this.InjectionUsed.Find(value.GroupName));
		}

		/// <summary>
		/// Builds a map from each injection to the points of all components measured in it; a list
		/// is created the first time an injection is seen.
		/// </summary>
		private Dictionary<Injection, List<MI_Component>> UnPack(Rennodex.NaturalGas.Plugins.Base.BaseGroups<MI_CalcComponent, MI_Component> components)
		{
			Dictionary<Injection, List<MI_Component>> dictionary = new Dictionary<Injection, List<MI_Component>>();
			foreach (MI_CalcComponent current in components)
			{
				foreach (MI_Component current2 in current.Points)
				{
					Injection injection = current2.Injection;
					List<MI_Component> value = null;
					if (dictionary.ContainsKey(injection))
					{
						value = dictionary[injection];
					}
					else
					{
						value = new List<MI_Component>();
						dictionary[injection] = value;
					}
					value.Add(current2);
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Rebuilds components that the grad check left without a calibrated value. Detection
		/// methods other than Predefined, Absolute and Relative, and standards that cannot be
		/// resolved, yield no entry.
		/// </summary>
		private IEnumerable<MI_Component> GetComponents(IEnumerable<Rennodex.IO.ProjectAccess.Injection.Component> components, List<MI_CalcComponent> miComponents, Rennodex.IO.ProjectAccess.InjectionList injectionAll)
		{
			List<MI_Component> list = new List<MI_Component>();
			Rennodex.IO.ProjectAccess.Injection.ComponentList componentList = null;
			foreach (Rennodex.IO.ProjectAccess.Injection.Component current in components)
			{
				MI_Component mI_Component = null;
				// Predefined components simply take their predefined concentration.
				if (current.Detection == Rennodex.IO.ProjectAccess.DetectionMethod.Predefined)
				{
					mI_Component = this.CreateMi_Component(current);
					mI_Component.SetConcentration(current.ConcentrationPredefined);
				}
				else if (current.Detection == Rennodex.IO.ProjectAccess.DetectionMethod.Absolute || current.Detection == Rennodex.IO.ProjectAccess.DetectionMethod.Relative)
				{
					Rennodex.IO.ProjectAccess.Injection.Component standart = current.Standart;
					// Without a standard, or with a standard that has no graduation data, the
					// measured concentration is used and the uncertainty is set to NaN.
					if (standart == null)
					{
						mI_Component = this.CreateMi_Component(current);
						mI_Component.SetConcentration(current.Concentration);
						mI_Component.Udefines = double.NaN;
					}
					else if (standart.Graduation == null || standart.Graduation.Length == 0)
					{
						mI_Component = this.CreateMi_Component(current);
						mI_Component.SetConcentration(current.Concentration);
						mI_Component.Udefines = double.NaN;
					}
					else
					{
						mI_Component = this.CreateMi_Component(current);
						// If the standard was calibrated in this injection's own grad check, its
						// coefficient b is reused.
						MI_CalcComponent mI_CalcComponent2 = miComponents.Find((MI_CalcComponent a) => a.Name == standart.Name);
						if (mI_CalcComponent2 != null)
						{
							double b = mI_CalcComponent2.BaseElement.BaseComponent.b;
							// For example, Area 1200, b 400, factor 1.5 and volume 1 give 1200 /
							// 600 = 2.
							mI_Component.SetConcentration(current.Area / (b * current.FunctionFactors[1] * current.Injection.Volume));
							mI_Component.Udefines = double.NaN;
						}
						else
						{
							// The table lookup is done at most once per call and is reused for
							// later components, taken from the first component that needs it.
							if (componentList == null)
							{
								componentList = Rennodex.NaturalGas.Calculations.GOST31371P1_2.AdvancedProviderFunctions.GetComponentListFromTable(current.Injection, false, false);
							}
							// Falls back to the standard listed in the injection's table and
							// calibrates it from the full injection set.
							Rennodex.IO.ProjectAccess.Injection.Component component = componentList.Find((Rennodex.IO.ProjectAccess.Injection.Component a) => a.Name == standart.Name);
							if (component != null)
							{
								double factor = this.CalcGrad(component, injectionAll);
								mI_Component.SetConcentration(current.Area / (factor * current.FunctionFactors[1] * current.Injection.Volume));
								mI_Component.Udefines = double.NaN;
							}
							else
							{
								// A standard that is found nowhere drops the component from the
								// result.
								mI_Component = null;
							}
						}
					}
				}
				if (mI_Component != null)
				{
					list.Add(mI_Component);
				}
			}
			return list;
		}

		/// <summary>
		/// Computes a calibration slope through the origin by least squares: k = Σ(A·c) / Σ(c²),
		/// where c is the predefined concentration times the injection volume.
		/// </summary>
		private double CalcGrad(Rennodex.IO.ProjectAccess.Injection.Component component, Rennodex.IO.ProjectAccess.InjectionList injectionAll)
		{
			Rennodex.IO.ProjectAccess.InjectionList list = Rennodex.NaturalGas.Plugins.Utils.Helper.GetGradChroms(component, injectionAll);
			double num = 0.0;
			double num2 = 0.0;
			foreach (Injection current in list)
			{
				Rennodex.IO.ProjectAccess.Injection.Component component2 = current.Components.Find((Rennodex.IO.ProjectAccess.Injection.Component a) => a.Name == component.Name);
				if (component2 == null)
				{
					return double.NaN;
				}
				// For example, points (c = 2, A = 10) and (c = 4, A = 21) give 104 / 20 = 5.2.
				double num3 = component2.ConcentrationPredefined * component2.Injection.Volume;
				num += component2.Area * num3;
				num2 += num3 * num3;
			}
			// With no calibration chromatograms both sums stay 0 and the result is NaN (0/0); a
			// chromatogram that lacks the component also returns NaN above.
			double result2 = num / num2;
			return result2;
		}

		private MI_Component CreateMi_Component(Rennodex.IO.ProjectAccess.Injection.Component component)
		{
			return new MI_Component(new MI_01.Calc.GradCheck.MI_GradCheck_Component(component, false));
		}

		private void DoCalcVolumeConcentration()
		{
			Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.TemperatureToken tokenMeasure = this.Settings.TemperatureTokenMeasure;
			double num = 0.0;
			foreach (MI_CalcComponent current in Components)
			{
				num += current.XNorm * current.DicComponent.GetCompressFactor(tokenMeasure);
			}
			foreach (MI_CalcComponent current2 in Components)
			{
				current2.XVolume = (IsAllHaveCompressFactor ? (100.0 * (current2.XNorm * current2.DicComponent.GetCompressFactor(tokenMeasure)) / num) : double.NaN);
				current2.UndefinesVolumeRel = current2.UndefinesRel + 0.5;
				current2.UndefinesVolumeAbs = current2.XVolume * current2.UndefinesVolumeRel / 100.0;
			}
		}

		/// <summary>
		/// Collects the configured control chromatograms from the full set, skipping identifiers
		/// that are not found, and runs the control calculation only when more than two are found.
		/// </summary>
		private void DoGradControl()
		{
			IsGradControlComplited = false;
			foreach (string current in Settings.GradControlChromatogramsId)
			{
				Injection injection = InjectionFull.Find(current);
				if (injection != null)
				{
					GradControlChromatograms.Add(injection);
				}
			}
			// At least three found chromatograms are required; otherwise IsGradControlComplited
			// stays false and GradControl keeps its previous value.
			if (GradControlChromatograms.Count > 2)
			{
				Rennodex.NaturalGas.Calculations.CalculationSetupData calculationSetupData = new Rennodex.NaturalGas.Calculations.CalculationSetupData();
				calculationSetupData.SetupResult = new Rennodex.NaturalGas.Calculations.CalculationData();
				Rennodex.IO.ProjectAccess.InjectionList injectionList = new Rennodex.IO.ProjectAccess.InjectionList();
				// A separate list is built for the setup, with the same lookups as above, rather
				// than passing GradControlChromatograms itself.
				foreach (string current2 in Settings.GradControlChromatogramsId)
				{
					Injection injection2 = InjectionFull.Find(current2);
					if (injection2 != null)
					{
						injectionList.Add(injection2);
					}
				}
				calculationSetupData.SetupResult.InjectionsUsed = injectionList;
				calculationSetupData.SetupResult.InjectionsFull = InjectionFull;
				calculationSetupData.SetupResult.Options = new MI_01.Calc.GradControl.MI_GradControl_Settings(calculationSetupData)
				{
					ReferenceSetPath = Settings.ReferenceSetPath
				};
				GradControl = new MI_01.Calc.GradControl.MI_GradControl(calculationSetupData);
				GradControl.Calc();
				IsGradControlComplited = true;
			}
		}

		/// <summary>
		/// Measurement properties use the configured temperature, while combustion heats always use
		/// the T5 token.
		/// </summary>
		private void DoISO6976()
		{
			Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.TemperatureToken tokenMeasure = Settings.TemperatureFHP;
			Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.TemperatureToken tokenBurn = Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.TemperatureToken.T5;
			double param = Rennodex.NaturalGas.Plugins.Utils.Helper.TemperatureTokenToValue(tokenMeasure);
			List<MI_CalcComponent> list = null;
			// Unless CalcLess005 is set, components with a normalised concentration below 0.005
			// are left out of the ISO 6976 calculation.
			if (Settings.CalcLess005)
			{
				list = Components;
			}
			else
			{
				list = new List<MI_CalcComponent>();
				foreach (MI_CalcComponent current in Components)
				{
					if (current.XNorm >= 0.005)
					{
						list.Add(current);
					}
				}
			}
			// Uncertainties are combined quadratically; the last delegate marks methane for the
			// calculation.
			Iso6976 = CommonPlugin.ISO6976.Calc<MI_CalcComponent, CommonPlugin.ISO6976Parameter>(list, delegate(MI_CalcComponent a)
			{
				return a.XNorm;
			}, delegate(MI_CalcComponent a)
			{
				return a.DicComponent.MolarMass;
			}, delegate(MI_CalcComponent a)
			{
				return a.DicComponent.GetSummationFactor(tokenMeasure);
			}, delegate(MI_CalcComponent a)
			{
				return a.DicComponent.GetQMolar(tokenBurn, true);
			}, (MI_CalcComponent a) => a.DicComponent.GetQMolar(tokenBurn, false), (MI_CalcComponent a) => a.UndefinesAbs, (MI_CalcComponent a) => a.DicComponent.SpecialComponents, CommonPlugin.UndefinesWay.Quadratic, param, MI_01.Calc.MIDic.Air.MolarMass, MI_01.Calc.MIDic.Air.GetCompressFactor(tokenMeasure), 0.01, new CommonPlugin.ISO6976Parameter(), (MI_CalcComponent a) => a.DicComponent.SpecialComponents == CommonPlugin.SpecialComponents.Methane);
			// Every reported uncertainty is scaled by the same factor after the calculation, for
			// example 0.1 becomes 0.10025.
			double num = 1.0025;
			CommonPlugin.MolarMassResult<CommonPlugin.ISO6976Parameter> molarMassResult = this.Iso6976.MolarMassResult;
			molarMassResult.MolarMass.UndefinesAbs *= num;
			molarMassResult.CompressFactor.UndefinesAbs *= num;
			molarMassResult.MassHeatHi.UndefinesAbs *= num;
			molarMassResult.MassHeatLow.UndefinesAbs *= num;
			molarMassResult.MolarHeatHi.UndefinesAbs *= num;
			molarMassResult.MolarHeatLow.UndefinesAbs *= num;
			this.MultGasParam(this.Iso6976.IdealGasResult, num);
			this.MultGasParam(this.Iso6976.RealGasResult, num);
		}

		/// <summary>
		/// Scales the five uncertainty values of one gas result by k; it is applied to both the
		/// ideal and the real gas results.
		/// </summary>
		private void MultGasParam(CommonPlugin.GasResult<CommonPlugin.ISO6976Parameter> param, double k)
		{
			param.DensityAbsolute.UndefinesAbs *= k;
			param.DensityRelative.UndefinesAbs *= k;
			param.VolumeHeatHi.UndefinesAbs *= k;
			param.VolumeHeatLow.UndefinesAbs *= k;
			param.WobbeIndex.UndefinesAbs *= k;
		}

		/// <summary>
		/// A carbon-number total produced by DoCalcCarbon; NaN values mark a threshold that no
		/// component reached.
		/// </summary>
		public class CarbonComponent
		{
			public string Name { get; set; }

			public double Concentration { get; set; }

			public double UndefinesAbs { get; set; }

			/// <summary>
			/// For example, 0.005 over 0.03 gives about 16.7 percent; a zero concentration gives an
			/// infinite or NaN value, and a NaN concentration gives NaN.
			/// </summary>
			public double UndefinesRel
			{
				get
				{
					return 100.0 * this.UndefinesAbs / this.Concentration;
				}
			}

			/// <summary>
			/// False exactly when DoCalcCarbon found no qualifying component and stored NaN.
			/// </summary>
			public bool IsValid
			{
				get
				{
					return !double.IsNaN(this.Concentration);
				}
			}
		}
	}
}
