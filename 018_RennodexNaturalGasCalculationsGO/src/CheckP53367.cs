/*
 * Checks a set of chromatograms, mostly against the GOST_P_53367_2009 table, and collects verdict
 * lists and remarks for them. The CheckP53367 constructor does all the work in one pass and stores
 * the results in read-only properties. Each injection first gets a GradCheck_P53367 and is sorted
 * into good or bad. Per-component ComponentCheck objects then gather limit remarks, sulfur totals
 * and, per concentration, spread (Rkj) against an allowed limit (RKj). Peak resolution is averaged
 * across chromatograms through ResolutionCheck objects. Last, components whose calibration
 * function is the same in every chromatogram are collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Plugins.Base;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
	{
	/// <summary>
	/// Holds the peak pair of one component and the following peak on one sensor, reused across
	/// chromatograms while that pairing stays the same.
	/// </summary>
	public class ResolutionCheck
		{
		private double _sumResolution;

		public ResolutionCheck()
			{
			CountResolution = 0;
			_sumResolution = 0;
			}

		public string ComponentId { get; set; }
		public string ComponentName { get; set; }

		public string NextPeakName { get; set; }

		public Peak Peak1 { get; set; }

		public Peak Peak2 { get; set; }

		public string SensorId { get; set; }
		public Channel Channel { get; set; }

		/// <summary>
		/// Every assignment, including a compound += or a NaN, counts as one more sample for
		/// Resolution.
		/// </summary>
		public double SumResolution
			{
			get { return _sumResolution; }
			set
				{
				CountResolution += 1;
				_sumResolution = value;
				}
			}

		private int CountResolution { get; set; }

		/// <summary>
		/// Average of all values added through SumResolution. With no assignment the count is zero,
		/// so 0/0 gives NaN.
		/// </summary>
		public double Resolution
			{
			get { return SumResolution / CountResolution; }
			}
		}

	public partial class CheckP53367
		{
		/// <summary>
		/// Sentinel that marks a compInfo whose function has not been taken from any chromatogram
		/// yet.
		/// </summary>
		private const int NoFunction = -2147483092;

		public SeraCheck SMerkaptan;
		public SeraCheck S;

		/// <summary>
		/// Runs every check in order, and later steps read the lists filled by earlier ones.
		/// ZeroChrom is looked up in allChroms by the settings key and is passed to each
		/// ComponentCheck.
		/// </summary>
		public CheckP53367(InjectionList chroms, InjectionList allChroms, Gost_P53367_Settings checkSettings)
			{
			CheckChroms = chroms;
			ZeroChrom = allChroms.Find(checkSettings.ZeroChrom);

			ComponentCheckList = new List<ComponentCheck>();
			ControlAccuracy = new List<ComponentCheck>();
			NotControlAccuracy=new List<ComponentCheck>();  
			ResolutionCheckList = new List<ResolutionCheck>();
			GradCheck = new List<GradCheck_P53367>();

			GraduationAll = new InjectionList();
			GoodChroms = new InjectionList();
			BadChroms = new InjectionList();

			Injection.ComponentList components = null;
			ComponentsGroupByName = new Dictionary<string, InjectionList>();

			ComponentsWithFunctions = new List<Injection.Component>();
			ComponentsWithDifferentCoefficients = new List<string>();
			ComponentsNotPresentInAllChroms = new List<string>();
			ComponentsWithDifferentFunction = new List<string>();

			NotControledComponents = new List<string>();

			LimitNotHaveData = new List<string>();
			LimitNotTrueFunction = new List<string>();

			ConcentrationAboveNorm = new List<string>();    

			IsHaveDifferentComponents = false;
			foreach (Injection chrom in chroms)
				{
				if (object.ReferenceEquals(components, null))
					{
					components = chrom.Components;
					}
				else
					{
					// Each chromatogram is compared with the first one only, and the comparison is
					// one-directional: see SameComponents.
					if (!SameComponents(components, chrom.Components))
						{
						IsHaveDifferentComponents = true;
						}
					}

				foreach (Injection.Component component in chrom.Components)
					{
					AddToDic(component.Name, chrom);
					}

				// A chromatogram goes to GoodChroms or BadChroms only by its own calibration
				// check. Its calibration injections are merged into GraduationAll without
				// duplicates.
				GradCheck_P53367 gradCheck = new GradCheck_P53367(chrom, allChroms, checkSettings);

				if (gradCheck.IsGradOk)
					{
					GoodChroms.Add(chrom);
					}
				else
					{
					BadChroms.Add(chrom);
					}
				GradCheck.Add(gradCheck);
				foreach (Injection g in gradCheck.GraduationAll)
					{
					if (GraduationAll.IndexOf(g) < 0)
						GraduationAll.Add(g);
					}
				}
			Remarks = CheckComponents(chroms);

			ComponentCheck findComponent;
			// One ComponentCheck is built per component name across all grad checks. Later grads
			// with the same name are appended to it. Undetected components, components that are
			// not true, and components whose function is not true are marked as not controlled.
			foreach (GradCheck_P53367 gradCheck in GradCheck)
				foreach (KeyValuePair<string, ComponentCheckGrad> keyValuePair in gradCheck.GradDic)
					{
					var grad = keyValuePair.Value;
					if (grad.Component.Detection == IdentityMethod.Undetected)
						AddToList(NotControledComponents, grad.Component.Name);


					if (grad.IsTrueComponent)
						{

						findComponent = ComponentCheckList.Find(c => c.Name == grad.Component.Name);
						if (object.ReferenceEquals(findComponent, null))
							ComponentCheckList.Add(new ComponentCheck(grad, ZeroChrom));
						else
							findComponent.ComponentCheckGrad.Add(grad);

						if (!grad.IsTrueFunction)
							AddToList(NotControledComponents, grad.Component.Name);
						}
					else
						AddToList(NotControledComponents, grad.Component.Name);
					}

			// AddChrom is called for each chromatogram. The limit remarks are read after every
			// call, and AddToList drops repeats.
			foreach (ComponentCheck componentCheck in ComponentCheckList)
				{
				foreach (Injection injection in chroms)
					{
					componentCheck.AddChrom(injection);

					if (!componentCheck.IsUndetected)
						{
						foreach (LimitRemark limitRemark in componentCheck.LimitRemarks)
							{
							switch (limitRemark)
								{
								case LimitRemark.HaveNoDataToCalc:
									AddToList(LimitNotHaveData, componentCheck.Name);
									break;
								case LimitRemark.NotTrueFucntion:
									AddToList(LimitNotTrueFunction, componentCheck.Name);
									break;
								}
							}
						}
					}
				}

			// S sums every component, and SMerkaptan sums only those flagged as merkaptans. Each
			// total starts from zero before accumulating.
			Zero(ref S);
			Zero(ref SMerkaptan);
			HaveDefConcentration = false;
			foreach (ComponentCheck check in ComponentCheckList)
				{
				if (check.IsConcentrationAboveNorm)
					AddToList(ConcentrationAboveNorm, check.Name);
				S.C += check.SConcentration;
				// Each relative uncertainty is turned into an absolute one, squared and summed,
				// then rooted below. Example: C=2 at Urel 5% and C=1 at Urel 10% each give 0.1, so
				// Uabs=√0.02≈0.141 and Urel=0.141·100/3≈4.71%.
				var S2 = check.Urel*check.SConcentration/100;
				var S3 = S2*S2;
				S.Uabs += S3;
				if (check.IsMerkaptan)
					{
					SMerkaptan.C += check.SConcentration;
					SMerkaptan.Uabs += S3;
					}

				if (!check.IsConcentrationTry)
					Remarks.AddRemark(RemarksGost53367.ConcecntrationIsNotTry,
					                  check.Name);

				HaveDefConcentration = HaveDefConcentration || (!Double.IsNaN(check.Cdef));
				}
			S.Uabs = Math.Sqrt(S.Uabs);
			SMerkaptan.Uabs = Math.Sqrt(SMerkaptan.Uabs);

			// When the sum of concentrations is zero, this gives 0/0, which is NaN.
			S.Urel = S.Uabs*100/S.C;
			SMerkaptan.Urel = SMerkaptan.Uabs*100/SMerkaptan.C;

			IsHaveCalcAccuracy = false;

			// For each detected component and each concentration group, the per-injection
			// coefficients k give a spread Rkj and an allowed limit RKj. Remarks flag inconsistent
			// functions, uncertainties or control parameters.
			foreach (ComponentCheck componentCheck in ComponentCheckList)
				{
				if (componentCheck.IsUndetected)
					continue;

				var controlParam = ControlParameter.None;
				componentCheck.ControlParameter = ControlParameter.None;
				foreach (KeyValuePair<double, InjectionList> keyValuePair in componentCheck.ConcentrationGroup)
					{
					IsHaveCalcAccuracy = true;
					double concenration = keyValuePair.Key;
					InjectionList injections = keyValuePair.Value;
					if (injections.Count < 6)
						componentCheck.AddRemark(ComponentCheckRemark.CountMeasureLess6, concenration);

					double minK = 0;
					double maxK = 0;
					double midK = double.NaN;

					double minDelta = Double.MaxValue;

					ValuePairR pair = new ValuePairR();

					double initVolume = double.NaN;
					int function = -1;
					bool foundError = false;
					bool checkFunction = true;
					bool uncertaintyOk = true;

					// Injections that lack the component are skipped. They are still counted in
					// the divisor of midK below.
					foreach (Injection injection in injections)
						{
						Injection.Component foundComponent = injection.Components.Find(componentCheck.Name);
						if (object.ReferenceEquals(foundComponent, null))
							continue;

						// Once the first injection has an invalid function, every later injection
						// with an invalid function also gets a FunctionIsFail remark.
						if (foundError && IsNotTrueFunction(foundComponent.Function))
							componentCheck.AddRemark(ComponentCheckRemark.FunctionIsFail, injection);

						// The -1 start value means no function has been recorded yet. Only the
						// first found function decides FunctionIsFail; later ones are only
						// compared with it.
						if (function == -1)
							{
							function = foundComponent.Function;
							if (IsNotTrueFunction(foundComponent.Function))
								{
								componentCheck.AddRemark(ComponentCheckRemark.FunctionIsFail, injection);
								checkFunction = false;
								foundError = true;
								}
							}
						else if (function != foundComponent.Function)
							{
							componentCheck.AddRemark(ComponentCheckRemark.FunctionIsDifferent, concenration);
							checkFunction = false;
							}

						controlParam = foundComponent.ResponseType == Injection.ResponseType.Area
							               ? ControlParameter.Area
							               : ControlParameter.Height;

						double k;
						// For function 9, k is concentration·volume/response. For function 4, the
						// response is rescaled to the first injection's volume with exponent
						// 1/Lgk[1]. Example: response 100, volumes 1 then 2, Lgk[1]=1 gives
						// k=100·0.5=50. For any other function, the raw response is used and the
						// uncertainty is rejected.
						if (foundComponent.Function == 9)
							{
							k = concenration*injection.Volume/foundComponent.Response;
							controlParam = ControlParameter.K;
							}
						else if (foundComponent.Function == 4)
							{
							if (double.IsNaN(initVolume))
								initVolume = injection.Volume;
							ComponentCheckGrad checkGrad = componentCheck.FindCheckGrad(foundComponent);
							if (!object.ReferenceEquals(checkGrad, null))
								k = foundComponent.Response*Math.Pow(initVolume/injection.Volume, 1/checkGrad.Lgk[1]);
							else
								k = double.NaN;
							}
						else
							{
							k = foundComponent.Response;
							uncertaintyOk = false;
							}

						pair.K.Add(injection.Identifier, k);

						// The first injection fixes minDelta. A NaN there only adds one remark,
						// because the NaN guard skips every later comparison.
						if (minDelta == Double.MaxValue)
							{
							minDelta = foundComponent.Uncertainty;
							if (double.IsNaN(minDelta))
								{
								componentCheck.AddRemark(ComponentCheckRemark.UndefinesIsNotSet, injection);
								uncertaintyOk = false;
								}
							}
						else if ((minDelta != foundComponent.Uncertainty) && (!Double.IsNaN(minDelta)))
							{
							componentCheck.AddRemark(ComponentCheckRemark.DefinesMoreThanOneUndefines, concenration);
							uncertaintyOk = false;
							}

						if (double.IsNaN(midK))
							{
							minK = k;
							maxK = k;
							midK = k;
							}
						else
							{
							minK = Math.Min(k, minK);
							maxK = Math.Max(k, maxK);
							midK += (k);
							}
						}
					// Divides by the group size, not by the number of k values summed. If the
					// component was never found, midK stays NaN.
					midK /= injections.Count;

					pair.Mid = uncertaintyOk ? midK : double.NaN;

					// Relative spread in percent. Example: k values 98, 100 and 102 give
					// 100·(102−98)/100=4%.
					if (checkFunction)
						pair.Rkj = 100.0*(maxK - minK)/midK;
					else
						pair.Rkj = double.NaN;

					GOST_P53367Component gost53367Component = GOST_P_53367_2009.Dictionary[componentCheck.Name];
					if (!object.ReferenceEquals(gost53367Component, null))
						{
						if (gost53367Component.ConcentracionRange.ValueInRange(concenration))
							{
							// Allowed limit: f·√(U(C)² − 1.7·(100·minDelta/C)²). Example: C=10,
							// U=2 and minDelta=0.05 give val=4−0.425=3.575, f=0.6·0.8=0.48, and
							// RKj≈0.908. A negative val adds a remark, and Math.Sqrt then makes
							// RKj NaN.
							double f = 0.6*
							           (concenration <= 13 ? 0.8 : 0.65);
							double val = (Math.Pow(gost53367Component.Undefines(concenration), 2)) -
							             1.7*Math.Pow(100.0*minDelta/concenration, 2);
							if (val < 0)
								componentCheck.AddRemark(ComponentCheckRemark.UndefinesIsAboveNorm, concenration);

							pair.RKj = f*Math.Sqrt(val);
							}
						else
							{
							componentCheck.AddRemark(ComponentCheckRemark.ConcentrationAboveNormTable1, concenration);
							uncertaintyOk = false;
							}
						// This check runs before RKj is cleared for a bad uncertainty, so it still
						// sees the computed limit.
						if (pair.IsAboveNorm)
							componentCheck.AddRemark(ComponentCheckRemark.RazmahIsAboveNorm, concenration);

						if (!uncertaintyOk)
							pair.RKj = double.NaN;

						// The control parameter comes from the last injection of the group. Groups
						// that disagree turn the component into Many.
						if (componentCheck.ControlParameter == ControlParameter.None)
							componentCheck.ControlParameter = controlParam;
						else if (componentCheck.ControlParameter != controlParam)
							{
							componentCheck.ControlParameter = ControlParameter.Many;
							componentCheck.AddRemark(ComponentCheckRemark.ControlParameterIsDifferent, "");
							}
						// Results are stored only for components found in the GOST_P_53367_2009
						// dictionary.
						componentCheck.DicRightControl.Add(concenration, pair);
						}
					}
				}

			// Components with critical remarks are kept out of the accuracy list.
			foreach (ComponentCheck check in ComponentCheckList)
				{
				if (check.HaveCriticalRemarks)
					NotControlAccuracy.Add(check);
				else
					ControlAccuracy.Add(check);
				}
			

			// Chromatograms form the outer loop, so each ResolutionCheck gets one value per
			// chromatogram while its peak chain holds.
			foreach (Injection chrom in chroms)
				foreach (ComponentCheck check in ComponentCheckList)
					{
					ResolutionCheck resolutionCheck = FindPeak12(check.Name, chrom, ResolutionCheckList);
					if (!object.ReferenceEquals(resolutionCheck, null))
						CalcResolution(resolutionCheck);
					}
			// Sets the digit count globally. This affects the funcStr comparison below and any
			// later formatting.
			Rennodex.NaturalGas.Plugins.Base.FunctionToStr.CountDigit = 15;
			// A component enters ComponentsWithFunctions only if it is present in every
			// chromatogram with one function type. For functions other than 9 and 4, the function
			// text must also be identical, except for undetected components.
			foreach (KeyValuePair<string, InjectionList> pair in ComponentsGroupByName)
				{
					var componentName = pair.Key;
					var funcStr = (string)null;
					var isBad = false;
					var compInfo = new Injection.Component()
						{
							Name = componentName,
							FunctionFactors = new double[2],
							Function = NoFunction
						};

					foreach (Injection injection in CheckChroms)
					{
						var component = injection.Components.Find(componentName);
						if (object.ReferenceEquals(component, null))
						{
							AddToDic(ComponentsNotPresentInAllChroms, componentName);
							isBad = true;
							continue;
						}
						// The first chromatogram sets the reference. For functions 9 and 4 with a
						// ComponentCheck, the factors come from the matching grad check, and a
						// missing grad check marks the component bad.
						if (compInfo.Function == NoFunction)
						{
							compInfo.Function = component.Function;
							compInfo.Detection = component.Detection;
							var check = ComponentCheckList.Find((ComponentCheck a) => a.Name == componentName);
							if (!IsNotTrueFunction(component.Function) &&
								!object.ReferenceEquals(check, null))
							{
								ComponentCheckGrad findCheckGrad = check.FindCheckGrad(component);
								if (object.ReferenceEquals(findCheckGrad, null))
									isBad = true;
								else
									compInfo.FunctionFactors = findCheckGrad.ConvertToFunctionFactors();
							}
							else
							{
								compInfo.FunctionFactors = component.FunctionFactors;
							}
							funcStr = BaseFunction.FunctionToString((TypeFunction) component.Function,
								component.FunctionFactors);
							continue;
						}
						if (compInfo.Function != component.Function)
						{
							AddToDic(ComponentsWithDifferentFunction, componentName);
							isBad = true;
							continue;
						}
						// Coefficients are compared as text at 15 digits, against the first
						// chromatogram's text.
						if (IsNotTrueFunction(compInfo.Function) &&
							compInfo.Detection != IdentityMethod.Undetected &&
							funcStr != BaseFunction.FunctionToString((TypeFunction) component.Function,
								component.FunctionFactors))
						{
							AddToDic(ComponentsWithDifferentCoefficients, componentName);
							isBad = true;
						}
					}
					if (!isBad)
					{
						ComponentsWithFunctions.Add(compInfo);
					}
				}
			}

		/// <summary>
		/// Adds the value only if it is not present yet.
		/// </summary>
		private static void AddToDic(IList<string> dic, string value)
			{
			if (dic.Contains(value))
				return;
			dic.Add(value);
			}

		/// <summary>
		///     Формирует линию для вычесления
		/// </summary>
		/// <returns> K-угол объекта </returns>
		private static PointD CalcLinear(Peak peak)
			{
			// Baseline through the peak's start and end points.
			List<double> x = new List<double>() {peak.BeginTime, peak.EndTime};
			return BaseFunction.CalcLinear(x, new List<double>() {peak.BeginResponse, peak.EndResponse});
			}

		/// <summary>
		/// Adds one resolution value for the pair. When there is no second peak, NaN is added
		/// instead, and it still counts as a sample.
		/// </summary>
		private static void CalcResolution(ResolutionCheck resolutionCheck)
			{
			if (object.ReferenceEquals(resolutionCheck.Peak2, null))
				{
				resolutionCheck.SumResolution = double.NaN;
				return;
				}
			PointD p1 = CalcLinear(resolutionCheck.Peak1);
			PointD p2 = CalcLinear(resolutionCheck.Peak2);

			// Each entry pairs a multiplier K with the fraction of peak height B at which the
			// width is measured. The default is the first entry.
			var factors = new List<PointD>
				{
					new PointD(1.177, 0.5),
				    new PointD(1, 0.607),
					new PointD(0.5, 0.882)
				};

			PointD par = factors[0];

			double k = par.K;
			double b = par.B;

			// Only for peaks that touch at the same point does the code step to higher fractions
			// (0.5, 0.607, 0.882). It stops at the first level where both peaks stay at or above
			// the shared valley. If none fits, the last entry stays.
			if ((resolutionCheck.Peak1.EndTime == resolutionCheck.Peak2.BeginTime) &&
			    (resolutionCheck.Peak1.EndResponse == resolutionCheck.Peak2.BeginResponse))
				{
				foreach (PointD factor in factors)
					{
					k = factor.K;
					b = factor.B;

					var peak1y = p1.GetY(resolutionCheck.Peak1.TopTime);
					var h1 = peak1y + b*resolutionCheck.Peak1.Height;
					var peak2y = p2.GetY(resolutionCheck.Peak2.TopTime);
					var h2 = peak2y + b*resolutionCheck.Peak2.Height;
					var peak1End = resolutionCheck.Peak1.EndResponse;

					if (Math.Min(h1, h2) >= peak1End)
						break;
					}
				}
			double halfWidthPeak1 = GetHalfWidth(resolutionCheck.Peak1, resolutionCheck.Channel, p1, b);
			double halfWidthPeak2 = GetHalfWidth(resolutionCheck.Peak2, resolutionCheck.Channel, p2, b);
			// Example: tops at 5.0 and 5.5, widths 0.1 each and k=1.177 give 1.177·0.5/0.2≈2.94.
			resolutionCheck.SumResolution += k*
			                                 (resolutionCheck.Peak2.TopTime - resolutionCheck.Peak1.TopTime)/
			                                 (halfWidthPeak2 + halfWidthPeak1);
			}

		/// <summary>
		/// Only function types 9 and 4 count as valid here.
		/// </summary>
		public static bool IsNotTrueFunction(int function)
			{
			return
				(function != 9) &&
				(function != 4);
			}

		/// <summary>
		/// Scans channel samples from the peak start, excluding the end index, using the height
		/// above the baseline. The first sample at or above part·Height starts the width, and the
		/// next one below it ends it. Example: Height 10 at part 0.5 uses a threshold of 5. If the
		/// level is never crossed, the begin or end time of the peak is used.
		/// </summary>
		public static double GetHalfWidth(Peak peak, Channel channel, PointD line, double part)
			{
			var height = peak.Height * part;
			var startFind = true;

			double firstTime = peak.BeginTime;
			double lastTime = peak.EndTime;

			int lastIndex = channel.TimeToIndex(peak.EndTime);
			for (int i = channel.TimeToIndex(peak.BeginTime); i < lastIndex; i++)
				{
				double h = Math.Abs(channel.Y(i) - line.GetY(channel.X(i)));
				if (startFind)
					{
					if (h >= height)
						{
						startFind = false;
						firstTime = channel.X(i);
						}
					}
				else
					{
					if (h < height)
						{
						lastTime = channel.X(i);
						break;
						}
					}
				}
			return lastTime - firstTime;
			}

		#region Helpers

		/// <summary>
		/// Adds HaveDifferentComponents each time a later chromatogram's count or names differ from
		/// the first. DontHaveSera is added when no component has an entry in the dictionary.
		/// </summary>
		private static RemarksGost53367 CheckComponents(IEnumerable<Injection> injectionsUsed)
			{
			RemarksGost53367 result = new RemarksGost53367();

			List<string> components = new List<string>();
			bool firstPass = true;

			bool allComponentIsControled = true;
			foreach (Injection injection in injectionsUsed)
				{
				if (!firstPass)
					{
					if (components.Count != injection.Components.Count)
						result += RemarksGost53367.HaveDifferentComponents;
					}

				foreach (Injection.Component component in injection.Components)
					{
					if (allComponentIsControled)
						if (!Equals(GOST_P_53367_2009.Dictionary[component.Name], null))
							allComponentIsControled = false;


					if (firstPass)
						{
						components.Add(component.Name);
						}
					else
						{
						if (components.IndexOf(component.Name) < 0)
							result += RemarksGost53367.HaveDifferentComponents;
						}
					}
				firstPass = false;
				}

			if (allComponentIsControled)
				result += RemarksGost53367.DontHaveSera;
			return result;
			}

		/// <summary>
		/// Resets the accumulated total and both uncertainties.
		/// </summary>
		private static void Zero(ref SeraCheck value)
			{
			value.C = 0;
			value.Uabs = 0;
			value.Urel = 0;
			}

		/// <summary>
		/// Returns true when every name in list1 also occurs in list2. Extra names in list2 are not
		/// noticed, and a null list gives false.
		/// </summary>
		private static bool SameComponents(IEnumerable<Injection.Component> list1, IEnumerable<Injection.Component> list2)
			{
			if (Equals(list1, null) || Equals(list2, null))
				return false;

			bool find;
			foreach (Injection.Component component1 in list1)
				{
				// Here find is true while the name is still unmatched.
				find = true;
				foreach (Injection.Component component2 in list2)
					{
					if (component1.Name == component2.Name)
						{
						find = false;
						break;
						}
					}
				if (find)
					return false;
				}
			return true;
			}

		/// <summary>
		/// Groups chromatograms by component name, creating the group on first use.
		/// </summary>
		private void AddToDic(string name, Injection chrom)
			{
			if (!ComponentsGroupByName.ContainsKey(name))
				ComponentsGroupByName.Add(name, new InjectionList());
			var list = ComponentsGroupByName[name];
			list.Add(chrom);
			}

		private static void AddToList(IList<string> source, string value)
			{
			foreach (string name in source)
				{
				if (name == value)
					return;
				}
			source.Add(value);
			}

		#endregion

		#region Get Property

		public Dictionary<string, InjectionList> ComponentsGroupByName { get; set; }

		public List<Injection.Component> ComponentsWithFunctions { get; private set; }
		public List<string> ComponentsWithDifferentFunction { get; private set; }

		public List<string> ComponentsWithDifferentCoefficients { get; private set; }

		public List<string> ComponentsNotPresentInAllChroms { get; private set; }

		public List<string> NotControledComponents { get; private set; }

		public List<string> LimitNotTrueFunction { get; private set; }

		public List<string> LimitNotHaveData { get; private set; }

		public List<string> ConcentrationAboveNorm { get; private set; }

		/// <summary>
		/// True when there are no check chromatograms or their count is not exactly three.
		/// </summary>
		public bool CountChromsNot3
			{
			get
				{
				return Equals(CheckChroms, null) || !(CheckChroms.Count == 3);
				}
			}

		public bool IsHaveCalcAccuracy { get; private set; }

		public bool IsHaveDifferentComponents { get; private set; }

		public Injection ZeroChrom { get; private set; }

		public bool HaveDefConcentration { get; private set; }

		public List<GradCheck_P53367> GradCheck { get; private set; }

		public InjectionList GraduationAll { get; private set; }

		public InjectionList GoodChroms { get; private set; }

		public InjectionList BadChroms { get; private set; }

		public InjectionList CheckChroms { get; private set; }

		public List<ComponentCheck> ComponentCheckList { get; private set; }

		public List<ComponentCheck> ControlAccuracy { get; private set; }

		public List<ComponentCheck> NotControlAccuracy { get; private set; }

		public List<ResolutionCheck> ResolutionCheckList { get; private set; }

		public RemarksGost53367 Remarks { get; private set; }

		#endregion

		/// <summary>
		/// Returns the ResolutionCheck for the component in this chromatogram, or null. The first
		/// chromatogram that has the peak creates and registers one. Later ones reuse it only if
		/// the sensor and the following peak's name and presence match. A mismatch returns null but
		/// leaves the entry in the list.
		/// </summary>
		private static ResolutionCheck FindPeak12(string componentName, Injection injection,
		                                          List<ResolutionCheck> listCheck)
			{
			Peak peak;
			string nextId;

			//Ищем предыдущий хроматограмму с таким же сенсором// если мы внутри
			ResolutionCheck resolutionCheck =
				listCheck.Find(a => a.ComponentName == componentName);
			if (object.ReferenceEquals(resolutionCheck, null))
				{
				foreach (Channel channel in injection.Channels)
					{
					peak = channel.Peaks.Find(a => a.ComponentName == componentName);
					if (!object.ReferenceEquals(peak, null))
						{
						resolutionCheck = new ResolutionCheck
							{
								ComponentId = componentName,
								ComponentName = peak.ComponentName,
								SensorId = channel.SensorId,
								Peak1 = peak,
								Peak2 = FindNextPeak(channel.Peaks, peak, out nextId),
								NextPeakName = nextId,
								Channel = channel
							};
						listCheck.Add(resolutionCheck);
						break;
						}
					}
				}
			else
				{
				bool peakFound = false;
				foreach (Channel channel in injection.Channels)
					{
					peak = channel.Peaks.Find(a => a.ComponentName == componentName);
					if (!object.ReferenceEquals(peak, null))
						{
						peakFound = true;
						Peak next = FindNextPeak(channel.Peaks, peak, out nextId);

						// Any change in sensor or in the following peak breaks the chain for this
						// chromatogram, so values from different peak pairs are not averaged
						// together.
						if ((resolutionCheck.SensorId != channel.SensorId) ||
						    ((object.ReferenceEquals(resolutionCheck.Peak2, null) && !object.ReferenceEquals(next, null))
						     ||
						     (!object.ReferenceEquals(resolutionCheck.Peak2, null) && object.ReferenceEquals(next, null)) ||
						     (resolutionCheck.NextPeakName != nextId)))
							{
							//Рвем цепочку;
							resolutionCheck = null;
							break;
							}

						resolutionCheck.Channel = channel;
						resolutionCheck.Peak1 = peak;
						resolutionCheck.Peak2 = next;
						break;
						}
					}
				if (!peakFound)
					resolutionCheck = null;
				}

			// Entries without a second peak are removed, so a later chromatogram can create a
			// fresh one.
			if (!object.ReferenceEquals(resolutionCheck, null) && object.ReferenceEquals(resolutionCheck.Peak2, null))
				{
				listCheck.Remove(resolutionCheck);
				resolutionCheck = null;
				}

			return resolutionCheck;
			}

		/// <summary>
		/// The next peak by list position, or null when the peak is last or not in the list.
		/// </summary>
		private static Peak FindNextPeak(List<Peak> peaks, Peak peak, out string nextPeakName)
			{
			int indexOfComponent = peaks.IndexOf(peak);
			if ((indexOfComponent < peaks.Count - 1) && (indexOfComponent >= 0))
				{
				Peak nextPeak = peaks[indexOfComponent + 1];
				nextPeakName = nextPeak.ComponentName;
				return nextPeak;
				}
			nextPeakName = null;
			return null;
			}
		}
	}
