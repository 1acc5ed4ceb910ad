/*
 * Builds an HTML report that checks the optimal least-squares regression equation for calibration
 * (ISO 6974). It starts with a header: laboratory, protocol, program, project, related report
 * paths and calculation parameters. When source display is on, it then writes one table per
 * graduated component with concentration levels, uncertainties, input volumes and responses, and
 * outlier statistics. It ends with a table of coefficients K0–K3 for each chromatogram component,
 * followed by remarks. Data come from GradEsListR, GradComps, InjComponentsFull and EquallyR, and
 * the switches come from the base class Options. Red cell highlighting is done by appending a raw
 * bgcolor attribute to Attr's private "builder" StringBuilder through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Rennodex.NaturalGas.Algorithms;
using GOST31369GOST31371P7 = Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2.IO.Reporting
{

	/// <summary>
	/// Билдер формирования отчета о результатах настройки (ИСО 6974)
	/// </summary>
	public class WebReportBuilderCalc31371P1R : Rennodex.NaturalGas.IO.Reporting.WebReportBuilderBase<CalculationPreset71P1R>
	{

		protected override string GetReportTitle()
		{
			return "Контроль оптимального уравнения регрессии по методу наименьших квадратов (ИСО 6974)";
		}

		/// <summary>
		/// Writes the report strictly top to bottom. The order is: title block, comments,
		/// parameters, optional chromatogram list, per-component concentration tables, the
		/// coefficient table, remarks, and finally the operator signature line.
		/// </summary>
		protected override void BuildReportBody()
		{
			WriteLine("<center><h3>");
			WriteLineBreakChecked(0, base.Options.LaboratoryName, "<br>");
			// The "№" suffix is added only when a protocol number exists, so an empty number
			// leaves just "Протокол".
			WriteLineBreak("Протокол", string.IsNullOrEmpty(base.Options.ProtocolNumber) ? string.Empty : " №" + base.Options.ProtocolNumber);
			WriteLine("</h3></center>");
			WriteLineBreak();

			WriteLineBreak("<h4>", GetReportTitle(), "</h4>");
			WriteLineBreak();

			WriteLineBreak("<p/><strong>Комментарии:</strong>");
			WriteLineBreak("Программа: Природный газ ", SetupData.ProgramVersion);
			WriteLineBreak("Проект: ", Options.RecentProjectPath);
			// The date is the moment the report body is built, not a value taken from the project
			// data.
			WriteLineBreak("Дата выполнения расчета: ", DateTime.Now.ToString());

			if (!string.IsNullOrEmpty(base.Options.StabilityReportPath))
				WriteLineBreak("Отчет контроля стабильности: ", base.Options.StabilityReportPath);

			if (!string.IsNullOrEmpty(base.Options.TraceabilityReportPath))
				WriteLineBreak("Отчет прослеживаемости ЭС: ", base.Options.TraceabilityReportPath);

			if (!string.IsNullOrEmpty(base.Options.GraduationReportPath))
				WriteLineBreak("Отчет периодичности градуировки: ", base.Options.GraduationReportPath);

			if (!string.IsNullOrEmpty(base.Options.CalibrationChecklistsPaths))
				WriteLineBreak("Карты валидации градуировочных зависимостей: ", base.Options.CalibrationChecklistsPaths.Replace(";", "; "));

			if (!string.IsNullOrEmpty(base.Options.Comments))
				WriteLineBreak(base.Options.Comments.Replace("\r\n", "<br>"));

			WriteLineBreak("<p/><strong>Параметры расчета:</strong>");
			WriteLineBreak("Набор справочных данных: ", string.IsNullOrEmpty(Options.ReferenceSetPath) ?
				"Стандартный" : Path.GetFileName(Options.ReferenceSetPath));
			// The type converters turn the enum and bool options into their display text instead
			// of raw member names.
			WriteLineBreak("Критерий проверки на выбросы: ",
				new Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design.EjectCheckTypeConverter().ConvertTo(base.Options.EjectCheckGrad, typeof(string)));
			WriteLineBreak("Доверительная вероятность: ",
				new Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design.AlphaTypeConverter().ConvertTo(base.Options.AlphaSize, typeof(string)));
			WriteLineBreak("Исправлять уравнения регрессии: ",
				new Rennodex.NaturalGas.UI.Design.TypeConverterBoolean().ConvertTo(base.Options.CorrectInAnalytic, typeof(string)));
			WriteLineBreak(EquallyR ? "Измерения равноточные" : "Измерения неравноточные");

			if (base.Options.ReportShowSource && GradEsListR.Count > 0)
			{
				WriteLineBreak("<p/><b>Хроматограммы для построения оптимального уравнения регрессии:</b>");
				foreach (var inj in GradEsListR)
					WriteLineBreak(string.Format("{0} №{1}", inj.InjectionTime, inj));
			}

			//table wuth concentation values
			{
				if (base.Options.ReportShowSource && GradComps.Count > 0)
				{
					WriteLineBreak("<p/><b>Концентрации компонентов оптимального уравнения регрессии:</b>");
					WriteLineBreak("");//пустая строка

					// Two header rows are built. The first row holds Concentration and
					// Uncertainty, plus group headers spanning their sub-columns. The second row
					// lists the sub-columns. With source data and an outlier check both on, row
					// one has four cells (the input group spans 2, the outlier group spans 3) and
					// row two has five.
					var headerList = new List<object>() { "Концентрация", "Неопределенность"};
					var headerList2 = new List<object>();
					if (base.Options.ReportShowSource)
					{
						headerList.Add("Входные данные");
						headerList.Add(Attr.Make.Colspan(2));
						headerList2.Add("Количество<BR>(объём)");
						headerList2.Add("Отклик");
					}
					if (base.Options.EjectCheckGrad != EjectCheck.None)
					{
						headerList.Add("Проверка на выбросы");
						headerList.Add(Attr.Make.Colspan(3));
						headerList2.Add("Фактическое значение статистики");
						headerList2.Add("Критическое значение");
						headerList2.Add("Примечание");
						// An Attr entry modifies the cell just before it in the list, so this
						// width applies to the "Примечание" cell.
						headerList2.Add(Attr.Make.Width(700));
					}
					if (headerList2.Count > 0)
					{
						// When a second header row exists, Concentration and Uncertainty span both
						// rows. The inserts go at 1 and then 3, so each rowspan sits right after
						// its own cell: [Conc, rowspan, Unc, rowspan, ...].
						headerList.Insert(1, Attr.Make.Rowspan(2));
						headerList.Insert(3, Attr.Make.Rowspan(2));
					}

					foreach (var gc in this.GradComps)
					{
						WriteTableHeader(string.Format("<p/>{0}, {1}", gc.Name, gc.Unit));

						WriteTableHeaderRow(headerList);

						// True only when outlier checking is enabled and at least one level of
						// this component has recorded outlier positions.
						var anyEject = base.Options.EjectCheckGrad != EjectCheck.None && 
										gc.GradLevels.Exists(gl => gl.EjectNumbersInNativeArray != null);
						// headerList2 is shared by all component tables, so the footnote marker is
						// added or removed for each table. Without the else branch, a marker set
						// for one component would carry over into the next table.
						if (anyEject)
						{
							var ind = headerList2.IndexOf("Примечание");
							if (ind >= 0) headerList2[ind] = "Примечание" + "<sup>1</sup>";//надстрочный значок
						}
						else
						{
							var ind = headerList2.IndexOf("Примечание<sup>1</sup>");
							if (ind >= 0) headerList2[ind] = "Примечание";
						}

						if (headerList2.Count > 0) WriteTableHeaderRow(headerList2);

						foreach (var gl in gc.GradLevels)
						{
							Attr uncerAttr = null;
							string uncert;
							// One uncertainty value is printed directly. Several values are
							// stacked in one cell separated by <BR>, and NaN prints as "-".
							if (gl.Uncertainty.Count == 1)
							{
								uncert = Double.IsNaN(gl.Uncertainty[0]) ? "-" : gl.Uncertainty[0].ToString();
							}
							else
							{
								var sb = new StringBuilder();
								// For equally accurate measurements, a level carrying several
								// uncertainty values gets its uncertainty cell colored red.
								if(this.EquallyR)
								{
									uncerAttr = Attr.Make;
									// If Attr's private field were renamed, GetField would return
									// null and the GetValue call would throw.
									FieldInfo fiBuilder = typeof(Attr).GetField("builder", BindingFlags.Instance | BindingFlags.NonPublic);
									var str = (StringBuilder)fiBuilder.GetValue(uncerAttr);
									str.Append(" bgcolor=\"red\"");
								}
								for (int hLev = 0; hLev < gl.Uncertainty.Count; hLev++)
								{
									var unc = gl.Uncertainty[hLev];
									sb.Append(Double.IsNaN(unc) ? "-" : unc.ToString());
									if (hLev != (gl.Uncertainty.Count - 1))
										sb.Append("<BR>");
								}
								uncert = sb.ToString();
							}
							var gllst = new List<object>() { Double.IsNaN(gl.Concentration) ? "-" : gl.Concentration, uncert};
							if (this.EquallyR)
							{
								if (uncerAttr != null) gllst.Add(uncerAttr);
							}
							if (base.Options.ReportShowSource)
							{
								// Concentration and uncertainty span LevelLen rows, so the level's
								// other chromatograms (written in the loop below) share those
								// cells. If the uncertainty already has an Attr, the rowspan is
								// added to it rather than inserting a second attribute. For
								// example, LevelLen 3 gives this full row plus two rows holding
								// only a volume and a response.
								gllst.Insert(1, Attr.Make.Rowspan(gl.LevelLen));
								if (uncerAttr == null)
									gllst.Insert(3, Attr.Make.Rowspan(gl.LevelLen));
								else
									uncerAttr.Rowspan(gl.LevelLen);
								gllst.Add(SDRoundStr(gl.Volumes[0]));
								gllst.Add(SDRoundStr(gl.ResponcesAsIs[0]));
							}
							if (base.Options.EjectCheckGrad != EjectCheck.None)
							{
								var fact = SDRoundStrBound(gl.Fact, gl.KritRound);
								// The statistic shows "-" when the level is too small or
								// IsMonotChecked is non-zero. Otherwise it is rounded with
								// SDRoundStrBound.
								gllst.Add(gl.LevelTooSmall || gl.IsMonotChecked != 0 ? "-" : fact);

								Attr attrKrit = null;
								if (base.Options.ReportShowSource)
								{
									attrKrit = Attr.Make.Rowspan(gl.LevelLen);
									gllst.Add(attrKrit);
								}
								// When outliers were found, the attribute that follows the
								// statistic cell gets bgcolor red. Without source display no Attr
								// exists yet, so a fresh one is added first.
								if (gl.EjectNumbersInNativeArray != null)
								{
									if (attrKrit == null)
									{
										attrKrit = Attr.Make;
										gllst.Add(attrKrit);
									}
									FieldInfo fiBuilder = typeof(Attr).GetField("builder", BindingFlags.Instance | BindingFlags.NonPublic);
									var str = (StringBuilder)fiBuilder.GetValue(attrKrit);
									str.Append(" bgcolor=\"red\"");
								}
								gllst.Add(gl.LevelTooSmall || gl.IsMonotChecked != 0 ? "-" : SDRoundStrBound(gl.Krit, gl.KritRound));
								if (base.Options.ReportShowSource)
								{
									gllst.Add(Attr.Make.Rowspan(gl.LevelLen));
								}
								gllst.Add(gl.Prim);
								if (base.Options.ReportShowSource)
								{
									gllst.Add(Attr.Make.Rowspan(gl.LevelLen));
								}
							}
							WriteTableDataRow(gllst);

							if (base.Options.ReportShowSource)
							{
								// Starts at 1 because index 0 of Volumes and ResponcesAsIs was
								// already written in the level's main row.
								for (int hLev = 1; hLev < gl.LevelLen; hLev++)
								{
									WriteTableDataRow(SDRoundStr(gl.Volumes[hLev]), SDRoundStr(gl.ResponcesAsIs[hLev]));
								}
							}
						}

						if (anyEject)
						{
							WriteTableDataRow("<sup>1</sup> – хроматограммы, не удовлетворяющие критерию проверки на выбросы.",
								Attr.Make.Colspan(base.Options.ReportShowSource ? 7 : 5));
						}

						if (!string.IsNullOrEmpty(gc.Remark))
						{
							// When the component has a remark, it is printed below the closed
							// table under "Замечания".
							WriteTableFooter(0);
							WriteLineBreak("<b>Замечания:</b>");
							WriteLineBreak(gc.Remark);
						} else
							WriteTableFooter(1);
					}
				}
			}

			//таблица с коэффициентами
			{
				WriteLineBreak("<p/><b>Хроматограмма:</b>");
				WriteLineBreak(string.Format("{0} №{1}", SetupData.SetupResult.InjectionsUsed[0].InjectionTime, SetupData.SetupResult.InjectionsUsed[0]));
				WriteLineBreak("");//пустая строка

				WriteTableHeader("<p/>Коэффициенты оптимального уравнения регрессии вида Y(x) = K<sub>0</sub> + K<sub>1</sub>∙x + K<sub>2</sub>∙x<sup>2</sup> + K<sub>3</sub>∙x<sup>3</sup>");
				WriteTableHeaderRow("Компонент", Attr.Make.Rowspan(2).Width(200),
					"Коэффициенты уравнения регрессии", Attr.Make.Colspan(4).Width(560), "Примечания", Attr.Make.Rowspan(2).Width(700));
				{
					var colHeaderList = new object[4];
					for (int i = 0; i < 4; i++)
					{
						colHeaderList[i] = string.Format("K<sub>{0}</sub>", i);
					}
					WriteTableHeaderRow(colHeaderList);

					// Builds an exponential format with ReportRoundLength significant digits. For
					// example, length 4 gives "0.000e+00", which prints 12345.6 as "1.235e+04".
					var formatString = string.Format("0.{0}e+00", new String('0', base.Options.ReportRoundLength - 1));

					var coefUncC = new List<GraduatedComponent>();
					for (int j = 0; j < InjComponentsFull.Count; j++)
					{
						var injComp = InjComponentsFull[j];

						// Eight slots: four coefficient strings, each followed by its width Attr.
						// NaN coefficients show '-'.
						var objList = new object[8];
						for (int ii = 0; ii < 4; ii++)
						{
							var fac = injComp.FunctionFactors[ii];
							objList[2 * ii] = Double.IsNaN(fac) ? '-' : fac.ToString(formatString);
							objList[2 * ii + 1] = Attr.Make.Width(140);
						}
						
						object[] edObjList = null;
						string rem = "";
						// A component tied to a Standart is computed indirectly and gets only that
						// remark. A component with no graduation gets "Градуировка отсутствует".
						if (injComp.Standart == null)
						{
							if (injComp.Graduation.Length > 0)
							{
								//ищем соответствующий компонент градуировки
								var gc = GradComps.Find(gc1 => GOST31369GOST31371P7.Reference.NamesEquals(gc1.Name, injComp.Name));
								if (gc != null)
								{
									// Each applicable condition adds its remark line, separated by
									// <BR>, in a fixed order: no dependence, non-monotonic,
									// coefficient mismatch, insufficient data.
									var rems = new StringBuilder();

									if (gc.FindPower == 0)
									{
										if (rems.Length > 0) rems.Append("<BR>");
										rems.Append("Зависимость отсутствует");
									}
									if (!gc.IsMonot)
									{
										if (rems.Length > 0) rems.Append("<BR>");
										rems.Append("Градуировочная функция не монотонная в диапазоне градуировки. Измерительная система непригодна для использования");
									}
									if (gc.CoefsUnEqual)
									{
										if (rems.Length > 0) rems.Append("<BR>");
										rems.Append("Оптимальное уравнение регрессии не соответствует программе Taldavel Аналитик");
									}
									if (gc.TooLittleSource)
									{
										if (rems.Length > 0) rems.Append("<BR>");
										rems.Append("Недостаточно данных для расчёта");
									}
									rem = rems.ToString();
									// When the coefficients differ, a second row shows
									// FindFactors, with the mismatching positions from UnEqNumbers
									// colored red. The name and remark cells of the first row then
									// span two rows.
									if (gc.CoefsUnEqual)
									{
										edObjList = new object[8];
										for (int ii = 0; ii < 4; ii++)
										{
											var fac = gc.FindFactors[ii];
											edObjList[2 * ii] = Double.IsNaN(fac) ? '-' : fac.ToString(formatString);
											edObjList[2 * ii + 1] = Attr.Make.Width(140);
											//извратяемся для необычного задания атрибутов элемента. нужны атрибуты:)
											if (gc.UnEqNumbers.Contains(ii))
											{
												FieldInfo fiBuilder = typeof(Attr).GetField("builder", BindingFlags.Instance | BindingFlags.NonPublic);
												var str = (StringBuilder)fiBuilder.GetValue(edObjList[2 * ii + 1]);
												str.Append(" bgcolor=\"red\"");
											}
										}
									}
									if (gc.NotFullUncert)
									{
										// Components with incomplete uncertainty are collected for
										// one summary remark after the table.
										coefUncC.Add(gc);
									}
								}
							} else
							{
								rem = "Градуировка отсутствует";
							}
						} else
						{
							rem = string.Format("Определяется косвенно по компоненту {0}", injComp.Standart.Name);
						}
						if (edObjList != null)
						{
							WriteTableDataRow(injComp.Name, Attr.Make.Rowspan(2).Width(200), objList, rem, Attr.Make.Rowspan(2).Width(700));
							WriteTableDataRow(edObjList);
						}
						else
						{
							WriteTableDataRow(injComp.Name, Attr.Make.Width(200), objList, rem, Attr.Make.Width(700));
						}
					}
					WriteTableFooter(1);

					if (coefUncC.Count > 0)
					{
						WriteLineBreak("<b>Замечания:</b>");
						var remf = new StringBuilder();
						remf.AppendFormat("Неопределённость задана не во всех хроматограммах для ");
						remf.Append(coefUncC.Count == 1 ? "компонента " : "компонентов ");
						foreach (var coefUnc in coefUncC)
							remf.AppendFormat("{0}, ", coefUnc.Name);
						// Replaces only the final ", ", so components A and B yield "компонентов
						// A, B<BR>".
						remf.Replace(", ", "<BR>", remf.Length - 2, 2);
						WriteLineBreak(remf.ToString());
					}

					// When source tables are hidden, component remarks and outlier notes are
					// gathered here instead. The "Замечания" heading is printed only if the
					// uncertainty remark above has not already printed it.
					if (!base.Options.ReportShowSource)
					{
						var sbRem = new StringBuilder();
						foreach (var gc in this.GradComps)
						{
							var sb = new StringBuilder();
							if (!string.IsNullOrEmpty(gc.Remark))
							{
								sb.AppendFormat("{0}", gc.Remark);
							}
							if (gc.GradLevels.Exists(gl => !string.IsNullOrEmpty(gl.Prim)))
							{
								sb.Append("Хроматограммы, не удовлетворяющие критерию проверки на выбросы:<BR>");
								foreach (var gl in gc.GradLevels)
								{
									if (!string.IsNullOrEmpty(gl.Prim))
									{
										sb.AppendFormat("{0}<BR>", gl.Prim);
									}
								}
							}
							if (sb.Length > 0)
							{
								sbRem.AppendFormat("По входным данным компонента {0}:<BR>{1}<BR>", gc.Name, sb);
							}
						}
						if (sbRem.Length > 0)
						{
							if (coefUncC.Count == 0)
								WriteLineBreak("<b>Замечания:</b>");
							WriteLineBreak(sbRem.ToString());
						}
					}

					// The analyst name comes from the first used chromatogram, or is empty if that
					// entry is null.
					WriteLineBreak("Оператор: ___________________ ",
						SetupData.SetupResult.InjectionsUsed[0] != null ? SetupData.SetupResult.InjectionsUsed[0].Analyst : string.Empty);
				}

			}


		}

		/// <summary>
		/// Takes the rounding length SDRoundLen gives for the number at ReportRoundLength and caps
		/// it at round. For example, 5 capped by a KritRound of 3 rounds to 3.
		/// </summary>
		string SDRoundStrBound(double number, int round)
		{
			var rnd = SDRoundLen(number, base.Options.ReportRoundLength);
			return RoundStr(number, rnd > round ? round : rnd);
		}

		/// <summary>
		/// Список хроматограмм оптимального уравнения градуировки
		/// </summary>
		public Rennodex.IO.ProjectAccess.InjectionList GradEsListR { get; internal set; }

		/// <summary>
		/// Список компонентов в хроматограммах оптимального уравнения
		/// градуировки
		/// </summary>
		public GraduatedComponentList GradComps { get; internal set; }

		/// <summary>
		/// Список компонентов в хроматограмме
		/// </summary>
		public Rennodex.IO.ProjectAccess.Injection.ComponentList InjComponentsFull { get; internal set; }

		/// <summary>
		/// В уравнении равноточные измерения
		/// </summary>
		public bool EquallyR { get; internal set; }

	}


}
