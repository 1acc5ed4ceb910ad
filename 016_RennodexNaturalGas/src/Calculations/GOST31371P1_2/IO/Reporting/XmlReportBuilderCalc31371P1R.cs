/*
 * Builds a graduation-calculation report as a set of named tables, each made by SelectTable, a run
 * of AddColumn calls, then AddRow calls whose arguments follow the column order. BuildReportBody
 * writes the source-data tables first, then the coefficient comparison and remark tables, and the
 * common parameters table last. The four internally set properties feed the tables: GradEsListR
 * the chromatogram list, GradComps the component, level and response tables and the remark
 * summary, InjComponentsFull the coefficient rows, and EquallyR the measurement type. Options and
 * SetupData come from the base builder, and the first entry of
 * SetupData.SetupResult.InjectionsUsed is read by two tables.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design;
using Rennodex.NaturalGas.UI.Design;


namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2.IO.Reporting
{
		/// <summary>
		/// The four properties below must be assigned before the report is built, since every table
		/// loop reads them without a null check.
		/// </summary>
		public class XmlReportBuilderCalc31371P1R : XmlReportBuilderBase<CalculationPreset71P1R>
		{
			/// <summary>
			/// Shown as "равноточные" or "неравноточные" in the parameters table and written as a
			/// raw flag in "Другие результаты".
			/// </summary>
			public bool EquallyR { get; internal set; }
			/// <summary>
			/// Gives one row per component in the coefficient table; each component's
			/// FunctionFactors supplies the K*_Source columns, and its Standart and Graduation
			/// choose the remark.
			/// </summary>
			public Rennodex.IO.ProjectAccess.Injection.ComponentList InjComponentsFull { get; internal set; }  
			/// <summary>
			/// Matched by name to InjComponentsFull entries through Reference.NamesEquals; its
			/// levels also feed the level and response tables.
			/// </summary>
			public GraduatedComponentList GradComps { get; internal set; }
			/// <summary>
			/// Gives one row per injection in the "Хроматограммы" table.
			/// </summary>
			public Rennodex.IO.ProjectAccess.InjectionList GradEsListR { get; internal set; }  
			
			protected override string GetReportToken()
			{
				return "NaturalGas2.Calc31371Grad";
			}

			protected override void BuildReportBody()
			{
				__WriteSourceAnalysesData();
				__WriteCalcData();
				__AddCommonParameters();
			}
			
			protected void __AddCommonParameters()
			{
				SelectTable("Параметры");
				AddColumn("Программа", typeof(string), true, false);
				AddColumn("Проект", typeof(string), true, false);
				AddColumn("Дата выполнения расчета", typeof(string), true, false);
				AddColumn("Набор справочных данных", typeof(string), true, false);
				AddColumn("Критерий проверки на выбросы", typeof(string), true, false);
				AddColumn("Доверительная вероятность", typeof(string), true, false);
				AddColumn("Исправлять уравнения регрессии", typeof(string), true, false);
				AddColumn("Тип измерений", typeof(string), true, false);
				AddColumn("Выводить исходные данные", typeof(bool), true, false);
				AddColumn("Номер протокола", typeof(string), true, false);
				AddColumn("Дата отбора пробы", typeof(DateTime), false, false);
				AddColumn("Точка отбора пробы", typeof(string), false, false);
				AddColumn("Лаборатория", typeof(string), true, false);
				AddColumn("Оператор", typeof(string), true, false);
				AddColumn("Комментарии", typeof(string), true, false);
				AddColumn("Округление", typeof(int), true, false);
				AddColumn("Отчет контроля стабильности", typeof(string), false, false);
				AddColumn("Отчет прослеживаемости ЭС", typeof(string), false, false);
				AddColumn("Отчет периодичности градуировки", typeof(string), false, false);
				AddColumn("Карты валидации градуировочных зависимостей", typeof(string), false, false);
				// Values must stay in the same order as the twenty columns above. The run date is
				// DateTime.Now at build time. An empty reference path shows "Стандартный",
				// otherwise only the file name, so "C:\refs\set.xml" gives "set.xml". The operator
				// comes from the first used injection, or is empty when that entry is null; the
				// list must hold at least one entry. Checklist paths "a;b" become "a; b".
				AddRow(
						SetupData.ProgramVersion.ToString(),
						Options.RecentProjectPath,
						DateTime.Now.ToString(),
						string.IsNullOrEmpty(this.Options.ReferenceSetPath) ?
							"Стандартный" : System.IO.Path.GetFileName(this.Options.ReferenceSetPath),
						new EjectCheckTypeConverter().ConvertTo(Options.EjectCheckGrad, typeof(string)),
						new AlphaTypeConverter().ConvertTo(Options.AlphaSize, typeof(string)),
						new TypeConverterBoolean().ConvertTo(Options.CorrectInAnalytic, typeof(string)),
						EquallyR ? "равноточные" : "неравноточные",
						Options.ReportShowSource,
						Options.ProtocolNumber,
						Options.SamplingDate,
						Options.SamplingPlace,
						Options.LaboratoryName, 
						SetupData.SetupResult.InjectionsUsed[0] != null? SetupData.SetupResult.InjectionsUsed[0].Analyst : String.Empty, 
						Options.Comments,
						Options.ReportRoundLength,
						Options.StabilityReportPath,
						Options.TraceabilityReportPath,
						Options.GraduationReportPath,
						Options.CalibrationChecklistsPaths.Replace(";", "; ")
						);
			}

			protected void __WriteSourceAnalysesData()
			{


				SelectTable("Хроматограммы");
				AddColumn("ID", typeof(string), true, true);
				AddColumn("Название", typeof(string), true, false);
				AddColumn("Место отбора", typeof(string), true, false);
				AddColumn("Оператор", typeof(string), true, false);
				AddColumn("Время", typeof(DateTime), true, false);
				AddColumn("Номер анализа", typeof(int), true, false);
				AddColumn("Номер", typeof(int), true, false);

				// One row per injection, with values in the column order above.
				foreach (var analyse in GradEsListR)
				{
					AddRow(analyse.Identifier, analyse.Sample, analyse.SamplingPlace, analyse.Analyst, analyse.InjectionTime, analyse.AnalysisNumber, analyse.ProbeNumber);
				}

				SelectTable("Компоненты");
				AddColumn("Название", typeof(string), true, true);
				AddColumn("Единицы", typeof(string), false, false);
				AddColumn("Замечание", typeof(string), false, false);
				foreach (var gc in GradComps)
				{
					// A null remark becomes an empty string, and "<BR>" markers become newline
					// characters.
					AddRow(gc.Name, gc.Unit, gc.Remark == null ? string.Empty : gc.Remark.Replace("<BR>", "\n"));
				}

				SelectTable("Исходные данные компонентов");
				AddColumn("Название", typeof(string), true, false);
				AddColumn("Концентрация", typeof(double), false, false);
				AddColumn("Неопределенность", typeof(string), false, false);
				AddColumn("Фактическое значение", typeof(double), false, false);
				AddColumn("Критическое значение", typeof(double), false, false);
				AddColumn("Примечание", typeof(string), false, false);
				AddColumn("Округление значений статистики", typeof(int), true, false);
				AddColumn("Слишком мало отсчетов", typeof(bool), true, false);
				AddColumn("Не принадлежит участку монотонности", typeof(bool), true, false);
				// One row for each graduation level of each component.
				foreach (var gc in GradComps)
				{
				 	foreach(var gl in gc.GradLevels)
					{

					 	string unc;
					 	// With one value, NaN shows as "-". With several, each value is formatted
					 	// on its own line with no trailing newline, so [0.1, NaN, 0.3] gives
					 	// "0.1\n-\n0.3". An empty list takes the else branch and gives an empty
					 	// string.
					 	if (gl.Uncertainty.Count == 1)
					 	{
							unc = (!double.IsNaN(gl.Uncertainty[0])) ? gl.Uncertainty[0].ToString() : "-";
						}
					 	else
					 	{
					 		var uncBldr = new StringBuilder();
					 		for (int i = 0; i < gl.Uncertainty.Count; i++)
					 		{
					 			var u=gl.Uncertainty[i];
								uncBldr.Append(double.IsNaN(u)? "-":u.ToString());
								if(i!=gl.Uncertainty.Count-1)
									uncBldr.Append("\n");
							}
							unc = uncBldr.ToString();
						}

						// The last column is true for any nonzero IsMonotChecked.
						AddRow(gc.Name, gl.Concentration, unc, gl.Fact, gl.Krit, gl.Prim, gl.KritRound, gl.LevelTooSmall, (gl.IsMonotChecked!=0) );
					}
				}

				SelectTable("Отклики в исходных данных компонентов");
				AddColumn("Название", typeof(string), true, false);
				AddColumn("Концентрация", typeof(double), false, false);
				AddColumn("Количество", typeof(double), true, false);
				AddColumn("Отклик", typeof(double), true, false);
				foreach (var gc in GradComps)
				{
				 	foreach(var gl in gc.GradLevels)
					{
						// One row per measurement of a level; Volumes and ResponcesAsIs must each
						// hold at least LevelLen entries.
						for (int i=0;i<gl.LevelLen;i++)
						{
							AddRow(gc.Name,gl.Concentration,gl.Volumes[i],gl.ResponcesAsIs[i]);
						}
					}
				}

				// Written from the first used injection; unlike the operator lookup in the
				// parameters table, this entry is read with no null check, so it must be non-null.
				SelectTable("Расчетная хроматограмма");
				AddColumn("ID", typeof(string), true, true);
				AddColumn("Название", typeof(string), true, false);
				AddColumn("Место отбора", typeof(string), true, false);
				AddColumn("Оператор", typeof(string), true, false);
				AddColumn("Время", typeof(DateTime), true, false);
				AddColumn("Номер анализа", typeof(int), true, false);
				AddColumn("Номер", typeof(int), true, false);

					{
						var analyse = SetupData.SetupResult.InjectionsUsed[0];
						AddRow(analyse.Identifier, analyse.Sample, analyse.SamplingPlace, analyse.Analyst, analyse.InjectionTime, analyse.AnalysisNumber, analyse.ProbeNumber);
					}


			}

			protected void __WriteCalcData()
			{
				SelectTable("Коэффициенты уравнения");

				AddColumn("Компонент", typeof(string), true, true);
				AddColumn("K0_Source", typeof(double), false, false);
				AddColumn("K1_Source", typeof(double), false, false);
				AddColumn("K2_Source", typeof(double), false, false);
				AddColumn("K3_Source", typeof(double), false, false);
				AddColumn("K0_Calced", typeof(double), false, false);
				AddColumn("K1_Calced", typeof(double), false, false);
				AddColumn("K2_Calced", typeof(double), false, false);
				AddColumn("K3_Calced", typeof(double), false, false);
				AddColumn("K0_Одинаковы", typeof(bool), true, false);
				AddColumn("K1_Одинаковы", typeof(bool), true, false);
				AddColumn("K2_Одинаковы", typeof(bool), true, false);
				AddColumn("K3_Одинаковы", typeof(bool), true, false);
				AddColumn("Примечания", typeof(string), false, false);
				

				// Four slots, K0 to K3, reused for every component row.
				double[] injCoeffs = new double[] { double.NaN, double.NaN, double.NaN, double.NaN};
				bool[] compsCoincides = new bool[] { true, true, true, true};
				// Collects the graduated components whose NotFullUncert is set, for the combined
				// remark written after the loop.
				var injList = new List<GraduatedComponent>();
				string remarks = String.Empty;

				// injCoeffs is declared outside the loop and reset to NaN for each component, so a
				// component that skips the lookup (indirect, no graduation or no match) reports
				// NaN coefficients.
				for (int calcCoefNumber = 0; calcCoefNumber < InjComponentsFull.Count; calcCoefNumber++)
				{
					// Each flag starts true, so a coefficient is marked as differing only when its
					// index appears in UnEqNumbers.
					compsCoincides[0] = true; compsCoincides[1] = true; compsCoincides[2] = true; compsCoincides[3] = true;
					injCoeffs[0] = double.NaN; injCoeffs[1] = double.NaN; injCoeffs[2] = double.NaN; injCoeffs[3] = double.NaN;
					Injection.Component injComp = InjComponentsFull[calcCoefNumber];
					string remark = "";

					// Three cases: a component with a Standart is determined indirectly, one with
					// an empty Graduation has no graduation, and only the rest are looked up among
					// the graduated components.
					if (injComp.Standart == null)
					{
						if (injComp.Graduation.Length > 0)
						{
							// The first name match is used; when none matches, the remark stays
							// empty.
							var gComp = GradComps.Find(gc => Reference.NamesEquals(gc.Name, injComp.Name));
							if (gComp != null)
							{

								// Each message is preceded by "<BR>" only when text is already
								// present, so FindPower 0 with IsMonot false gives "Зависимость
								// отсутствует<BR>Градуировочная функция…".
								var gCompRemark = new StringBuilder();
								if (gComp.FindPower == 0)
								{
									if (gCompRemark.Length > 0)
										gCompRemark.Append("<BR>");
									gCompRemark.Append("Зависимость отсутствует");
								}

								if (gComp.IsMonot == false)
								{
									if (gCompRemark.Length > 0)
										gCompRemark.Append("<BR>");
									gCompRemark.Append("Градуировочная функция не монотонная в диапазоне градуировки. Измерительная система непригодна для использования");
								}
								
								if (gComp.CoefsUnEqual == true)
								{
									if (gCompRemark.Length > 0)
										gCompRemark.Append("<BR>");
									gCompRemark.Append("Оптимальное уравнение регрессии не соответствует программе Хроматэк Аналитик");
								}

								if (gComp.TooLittleSource == true)
								{
									if (gCompRemark.Length > 0)
										gCompRemark.Append("<BR>");
									gCompRemark.Append("Недостаточно данных для расчёта");
								}
								remark = gCompRemark.ToString();

								// FindFactors must hold at least four values; UnEqNumbers lists
								// the coefficient indices, 0 to 3, whose computed values differ
								// from the source.
								for (int coefNumber = 0; coefNumber < 4; coefNumber++)
								{
									injCoeffs[coefNumber] = gComp.FindFactors[coefNumber];
									if (gComp.UnEqNumbers.Contains(coefNumber))
										compsCoincides[coefNumber] = false;
								}

								if (gComp.NotFullUncert)
									injList.Add(gComp);
							}
						}
						else
						{
							remark = "Градуировка отсутствует";
						}
					}
					else
					{
						remark = string.Format("Определяется косвенно по компоненту {0}", injComp.Standart.Name);
					}
					// FunctionFactors must hold at least four entries for the source columns.
					AddRow(injComp.Name, injComp.FunctionFactors[0], injComp.FunctionFactors[1], injComp.FunctionFactors[2], injComp.FunctionFactors[3], injCoeffs[0], injCoeffs[1], injCoeffs[2], injCoeffs[3], compsCoincides[0], compsCoincides[1], compsCoincides[2], compsCoincides[3], remark);
				}

				// Picks the singular or plural noun by count, and the trailing ", " after the last
				// name is replaced by a newline, so components A and B end as "компонентов A,
				// B\n".
				if (injList.Count>0)
				{
					var sb=new StringBuilder();
					sb.AppendFormat("Неопределённость задана не во всех хроматограммах для ");

					sb.Append(injList.Count == 1 ? "компонента " : "компонентов ");
					foreach (var gc in injList)
					{sb.AppendFormat("{0}, ", gc.Name);}
					sb.Replace(", ","\n",sb.Length-2,2);
					remarks = sb.ToString();
				}

				var gcSm = new StringBuilder();

				// Builds one block per component from its Remark (with "<BR>" turned into
				// newlines) and from the Prim text of its levels. A component with neither adds
				// nothing.
				foreach (GraduatedComponent gc in GradComps)
				{
					var strdr = new StringBuilder();
					if (!(String.IsNullOrEmpty(gc.Remark)))
						strdr.AppendFormat("{0}", gc.Remark.Replace("<BR>", "\n"));

					if (gc.GradLevels.Exists(gl => !String.IsNullOrEmpty(gl.Prim)))
					{
						strdr.Append("Хроматограммы, не удовлетворяющие критерию проверки на выбросы:\n");
						foreach (GradLevel gl in gc.GradLevels)
						{
							if (!String.IsNullOrEmpty(gl.Prim))
								strdr.AppendFormat("{0}\n", gl.Prim);
						}
					}
					// A block reads "По входным данным компонента X:" followed by its text and a
					// blank line.
					if (strdr.Length != 0)
						gcSm.AppendFormat("По входным данным компонента {0}:\n{1}\n", gc.Name, strdr.ToString());

				}
				// A single row carrying the EquallyR flag, the uncertainty remark (empty when
				// injList is empty) and the per-component summary.
				SelectTable("Другие результаты");
				AddColumn("Равноточные", typeof(bool),true,false);
				AddColumn("Замечания", typeof(string),false,false);
				AddColumn("Сводка замечаний по компонентам", typeof(string), false,false);
				AddRow(EquallyR, remarks, gcSm.ToString());
			}
		}
}
