/*
 * Fits a calibration curve for one component, giving the injected quantity (concentration times
 * volume) as a polynomial in response, and compares it with the component's source function. The
 * constructor groups adjacent points of equal concentration into GradLevels. The static SetupEject
 * picks the outlier check that Calculate then runs on each level. BuildLinearGrad picks the power
 * and whether a free term stays, using Student's t tests, and fills FindFactors, FindPower and
 * FreeFactorExists, which CheckMonotony and CompareKoefs then read. MarkMonotonyArea must run
 * before CheckMonotonyBySourceFunction, because it sets the AreInOneArea delegate that call uses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FirebirdSql.Data.FirebirdClient;

using Rennodex.IO.ProjectAccess;
using static Rennodex.IO.ProjectAccess.Injection;

using Rennodex.NaturalGas.Ejection;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
	public class GraduatedComponentList : List<GraduatedComponent> { }
	public class GraduatedComponent : ComponentBase
	{
		#region поля и свойства

		/// <summary>
		/// Shared by every GraduatedComponent: SetupEject assigns it and each instance's Calculate
		/// uses it, so changing the check type affects all components at once.
		/// </summary>
		static IEjectionCheck _ejectionCheck;
		public static IEjectionCheck EjectionCheck { get { return _ejectionCheck; } }


		/// <summary>
		/// Ссылка на компонент на исходные свойства компонента
		/// </summary>
		public Component BaseComponent { get; private set; }

		/// <summary>
		/// Единицы измерений концентрации
		/// </summary>
		public string Unit { get; private set; }

		/// <summary>
		/// градуировочные точки одного компонента
		/// </summary>
		public GradLevelList GradLevels { get; private set; }

		/// <summary>
		/// Градуировочные точки, для которых были вычислены коэффициенты и св. член
		/// </summary>
		public List<int> EjectFindLevels { get; private set; }

		/// <summary>
		/// Indexed by power of response: slot 0 is the free term and slots 1 to 3 are the factors
		/// of r, r² and r³. BuildLinearGrad resets all four to NaN, and NaN stays in any slot the
		/// chosen model does not use.
		/// </summary>
		public double[] FindFactors { get; private set; }
		/// <summary>
		/// Chosen polynomial power; 0 when no power passed the test or there were too few points.
		/// </summary>
		public int FindPower { get; private set; }
		/// <summary>
		/// 1 when FindFactors[0] is part of the model, else 0, so that FindPower + FreeFactorExists
		/// counts the fitted factors.
		/// </summary>
		public int FreeFactorExists { get; private set; }
		//указывает, нормальная ли монотонность таблицы (выпуклость и вогнутость нормальны, а пересечение оси у - нет)
		public bool IsMonot { get; private set; }
		/// <summary>
		/// Set by CompareKoefs when the fitted shape or any rounded factor differs from the source
		/// function; UnEqNumbers holds the indices of the factors that differ.
		/// </summary>
		public bool CoefsUnEqual { get; private set; }
		public List<int> UnEqNumbers { get; private set; }

		/// <summary>
		/// _resps refers to the caller's array. _quans holds concentration times volume for each
		/// point. In _uncerts, NaN or 0 means that point has no uncertainty.
		/// </summary>
		private readonly double[] _resps;
		private readonly double[] _quans;
		private readonly double[] _uncerts;
		/// <summary>
		/// Point count, taken from the responses; the concentration, volume and uncertainty arrays
		/// are indexed up to it, so they must be at least this long.
		/// </summary>
		private readonly int _gradLen;
		private bool _notFullUncert;
		public bool NotFullUncert { get { return _notFullUncert; } }
		private bool _tooLittleSource;
		public bool TooLittleSource { get { return _tooLittleSource; } }
		/// <summary>
		/// Highest power of the source function, from PowerByFunction; it decides which
		/// AreInOneArea variant MarkMonotonyArea installs.
		/// </summary>
		private readonly int _baseComponentMaxPower;
		/// <summary>
		/// Vertex of the source parabola, or the sorted turning points of the source cubic, set by
		/// MarkMonotonyArea and read by the For…Power methods.
		/// </summary>
		private double _rExtr1;
		private double _rExtr2;

		#endregion

		/// <summary>
		/// Indexed by power, so PowerFunctions[k] returns x^k; the fitting code takes prefixes of
		/// this array and the derivative helpers use indices 1 and 2.
		/// </summary>
		private static readonly BaseFunction[] PowerFunctions = new BaseFunction[]
		{
			new BaseFunction(GraduatedComponent.ZeroPower),
			new BaseFunction(GraduatedComponent.FirstPower),

			new BaseFunction(GraduatedComponent.SecondPower),
			new BaseFunction(GraduatedComponent.ThirdPower),
			new BaseFunction(GraduatedComponent.ForthPower),
		};

		/// <summary>
		/// Builds _quans point by point and starts a new level wherever the concentration changes,
		/// so equal concentrations must be adjacent to share a level.
		/// </summary>
		public GraduatedComponent(
			Component component,
			double[] concentations, double[] responces, double[] volumes, double[] uncerts,
			string unit,
			List<Injection> injList
			)
			: base(component.Name, component.Group)
		{
			BaseComponent = component;
			_baseComponentMaxPower = PowerByFunction(component.Function);

			Unit = unit;

			_gradLen = responces.Length;

			_resps = responces;
			_quans = new double[_gradLen];
			for (int a = 0; a < _quans.Length; a++)
				_quans[a] = concentations[a] * volumes[a];
			_uncerts = uncerts;

			GradLevels = new GradLevelList();
			// With no concentrations no level is made; otherwise the block after the loop always
			// adds the last run, so at least one level exists.
			if (concentations.Length > 0)
			{
				//формируем список полей-уровней
				int start = 0;
				double prev = concentations[start];
				for (int a = 1; a < concentations.Length; a++)
				{
					if (concentations[a] != prev)
					{
						// NaN never equals anything, so a run of NaN concentrations would split at
						// every point; this test keeps consecutive NaNs in one level.
						if (!(double.IsNaN(concentations[a]) && double.IsNaN(prev)))
						{
							// Example: concentrations {1, 1, 2} close the first level at a = 2
							// with len1 = 2, copying points 0 and 1; start then moves to 2.
							int len1 = a - start;
							double[] resps1 = new double[len1];
							double[] volumes1 = new double[len1];
							System.Array.Copy(responces, start, resps1, 0, len1);
							System.Array.Copy(volumes, start, volumes1, 0, len1);
							// Keeps each distinct uncertainty of the run once, in first-seen
							// order; CheckWarnings treats a count other than one as mixed
							// uncertainties.
							List<double> uncertList = new List<double>() { uncerts[start] };
							for (int v = start + 1; v < a; v++)
							{
								if (!uncertList.Contains(uncerts[v]))
									uncertList.Add(uncerts[v]);
							}
							
							var injs = new Injection[len1];
							// List.CopyTo throws if injList is shorter than start + len1, so the
							// list must cover every point.
							injList.CopyTo(start, injs, 0, len1);

							GradLevels.Add(new GradLevel(prev, uncertList, len1, resps1, volumes1, injs, this));
							start = a;
							prev = concentations[start];
						}
					}
				}
				{
					// Closes the last run, which the loop never closes because it only ends a run
					// when a later value differs.
					int len1 = concentations.Length - start;
					double[] resps1 = new double[len1];
					double[] volumes1 = new double[len1];
					System.Array.Copy(responces, start, resps1, 0, len1);
					System.Array.Copy(volumes, start, volumes1, 0, len1);
					List<double> uncertList = new List<double>() { uncerts[start] };
					for (int v = start + 1; v < concentations.Length; v++)
					{
						if (!uncertList.Contains(uncerts[v]))
							uncertList.Add(uncerts[v]);
					}

					var injs = new Injection[len1];
					injList.CopyTo(start, injs, 0, len1);

					GradLevels.Add(new GradLevel(prev, uncertList, len1, resps1, volumes1, injs, this));
				}
			}
		}


		#region расчёт

		/// <summary>
		/// Replaces the shared check for all components and passes it the setup data; with
		/// EjectCheck.None the previous check, if any, stays in place and is not set up again.
		/// </summary>
		public static void SetupEject(EjectionSetupData ejectionSetupData, EjectCheck ejectType)
		{
			switch (ejectType)
			{
				case EjectCheck.Grubs1:
					_ejectionCheck = new Grubs1EjectionCheck();
					break;
				case EjectCheck.Grubs2:
					// Only this choice carries a second check, a Grubs1 check assigned to
					// DopCheck.
					_ejectionCheck = new Grubs2OrManySimilarEjectionCheck()
					{
						DopCheck = new Grubs1EjectionCheck()
					};
					break;
				case EjectCheck.Grubs3:
					_ejectionCheck = new Grubs2DifferentEjectionCheck();
					break;
				case EjectCheck.Normal:
					_ejectionCheck = new NormalEjectionCheck();
					break;
				case EjectCheck.None:
					break;
			}
			if (ejectType != EjectCheck.None)
				_ejectionCheck.SetupCalculation(ejectionSetupData);
		}

		#region EjectCheck

		/// <summary>
		/// Needs SetupEject first. Runs the shared check on the responses of each level whose
		/// IsMonotChecked is 0, and rebuilds EjectFindLevels with the indices of the levels where
		/// point numbers were committed.
		/// </summary>
		public void Calculate()
		{
			EjectFindLevels = new List<int>();
			for (int a = 0; a < GradLevels.Count; a++)
			{
				GradLevel gradLevel = GradLevels[a];
				if (gradLevel.IsMonotChecked == 0)
				{
					int[] numbers;
					double fact;
					double krit;
					int result = _ejectionCheck.StartCalculation(gradLevel.Responces, out numbers, out fact, out krit);
					// Result 1 marks the level too small; 2 and 3 commit the returned point
					// numbers and differ only in the flag passed to CommitNumbers; 0 changes
					// nothing.
					switch (result)
					{
						case 1:
							gradLevel.LevelTooSmall = true;
							break;
						case 2:
							gradLevel.CommitNumbers(numbers, false);
							EjectFindLevels.Add(a);
							break;
						case 3:
							gradLevel.CommitNumbers(numbers, true);
							EjectFindLevels.Add(a);
							break;
						case 0: break;
					}
					// Stored for every checked level whatever the result, so values from an
					// earlier run are overwritten.
					gradLevel.Fact = fact;
					gradLevel.Krit = krit;
					gradLevel.KritRound = _ejectionCheck.KritRound;
				}
			}
		}

		#endregion

		/// <summary>
		/// Fits quantity as a polynomial in response by least squares for each power from 1 up to
		/// the limit, keeps the highest power whose added term passes Student's test, then tests
		/// the free term and refits without it if it fails.
		/// </summary>
		public void BuildLinearGrad(AlphaSize alphaSize, bool equally)
		{
			_notFullUncert = false;
			
			bool useUncerts;

			// Counts the points without uncertainty (NaN or 0); weighting is used only when this
			// count is zero.
			int len = 0;
			for (int a = 0; a < _uncerts.Length; a++)
				if (double.IsNaN(_uncerts[a]) || _uncerts[a] == 0)
					len++;
			
			if (len == 0)
			{
				// With equally set, weights are used only if every uncertainty equals the first
				// one.
				if (equally)
				{
					double uncert = _uncerts[0];
					useUncerts = Array.TrueForAll(_uncerts, u=>(u==uncert));
				}
				else
				{
					useUncerts = true;
				}
			}
			else
			{
				useUncerts = false;
				// _notFullUncert marks a partial set, where some but not all uncertainties are
				// missing; when all are missing the flag stays false.
				if (len != _uncerts.Length)
					_notFullUncert = true;
			}

			double[] wCons = null;
			// Weighted form: the quantity and every basis value of a point are divided by that
			// point's uncertainty.
			if (useUncerts)
			{
				wCons = new double[_quans.Length];
				for (int a = 0; a < wCons.Length; a++)
					wCons[a] = _quans[a] / _uncerts[a];
			}

			FindFactors = new double[]
			{
				double.NaN,
				double.NaN,
				double.NaN,
				double.NaN
			};
			FindPower = 0;
			FreeFactorExists = 0;

			// porog collects the distinct quantities; their count limits the power that can be
			// fitted.
			List<double> porog = new List<double>();
			for (int a = 0; a < _quans.Length; a++)
			{
				if (!porog.Contains(_quans[a]))
					porog.Add(_quans[a]);
			}
			
			

			//случай с одной точкой
			_tooLittleSource = false;
			// All points distinct and fewer than five means no fit: FindFactors stay NaN and
			// FindPower stays 0. A single point also ends here.
			if (_gradLen == porog.Count)
			{
				if (_gradLen < 5)
				{
					_tooLittleSource = true;
					return;
				}
			}
			// Two or more points sharing one quantity give a fit of q = b·r through zero. Example,
			// unweighted: responses 2 and 2 with quantity 1 give v1 = 4 and v2 = 8, so
			// FindFactors[1] = 0.5.
			if (porog.Count == 1)
			{
				double v1 = 0;
				double v2 = 0;
				if (useUncerts)
				{
					for (int a = 0; a < _gradLen; a++)
					{
						double qrwi = _resps[a] / _uncerts[a];
						v1 += qrwi * wCons[a];
						v2 += qrwi * qrwi;
					}
				}
				else
				{
					for (int a = 0; a < _gradLen; a++)
					{
						v1 += _resps[a] * _quans[a];
						v2 += _resps[a] * _resps[a];
					}
				}
				FindFactors[1] = v1 / v2;
				FindPower = 1;
				FreeFactorExists = 0;
				return;
			}
			else if (porog.Count > 1)
			{
				//максимальная степень = количество отличающихся значений квантовых характеристик - 1, однако может быть не больше 3-х.
				int maximalPower = porog.Count > 4 ? 3 : porog.Count - 1;
				int freeFactorAvailable = 1;	//иначе свободный член не учитывается этими возможностями
				// Results per power at index power − 1. Example: 3 distinct quantities give
				// maximalPower 2, and six or more give 3.
				double[] barStud = new double[maximalPower];
				double[] criticalStudent = new double[maximalPower];
				double[][] factors = new double[maximalPower][];
				double[] mDisps = new double[maximalPower];
				double[][,] dispersionsOfFactors = new double[maximalPower][,];
				double prevRegressionDisp = 0;
				double prevResidualDisp = 0;
				double dispOfFirstFactor = 0;

				for (int power = 1; power <= maximalPower; power++)
				{
					int freePower = power + freeFactorAvailable;
					// Each pass fits power + 1 factors including the free term, leaving _gradLen −
					// power − 1 degrees of freedom.
					int restDegree = _gradLen - freePower;

					//формируем базисные функции
					BaseFunction[] baseF = new BaseFunction[power+1];
					for (int a = 0; a <= power; a++)
						baseF[a] = PowerFunctions[a];

					//формируем базисную матрицу
					double[,] baseP = new double[_gradLen, baseF.Length];
					if (useUncerts)
					{
						for (int g = 0; g < _gradLen; g++)
						{
							for (int f = 0; f < baseF.Length; f++)
								baseP[g, f] = baseF[f].Invoke(_resps[g]) / _uncerts[g];
						}
					}
					else
					{
						for (int g = 0; g < _gradLen; g++)
						{
							for (int f = 0; f < baseF.Length; f++)
								baseP[g, f] = baseF[f].Invoke(_resps[g]);
						}
					}

					//объединяем левую и правую часть
					double[,] baseInv = Matrix.Transp(baseP);
					// Normal equations, factors = (BᵀB)⁻¹Bᵀy. The inverse is kept because its
					// [0,0] entry later scales the variance of the free term.
					double[,] formula = Matrix.Mult(baseInv, baseP);
					double[,] reverseF = Matrix.Invert(formula);
					dispersionsOfFactors[power - 1] = reverseF;
					double[] bM = Matrix.MultVector(baseInv, useUncerts ? wCons : _quans);
					double[] potFactors = Matrix.MultVector(reverseF, bM);
					factors[power - 1] = potFactors;

					//определяем остаточную дисперсию
					double disp1 = 0;
					double residualDisp = 0;
					double restDisp = 0;
					double[] responses = new double[_gradLen];
					// Fitted values use the unweighted basis and every factor including the free
					// term, so residuals are measured against the raw quantities even in the
					// weighted case.
					for (int a = 0; a < _gradLen; a++)
					{
						double val = 0;
						for (int b = 1 - freeFactorAvailable; b <= power; b++)
						{
							val += potFactors[b] * baseF[b].Invoke(_resps[a]);
						}
						responses[a] = val;
						disp1 += val;
					}
					disp1 /= _gradLen;
					// residualDisp is the spread of the fitted values about their mean; restDisp
					// sums the squared residuals and is then divided by the degrees of freedom.
					for (int a = 0; a < _gradLen; a++)
					{
						double el = responses[a] - disp1;
						
						residualDisp += el * el;

						el = _quans[a] - responses[a];
						restDisp += el * el;
					}
					restDisp /= restDegree;
					mDisps[power - 1] = restDisp;

					// t for the newly added term: the rise in explained spread over the previous
					// power, divided by the residual variance, under a square root; it is rounded
					// to the table's digits before the comparison.
					double realStud = Math.Sqrt((residualDisp - prevRegressionDisp) / restDisp);
					int digits;
					criticalStudent[power - 1] = StudKoef(restDegree, out digits);
					barStud[power - 1] = Math.Round(realStud, digits, MidpointRounding.AwayFromZero);

					prevRegressionDisp = residualDisp;
				}

				//проверка на основе t-критерия Стьюдента
				//t-критерий должен наименьший из возможных удовлетворять условию ba/a<t

				//определяем фактическую фиктивную функцию
				for (int activPower = maximalPower; activPower >= 1; activPower--)
				{
					if (barStud[activPower - 1] < criticalStudent[activPower - 1])
					{
						if (activPower == 1)
						{
							FindPower = 0;
							FreeFactorExists = 0;
							return;
						}
						else
							continue;
					}
					else
					{
						for (int a = 1 - freeFactorAvailable; a <= activPower; a++)
						{
							FindFactors[a] = factors[activPower - 1][a];
						}
						FindPower = activPower;
						FreeFactorExists = freeFactorAvailable;
						prevResidualDisp = mDisps[activPower - 1];
						// Keeps the residual variance and the free term's diagonal entry of
						// (BᵀB)⁻¹ for the free-term test below.
						dispOfFirstFactor = dispersionsOfFactors[activPower-1][0,0];
						break;
					}
				}

				int freeDegree = FindPower + FreeFactorExists;
				int critDigits;
				// Critical t for the chosen model's residual degrees of freedom, which is _gradLen
				// minus the number of fitted factors.
				double bigCrit = StudKoef(_gradLen - freeDegree, out critDigits);

				//критерий Стьюдента
				double criterF = bigCrit * Math.Sqrt(prevResidualDisp) * Math.Sqrt(dispOfFirstFactor);
				// The free term is dropped when its magnitude does not exceed t times its standard
				// error, sqrt(s²·c₀₀). The remaining powers are then refitted through zero.
				if (Math.Abs(FindFactors[0]) <= criterF)
				{
					FindFactors[0] = double.NaN;
					FreeFactorExists = 0;

					//пересчитываем коэффициенты без свободного члена
					BaseFunction[] baseFree = new BaseFunction[FindPower];
					for (int a = 0; a < FindPower; a++)
						baseFree[a] = PowerFunctions[a + 1];

					double[,] baseFreeP = new double[_gradLen, baseFree.Length];
					if (useUncerts)
					{
						for (int g = 0; g < _gradLen; g++)
						{
							for (int f = 0; f < baseFree.Length; f++)
								baseFreeP[g, f] = baseFree[f].Invoke(_resps[g]) / _uncerts[g];
						}
					}
					else
					{
						for (int g = 0; g < _gradLen; g++)
						{
							for (int f = 0; f < baseFree.Length; f++)
								baseFreeP[g, f] = baseFree[f].Invoke(_resps[g]);
						}
					}

					double[,] baseFreeInv = Matrix.Transp(baseFreeP);
					double[,] formulaFree = Matrix.Mult(baseFreeInv, baseFreeP);
					double[,] reverseFree = Matrix.Invert(formulaFree);
					double[] bMFree = Matrix.MultVector(baseFreeInv, useUncerts ? wCons : _quans);
					double[] freeFactors = Matrix.MultVector(reverseFree, bMFree);
					for (int a = 1; a <= FindPower; a++)
						FindFactors[a] = freeFactors[a - 1];
				}
			}
		}


		#region базисные функции

		private static double ZeroPower(double x)
		{
			return 1;
		}
		private static double FirstPower(double x)
		{
			return x;
		}
		private static double SecondPower(double x)
		{
			return x * x;
		}
		private static double ThirdPower(double x)
		{
			return x * x * x;
		}
		private static double ForthPower(double x)
		{
			double square = x * x;
			return square * square;
		}

		private delegate double BaseFunction(double x);

		private double Power(double t, int k)
		{
			double ans = 1;
			while (k > 0)
			{
				if (k % 2 == 1) ans *= t;
				k /= 2;
				t *= t;
			}
			return ans;
		}

		/// <summary>
		/// получает значение t-критерия Стьюдента
		/// </summary>
		/// <param name="freedomDegree">степень свободы</param>
		/// <returns></returns>
		private static double StudKoef(int freedomDegree, out int digits)
		{
			digits = 15;
			// With zero degrees of freedom and no table row for a measure count of 0, returns
			// +Infinity; digits then stays 15, the largest count Math.Round accepts.
			if (freedomDegree == 0)
			{
				if (KritValues.StudValues.FindIndex(m => m.MeasureCount == 0)==-1)
					return double.PositiveInfinity;
			}
			bool breakLimit;
			return KritValues.GetKrit(KritValues.StudValues, freedomDegree, out digits, out breakLimit);
		}

		#endregion

		/// <summary>
		/// Decides whether the fitted curve has no turning point inside the observed response
		/// range; it reads FindPower and FindFactors, so BuildLinearGrad must run first.
		/// </summary>
		public void CheckMonotony()
		{
			//формула храниться по возрастающим степеням

			//если при расчёте вышло, что есть свобданные, то даже не проверяем:
			//так как функция не проходит через ноль, то она монотонна только на указанном промежутке.
			if (FindPower < 2)
			{
				IsMonot = true;
			}
			else
			{
				// start and end become the smallest and largest response; the else-if is enough
				// because both begin at the first response.
				double start = _resps[0];
				double end = _resps[0];
				for (int a = 1; a < _gradLen; a++)
				{
					if (_resps[a] < start)
						start = _resps[a];
					else if (_resps[a] > end)
						end = _resps[a];
				}

				double extremePoint1;
				double extremePoint2;
				//по замыслу, вдвое больше монотонность
				if (FindPower == 2)
				{
					// Vertex of b₁r + b₂r²; the curve counts as monotone when the whole range lies
					// on one side. Example: b₁ = −4 and b₂ = 1 put the vertex at 2, so responses 3
					// to 7 pass and 1 to 3 do not.
					extremePoint1 = (-FindFactors[1] / (2 * FindFactors[2]));
					IsMonot = (end <= extremePoint1 || start >= extremePoint1);
				}
				else if (FindPower == 3)
				{
					//y'(x)=f(x)'=(ax^2+bx+c)'=2ax+b
					//y'(x)=0
					//x1=b/2a
					//решаем квадратное:
					double d = FindFactors[2] * FindFactors[2] - 3 * FindFactors[3] * FindFactors[1];
					// d is a quarter of the discriminant of the derivative 3b₃r² + 2b₂r + b₁; if
					// it is not positive the derivative keeps one sign and the cubic is monotone
					// everywhere.
					if (d <= 0)
					{
						IsMonot = true;
					}
					else
					{
						//y''=2ax+b
						//если всё вместе ставить, то в основном сравнения проходят
						double den = (3 * FindFactors[3]);
						// Roots of the derivative, swapped below so that extremePoint1 is the
						// smaller one.
						extremePoint1 = (-FindFactors[2] - Math.Sqrt(d)) / den;
						extremePoint2 = (-FindFactors[2] + Math.Sqrt(d)) / den;

						double min;
						if (extremePoint1 > extremePoint2)
						{
							min = extremePoint1;
							extremePoint1 = extremePoint2;
							extremePoint2 = min;
						}
						// Probe points for the derivative: the first is at or left of
						// extremePoint1, the second midway between the roots and the third at or
						// right of extremePoint2. Example: roots 1 and 3 give probes −2, 2 and 6.
						double extremePoint1Prim = (extremePoint1 > 0 ? -1 : 1) * 2 * extremePoint1;
						double extremePoint2Prim = extremePoint1 + (extremePoint2 - extremePoint1) / 2;
						double extremePoint3Prim = (extremePoint2 > 0 ? 1 : -1) * 2 * extremePoint2;
						double firstDer1 = FunctionByFind(extremePoint1Prim);
						double firstDer2 = FunctionByFind(extremePoint2Prim);
						double firstDer3 = FunctionByFind(extremePoint3Prim);
						int good;
						// If all three signs match (zero counts as non-negative), the sign never
						// changes and the curve is monotone. Otherwise good records where it
						// flips: 0 between the first probe and the midpoint, 2 between the
						// midpoint and the third probe, 1 at both.
						if (firstDer1 < 0)
						{
							if (firstDer2 < 0)
							{
								if (firstDer3 < 0)
								{
									//Функция убывает, а монотонность - возрастающая. Непорядок
									IsMonot = true;
									return;
								}
								else
									good = 2;
							}
							else
							{
								if (firstDer3 < 0)
									good = 1;
								else
									good = 0;
							}
						}
						else
						{
							if (firstDer2 < 0)
							{
								if (firstDer3 < 0)
									good = 0;
								else
									good = 1;
							}
							else
							{
								if (firstDer3 < 0)
									good = 2;
								else
								{
									IsMonot = true;
									return;
								}
							}
						}
						// The range must avoid every root where the sign flips; for good 1 it has
						// to lie left of extremePoint1, between the roots, or right of
						// extremePoint2.
						if (good == 0)
							IsMonot = (end <= extremePoint1) || (start >= extremePoint1);
						else if (good == 1)
							IsMonot = (end <= extremePoint1) || (start >= extremePoint1 && end <= extremePoint2) || (start >= extremePoint2);
						else if (good == 2)
							IsMonot = (end <= extremePoint2) || (start >= extremePoint2);
					}
				}
				else IsMonot = true;
			}
		}

		/// <summary>
		/// Maps the source function code to its highest power: codes 2 and 3 give 2, codes 7 and 8
		/// give 3, and every other code, known or not, gives 1.
		/// </summary>
		private static int PowerByFunction(int function)
		{
			switch (function)
			{
				case 0: return 1;
				case 1: return 1;	//2-я
				case 2: return 2;
				case 3: return 2;	//4-я
				case 4: return 1;
				case 5: return 1;
				case 6: return 1;
				case 7: return 3;
				case 8: return 3;	//7-я
				case 9: return 1;
			}
			return 1;
		}

		/// <summary>
		/// Returns the 1-based monotone area that holds the whole range [respMin, respMax], or −1
		/// when a turning point of the source function lies strictly inside it.
		/// </summary>
		internal delegate int AreInOneAreaDelegate(double respMin, double respMax);

		/// <summary>
		/// Null until MarkMonotonyArea runs; CheckMonotonyBySourceFunction calls it without
		/// checking.
		/// </summary>
		internal AreInOneAreaDelegate AreInOneArea { get; private set; }

		/// <summary>
		/// Used when the source function has no turning point, so any range falls in area 1.
		/// </summary>
		private int AlwaysTrue(double respMin, double respMax)
		{
			return 1;
		}

		/// <summary>
		/// Example: with the vertex at 2, the range 0.5 to 1.5 gives 1, 2 to 5 gives 2, and 1 to 3
		/// gives −1.
		/// </summary>
		private int For2Power(double respMin, double respMax)
		{
			if (respMax <= _rExtr1)
				return 1;
			if (respMin >= _rExtr1)
				return 2;
			return -1;
		}

		private int For3Power1(double respMin, double respMax)
		{
			if (respMax <= _rExtr1)
				return 1;
			if (respMin >= _rExtr1)
				return 2;
			return -1;
		}
		/// <summary>
		/// Used when the sign flips at both turning points, so three areas are possible.
		/// </summary>
		private int For3Power2(double respMin, double respMax)
		{
			if (respMax <= _rExtr1)
				return 1;
			if (respMin >= _rExtr1 && respMax <= _rExtr2)
				return 2;
			if (respMin >= _rExtr2)
				return 3;
			return -1;
		}
		/// <summary>
		/// Only the larger turning point separates the areas here; _rExtr1 is ignored.
		/// </summary>
		private int For3Power3(double respMin, double respMax)
		{
			if (respMax <= _rExtr2)
				return 1;
			if (respMin >= _rExtr2)
				return 2;
			return -1;
		}

		/// <summary>
		/// Repeats CheckMonotony's turning-point analysis on BaseComponent.FunctionFactors. Instead
		/// of a yes/no result, it installs the AreInOneArea variant that matches where the
		/// derivative changes sign.
		/// </summary>
		internal void MarkMonotonyArea() 
		{
			if (_baseComponentMaxPower < 2)
			{
				AreInOneArea = AlwaysTrue;
				return;
			}

			double[] factors = BaseComponent.FunctionFactors;
			if (_baseComponentMaxPower == 2)
			{
				_rExtr1 = (-factors[1] / (2 * factors[2]));
				AreInOneArea = For2Power;
			}
			else if (_baseComponentMaxPower == 3)
			{
				//формула F((B-sqrt(D))/6A) < F((B+sqrt(D))/6A)
				double d = factors[2] * factors[2] - 3 * factors[3] * factors[1];
				// No real turning point, so the whole axis is one area.
				if (d <= 0)
				{
					AreInOneArea = AlwaysTrue;
					return;
				}
				_rExtr1 = (-factors[2] - Math.Sqrt(d)) / (3 * factors[3]);
				_rExtr2 = (-factors[2] + Math.Sqrt(d)) / (3 * factors[3]);

				double min;
				if (_rExtr1 > _rExtr2)
				{
					min = _rExtr1;
					_rExtr1 = _rExtr2;
					_rExtr2 = min;
				}
				// Same probes as in CheckMonotony, but the derivative comes from the source
				// factors through DerBySource.
				double x1prim = (_rExtr1 > 0 ? -1 : 1) * 2 * _rExtr1;
				double x2prim = _rExtr1 + (_rExtr2 - _rExtr1) / 2;
				double x3prim = (_rExtr2 > 0 ? 1 : -1) * 2 * _rExtr2;
				double firstDer1 = DerBySource(x1prim);
				double firstDer2 = DerBySource(x2prim);
				double firstDer3 = DerBySource(x3prim);
				int good;
				if (firstDer1 < 0)
				{
					if (firstDer2 < 0)
					{
						if (firstDer3 < 0)
						{
							AreInOneArea = AlwaysTrue;
							return;
						}
						else
							good = 2;
					}
					else
					{
						if (firstDer3 < 0)
							good = 1;
						else
							good = 0;
					}
				}
				else
				{
					if (firstDer2 < 0)
					{
						if (firstDer3 < 0)
							good = 0;
						else
							good = 1;
					}
					else
					{
						if (firstDer3 < 0)
							good = 2;
						else
						{
							AreInOneArea = AlwaysTrue;
							return;
						}
					}
				}
				if (good == 0)
					AreInOneArea = For3Power1;
				else if (good == 1)
					AreInOneArea = For3Power2;
				else if (good == 2)
					AreInOneArea = For3Power3;
			}
			else
				AreInOneArea = AlwaysTrue;
		}

		/// <summary>
		/// For a linear source function, returns AreInOneArea(0, 0) and leaves respMin and respMax
		/// untouched. Otherwise it writes the response range into them and returns the area that
		/// range falls in, or −1.
		/// </summary>
		public int CheckMonotonyBySourceFunction(double[] responces, ref double respMin, ref double respMax)
		{
			if (_baseComponentMaxPower < 2)
				return AreInOneArea(0, 0);

			respMin = responces[0];
			respMax = responces[0];
			for (int a = 1; a < responces.Length; a++)
			{
				if (responces[a] < respMin)
					respMin = responces[a];
				else if (responces[a] > respMax)
					respMax = responces[a];
			}

			if (_baseComponentMaxPower == 2 || _baseComponentMaxPower == 3)
				return AreInOneArea(respMin, respMax);
			return 1;
		}


		/// <summary>
		/// Returns the derivative of the fitted cubic, b₁ + 2b₂r + 3b₃r², from FindFactors[1..3].
		/// </summary>
		private double FunctionByFind(double d)
		{
			return FindFactors[1] + 2 * FindFactors[2] * PowerFunctions[1].Invoke(d) + 3 * FindFactors[3] * PowerFunctions[2].Invoke(d);
		}
		/// <summary>
		/// The same derivative from the source factors, which must have at least four entries.
		/// </summary>
		private double DerBySource(double d)
		{
			double[] factors = BaseComponent.FunctionFactors;
			return factors[1] + 2 * factors[2] * PowerFunctions[1].Invoke(d) + 3 * factors[3] * PowerFunctions[2].Invoke(d);
		}

		/// <summary>
		/// Evaluates the source function at d. Codes 0, 5, 6, 9 and unknown codes are proportional,
		/// 1 adds a free term, 2 and 3 are quadratics without and with a free term, 4 is 10 raised
		/// to a linear form, and 7 and 8 are cubics without and with a free term.
		/// </summary>
		internal double FunctionBySource(double d)
		{
			double[] factors = BaseComponent.FunctionFactors;
			switch (BaseComponent.Function)
			{
				case 0:
					return factors[1] * d;
				case 1:
					return factors[1] * d + factors[0];
				case 2:
					return factors[2] * d * d + factors[1] * d;
				case 3:
					return factors[2] * d * d + factors[1] * d + factors[0];
				case 4:
					return Math.Pow(10, factors[1] * d + factors[0]);
				case 5:
					return factors[1] * d;
				case 6:
					return factors[1] * d;
				case 7:
					return factors[3] * d * d * d + factors[2] * d * d + factors[1] * d;
				case 8:
					return factors[3] * d * d * d + factors[2] * d * d + factors[1] * d + factors[0];
				case 9:
					return factors[1] * d;
			}
			return factors[1] * d;
		}

		/// <summary>
		/// First checks that the fitted power and free term match the source function code, then
		/// compares all four factors rounded to len significant digits. It needs BuildLinearGrad
		/// first and len of at least 1.
		/// </summary>
		public void CompareKoefs(int len)
		{
			CoefsUnEqual = false;
			switch (BaseComponent.Function)
			{
				// Codes 0 and 9 accept a proportional fit or no fit at all; codes 4, 5 and 6 fall
				// to default and always count as unequal.
				case 0:
				case 9:
					if ((FindPower != 1 && FindPower != 0) || FreeFactorExists != 0)
						CoefsUnEqual = true;
					break;
				case 1:
					if (FindPower != 1 || FreeFactorExists != 1)
						CoefsUnEqual = true;
					break;
				case 2:
					if (FindPower != 2 || FreeFactorExists != 0)
						CoefsUnEqual = true;
					break;
				case 3:
					if (FindPower != 2 || FreeFactorExists != 1)
						CoefsUnEqual = true;
					break;
				case 7:
					if (FindPower != 3 || FreeFactorExists != 0)
						CoefsUnEqual = true;
					break;
				case 8:
					if (FindPower != 3 || FreeFactorExists != 1)
						CoefsUnEqual = true;
					break;
				default:
					CoefsUnEqual = true;
					break;
			}

			double[] f2 = BaseComponent.FunctionFactors;
			UnEqNumbers = new List<int>();
			int first = 0;
			int last = 3;
			for (int a = first; a <= last; a++)
			{
				// Scientific format with len significant digits. Example: len 3 gives "0.00e+00",
				// turning 0.012345 into 1.23e-02. NaN is written as "-", so a factor missing on
				// both sides still matches.
				string formatStr = "0." + new string('0', len - 1) + "e+00";
				string val1 = double.IsNaN(f2[a]) ? "-" : f2[a].ToString(formatStr);
				string val2 = double.IsNaN(FindFactors[a]) ? "-" : FindFactors[a].ToString(formatStr);
				if (!val1.Equals(val2))
				{
					CoefsUnEqual = true;
					UnEqNumbers.Add(a);
				}
			}
		}

		/// <summary>
		/// Counts the zeros between the decimal point and the first significant digit of a |number|
		/// below 1. Example: 0.0042 needs three multiplications by 10, so it returns 2. Zero,
		/// values of 1 or more, and NaN give 0.
		/// </summary>
		public static int SDRoundLen(double number)
		{
			int res = 0;
			number = Math.Abs(number);
			while (number > 0 && number < 1)
			{
				number *= 10;
				res++;
			}
			if (res > 0)
				return res - 1;
			return res;
		}


		/// <summary>
		/// Decimal places needed to show length significant digits, capped at 15. Example: length 2
		/// and 0.034 stop at nulls = 3, since 0.034 ≥ 10/1000; 123 gives 0. For tiny numbers the
		/// power of 10 overflows to infinity, limit/∞ becomes 0 and the loop ends.
		/// </summary>
		public static int SDRoundLen(double number, int length)
		{
			if (double.IsNaN(number))
				return 0;

			number = Math.Abs(number);

			double limit = Math.Pow(10, length - 1);
			int nulls = 0;
			while (true)
			{
				if (number == 0)
					break;
				if (number >= limit / Math.Pow(10, nulls))
					break;
				nulls++;
			}
			if (nulls > 15)
				return 15;
			return nulls;
		}

		public string Remark { get { return _remark; } }

		private string _remark;
		/// <summary>
		/// Builds Remark from the level flags. Mixed uncertainties (only when equallyR),
		/// IsMonotChecked 1 and IsMonotChecked 2 each give one message. The first message replaces
		/// _remark; the other two append to it, or start it when it is null.
		/// </summary>
		public void CheckWarnings(bool equallyR)
		{
			List<double> tag = new List<double>();

			foreach (GradLevel level in GradLevels)
			{
				if (level.Uncertainty.Count != 1)
				{
					if (equallyR)
						tag.Add(level.Concentration);
				}
			}

			if (tag.Count > 0)
			{
				StringBuilder builder = new StringBuilder();
				builder.AppendFormat("В хроматограммах заданы различные неопределённости для ");
				builder.Append(tag.Count == 1 ? "концентрации " : "концентраций ");
				foreach (double t in tag)
				{
					builder.AppendFormat("{0}, ", t);
				}
				// Replaces only the separator after the last concentration with the line break.
				builder.Replace(", ", "<BR>", builder.Length - 2, 2);
				_remark = builder.ToString();
			}


			List<double> lockLevels = new List<double>();
			List<double> unLockLevels = new List<double>();
			foreach (GradLevel level in GradLevels)
			{
				if (level.IsMonotChecked == 1)
					lockLevels.Add(level.Concentration);
				else if (level.IsMonotChecked == 2)
					unLockLevels.Add(level.Concentration);
			}
			if (lockLevels.Count > 0)
			{
				StringBuilder builder2 = new StringBuilder();
				builder2.AppendFormat("Функция не монотонна в области градуировки для ");
				builder2.Append(lockLevels.Count == 1 ? "концентрации " : "концентраций ");
				foreach (double t in lockLevels)
				{
					builder2.AppendFormat("{0}, ", t);
				}
				builder2.Append(" проверку выполнить невозможно<BR>");
				_remark = _remark == null ? builder2.ToString() : _remark + builder2;
			}
			if (unLockLevels.Count > 0)
			{
				StringBuilder builder3 = new StringBuilder();
				builder3.AppendFormat("Невозможно откорректировать отклики для ");
				builder3.Append(unLockLevels.Count == 1 ? "концентрации " : "концентраций ");
				foreach (double t in unLockLevels)
				{
					builder3.AppendFormat("{0}, ", t);
				}
				builder3.Replace(", ", "<BR>", builder3.Length - 2, 2);
				_remark = _remark == null ? builder3.ToString() : _remark + builder3;
			}
		}
		#endregion
	}
}
