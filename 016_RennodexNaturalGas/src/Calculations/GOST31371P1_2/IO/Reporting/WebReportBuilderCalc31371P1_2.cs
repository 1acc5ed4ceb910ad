/*
 * Produces the HTML analysis protocol for gas composition by ISO 6974. The protocol has these
 * parts: the calibration regression control, the reference gas (ГСО) and sample tables, the
 * computed composition with its uncertainties and, optionally, the physico-chemical property
 * block. BuildReportBody drives all of it. It caches the typed options, writes the common heading,
 * then emits each section in a fixed order through the inherited WriteLineBreak and WriteTable*
 * helpers. All data arrive through the internally settable properties, which are read without null
 * checks and so must be filled before the body is built. Cell styling uses Attr objects placed
 * right after the value they style; red highlighting is appended to Attr's non-public builder
 * field through reflection.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;
using Rennodex.Auxiliary.Mathematic;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.UI.Design;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design;
using Rennodex.NaturalGas.Calculations.GOST31371P7.IO.Reporting;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.Auxiliary.Text;
using System.Reflection;
using System.ComponentModel;
using System.Linq;
using Rennodex.Auxiliary.Collections;
using Rennodex.NaturalGas.Algorithms;


namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2.IO.Reporting
{
	/// <summary>
	/// Specialises the WebReportBuilderCalc31369 report, overriding only the title and the body.
	/// The protected helpers below read both Options and the typed _options copy.
	/// </summary>
	public class WebReportBuilderCalc31371P1_2 : WebReportBuilderCalc31369
	{
		/// <summary>
		/// Typed copy of Options, assigned at the start of BuildReportBody. __WriteCommonDataBlock
		/// and __WriteCalc31369DataBlock read it, so calling them before BuildReportBody would
		/// dereference null.
		/// </summary>
		private CalculationPreset71P1_2 _options;

		protected override string GetReportTitle() => "Состав ГГП по ИСО 6974";

		protected override void BuildReportBody() 
		{
			// The cast must come before __WriteCommonDataBlock, which reads AlphaSize,
			// EjectCheckGrad and other preset fields through _options. An Options object of
			// another type makes this cast throw InvalidCastException.
			_options = (CalculationPreset71P1_2)Options;
			
			__WriteCommonDataBlock();
			
			// Контроль оптимального уравнения регрессии
			WriteLineBreak("<p/><br><strong><h4>Контроль оптимального уравнения регрессии по методу наименьших квадратов (ИСО 6974)</h4></strong>");

			// Градуировочные хроматограммы
			//проверка, указан ли флаг
			if (Options.ReportShowSource && GradEsListR.Count > 0)
			{
				// Printed only when source data are shown and at least one optimal calibration
				// injection exists. Each entry puts the injection's own string form after the
				// number sign, unlike the ГСО and sample lists, which print
				// AnalysisNumber.ProbeNumber.
				WriteLineBreak("<p/><b>Хроматограммы для построения оптимального уравнения регрессии:</b>");
				foreach (Injection inj in GradEsListR)
				{
					WriteLineBreak($"{inj.InjectionTime} №{inj}");
				}
			}
			

			#region Концентрации компонентов оптимального уравнения регрессии
			// Writes one table per calibrated component. The header rows are built once before the
			// loop and reused, so every component gets the same column layout.
			if (Options.ReportShowSource && GradComps.Count > 0)
			{
				WriteLineBreak("<p/><b>Концентрации компонентов оптимального уравнения регрессии:</b>");
				WriteLineBreak();
				// Convention used by every table here: an Attr placed right after a value sets
				// that cell's span or width. With source shown and an outlier check on, the first
				// row ends as Концентрация, rowspan, Неопределенность, rowspan, Входные данные,
				// colspan 2, Проверка на выбросы, colspan 3.
				var firstRowValues = new List<object>(new[] { "Концентрация", "Неопределенность" });
				var secondRowValues = new List<object>();
				if (Options.ReportShowSource)
				{
					firstRowValues.Add("Входные данные");
					firstRowValues.Add(Attr.Make.Colspan(2));

					secondRowValues.Add("Количество<BR>(объём)");
					secondRowValues.Add("Отклик");
				}
				// Outlier-check columns appear only when a calibration criterion is selected. The
				// Attr after Примечание widens that column to 700.
				if (_options.EjectCheckGrad != EjectCheck.None)
				{
					firstRowValues.Add("Проверка на выбросы");
					firstRowValues.Add(Attr.Make.Colspan(3));

					secondRowValues.Add("Фактическое значение статистики");
					secondRowValues.Add("Критическое значение");
					secondRowValues.Add("Примечание");
					secondRowValues.Add(Attr.Make.Width(700));
				}
				// Concentration and uncertainty span both header rows only when a second row
				// exists. Inserting at 1 and then at 3 puts each rowspan right after its label,
				// because the first insert shifts Неопределенность from index 1 to 2.
				if (secondRowValues.Count > 0)
				{
					firstRowValues.Insert(1, Attr.Make.Rowspan(2));
					firstRowValues.Insert(3, Attr.Make.Rowspan(2));
				}

				foreach (GraduatedComponent gradComp in GradComps)
				{
					WriteTableHeader($"<p/>{gradComp.Name}, {gradComp.Unit}");

					WriteTableHeaderRow(firstRowValues);
					// True when a criterion is active and any level of this component carries
					// outlier injection numbers. It drives the footnote mark in the header and the
					// footnote row at the end of the table.
					bool hasEjNums = _options.EjectCheckGrad != EjectCheck.None
						&& gradComp.GradLevels.FindIndex(gl => gl.EjectNumbersInNativeArray != null) >= 0;
					// secondRowValues is shared by all components, so the label is toggled both
					// ways. A component without outliers must restore the plain Примечание that an
					// earlier component may have marked.
					if (hasEjNums)
					{
						var index = secondRowValues.IndexOf("Примечание");
						if (index >= 0)
							secondRowValues[index] = "Примечание<sup>1</sup>";
					}
					else
					{
						var index = secondRowValues.IndexOf("Примечание<sup>1</sup>");
						if (index >= 0)
							secondRowValues[index] = "Примечание";
					}
					if (secondRowValues.Count > 0)
						WriteTableHeaderRow(secondRowValues);
					// Writes one full data row per level, then LevelLen - 1 short rows that carry
					// only the remaining volume/response pairs under the row-spanning cells.
					foreach (GradLevel gradLevel in gradComp.GradLevels)
					{
						Attr builder = null;
						string uncertStr;
						// A single uncertainty prints as a number, or as a dash for NaN. Several
						// values are stacked in one cell separated by <BR>.
						if (gradLevel.Uncertainty.Count == 1)
							uncertStr = double.IsNaN(gradLevel.Uncertainty[0]) ? "-" : gradLevel.Uncertainty[0].ToString();
						else
						{
							var uncertSB = new StringBuilder();
							// When EquallyR is set and the level has several uncertainties, the
							// uncertainty cell gets its own Attr with a red background.
							// InvokeMember with GetField returns the Attr's private StringBuilder
							// itself, so appending to it changes that same Attr.
							if (EquallyR)
							{
								builder = Attr.Make;
								var build = typeof(Attr).InvokeMember("builder", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, builder, null);
								((StringBuilder)(build)).Append(" bgcolor=\"red\"");
							}
							for (int i = 0; i < gradLevel.Uncertainty.Count; i++)
							{
								double uncert = gradLevel.Uncertainty[i];
								uncertSB.Append(double.IsNaN(uncert) ? "-" : uncert.ToString());
								if (i != gradLevel.Uncertainty.Count - 1)
									uncertSB.Append("<BR>");
							}
							uncertStr = uncertSB.ToString();
						}
						// Cells before the source columns are the concentration (a dash for NaN),
						// the uncertainty, and the red Attr if one was created.
						var values = new List<object>() { double.IsNaN(gradLevel.Concentration) ? "-" : gradLevel.Concentration, uncertStr };
						if (EquallyR && builder != null)
							values.Add(builder);
						if (Options.ReportShowSource)
						{
							// Trace with a red Attr: [conc, uncert, red] becomes [conc, span,
							// uncert, red], and the red Attr also receives the rowspan. Without
							// one, a separate span Attr is inserted at index 3 after the
							// uncertainty. Either way both values span LevelLen rows.
							values.Insert(1, Attr.Make.Rowspan(gradLevel.LevelLen));
							if (builder == null)
								values.Insert(3, Attr.Make.Rowspan(gradLevel.LevelLen));
							else
								builder.Rowspan(gradLevel.LevelLen);
							
							// Only the first volume/response pair goes into the main row. Volumes
							// and ResponcesAsIs must hold at least LevelLen entries, since indexes
							// 0 to LevelLen - 1 are read.
							values.Add(SDRoundStr(gradLevel.Volumes[0]));
							values.Add(SDRoundStr(gradLevel.ResponcesAsIs[0]));
						}
						if (_options.EjectCheckGrad != EjectCheck.None)
						{
							// Fact and Krit go through SDRoundStrBound, so their length never
							// exceeds KritRound. A level flagged LevelTooSmall shows dashes
							// instead.
							var fact = SDRoundStrBound(gradLevel.Fact, gradLevel.KritRound);
							values.Add(gradLevel.LevelTooSmall ? "-" : fact);
							Attr attr = null;
							// With source shown, each outlier cell spans LevelLen rows. The span
							// Attr after the statistic is reused for the red mark when the level
							// has outliers; otherwise a fresh Attr is added only to carry the
							// colour.
							if (Options.ReportShowSource)
							{
								attr = Attr.Make.Rowspan(gradLevel.LevelLen);
								values.Add(attr);
							}
							if (gradLevel.EjectNumbersInNativeArray != null)
							{
								if (attr == null)
								{
									attr = Attr.Make;
									values.Add(attr);
								}
								var build = typeof(Attr).InvokeMember("builder", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, attr, null);
								((StringBuilder)(build)).Append(" bgcolor=\"red\"");
							}

							values.Add(gradLevel.LevelTooSmall ? "-" : SDRoundStrBound(gradLevel.Krit, gradLevel.KritRound));
							if (Options.ReportShowSource)
								values.Add(Attr.Make.Rowspan(gradLevel.LevelLen));
							values.Add(gradLevel.Prim);
							if (Options.ReportShowSource)
								values.Add(Attr.Make.Rowspan(gradLevel.LevelLen));
						}
						WriteTableDataRow(values);
						if (Options.ReportShowSource)
						{
							// Rows 1 to LevelLen - 1 hold just two cells, because all other
							// columns are covered by the rowspans above. A level with LevelLen 3
							// gives one full row and two short ones.
							for (int i = 1; i < gradLevel.LevelLen; i++)
								WriteTableDataRow(SDRoundStr(gradLevel.Volumes[i]), SDRoundStr(gradLevel.ResponcesAsIs[i]));
						}
					}
					// The footnote spans every column. That is 7 with source data (concentration,
					// uncertainty, volume, response, statistic, critical value, note), or 5
					// without the two input columns.
					if (hasEjNums)
						WriteTableDataRow("<sup>1</sup> – хроматограммы, не удовлетворяющие критерию проверки на выбросы.", Attr.Make.Colspan(Options.ReportShowSource ? 7 : 5));

					// With a remark, the table is closed through the WriteTableFooter(0) overload
					// and the remark follows as text under a Замечания heading.
					if (!string.IsNullOrEmpty(gradComp.Remark))
					{
						WriteTableFooter(0);
						WriteLineBreak("<b>Замечания:</b>");
						WriteLineBreak(gradComp.Remark);
					}
					else
						WriteTableFooter();
				}
			}
			#endregion

			//Нормализованные концентрации
			WriteLineBreak("<p/><b>Хроматограмма:</b>");
			// OptimalIjection is dereferenced without a null check.
			WriteLineBreak($"{OptimalIjection.InjectionTime} №{OptimalIjection}");
			WriteLineBreak("");

			// Coefficient table: one row per entry of InjComponentsFull, with K0 to K3 in four
			// 140-wide cells plus a notes column.
			WriteTableHeader("<p/>Коэффициенты оптимального уравнения регрессии вида Y(x) = K<sub>0</sub> + K<sub>1</sub>∙x + K<sub>2</sub>∙x<sup>2</sup> + K<sub>3</sub>∙x<sup>3</sup>");
			WriteTableHeaderRow("Компонент", Attr.Make.Rowspan(2).Width(200),
				"Коэффициенты уравнения регрессии", Attr.Make.Colspan(4).Width(560),
				"Примечания", Attr.Make.Rowspan(2).Width(700));
			{
				// The second header row supplies the four K labels under the colspan-4 heading.
				var arrayToWt = new object[4];
				for (int i = 0; i < 4; i++)
					arrayToWt[i] = $"K<sub>{i}</sub>";
				WriteTableHeaderRow(arrayToWt);
			}

			// Exponential format with ReportRoundLength significant digits. For 4 the format is
			// 0.000e+00, so 12345.6 prints as 1.235e+04. ReportRoundLength must be at least 1,
			// because new string with a negative count throws.
			string fmt = "0." + new string('0', Options.ReportRoundLength - 1) + "e+00";
			var notFullUncert = new List<GraduatedComponent>();
			for (int ind = 0; ind < InjComponentsFull.Count; ind++)
			{
				Injection.Component injComp = InjComponentsFull[ind];
				// Holds four coefficient/Attr pairs: index 2*i holds Ki and 2*i+1 its width. A NaN
				// coefficient prints as the character '-'.
				var values = new object[8];
				for (int i = 0; i < 4; i++)
				{
					var koef = injComp.FunctionFactors[i];
					values[2 * i] = double.IsNaN(koef) ? '-' : koef.ToString(fmt);
					values[2 * i + 1] = Attr.Make.Width(140);
				}
				object[] arrayToWt2 = null;
				var tooLittleCalibr = "";
				// A component with a Standart is derived from another component and gets only that
				// note. Others are checked against their own calibration data.
				if (injComp.Standart == null)
				{
					if (injComp.Graduation.Length > 0)
					{
						// The calibrated component is matched by Reference.NamesEquals. When none
						// matches, the notes cell stays empty and no second row is written.
						var gradComp = GradComps.Find(gc => Reference.NamesEquals(gc.Name, injComp.Name));
						if (gradComp != null)
						{
							// Each applicable note is appended with a <BR> separator, so several
							// problems can share one cell.
							var remark = new StringBuilder();
							if (gradComp.FindPower == 0)
							{
								if (remark.Length > 0)
									remark.Append("<BR>");
								remark.Append("Зависимость отсутствует");
							}
							if (!gradComp.IsMonot)
							{
								if (remark.Length > 0)
									remark.Append("<BR>");
								remark.Append("Градуировочная функция не монотонная в диапазоне градуировки. Измерительная система непригодна для использования");
							}
							if (gradComp.CoefsUnEqual)
							{
								if (remark.Length > 0)
									remark.Append("<BR>");
								remark.Append("Оптимальное уравнение регрессии не соответствует программе Хроматэк Аналитик");
							}
							if (gradComp.TooLittleSource)
							{
								if (remark.Length > 0)
									remark.Append("<BR>");
								remark.Append("Недостаточно данных для расчёта");
							}
							tooLittleCalibr = remark.ToString();
							// When CoefsUnEqual is set, a second row shows FindFactors, with the
							// positions listed in UnEqNumbers highlighted red. A non-null
							// arrayToWt2 later switches the name and note cells to rowspan 2.
							if (gradComp.CoefsUnEqual)
							{
								arrayToWt2 = new object[8];
								for (int i = 0; i < 4; i++)
								{
									var koef = gradComp.FindFactors[i];
									arrayToWt2[2 * i] = double.IsNaN(koef) ? '-' : koef.ToString(fmt);
									arrayToWt2[2 * i + 1] = Attr.Make.Width(140);
									if (gradComp.UnEqNumbers.Contains(i))
									{
										// arrayToWt2[2*i+1] is the width Attr created just above,
										// so the red background lands on that coefficient's own
										// cell.
										var builder = typeof(Attr).InvokeMember("builder", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, arrayToWt2[2 * i + 1], null);
										((StringBuilder)(builder)).Append(" bgcolor=\"red\"");
									}
								}
							}
							// Components without uncertainties in some injections are collected
							// for one remark after the table.
							if (gradComp.NotFullUncert)
								notFullUncert.Add(gradComp);
						}
					}
					else
						tooLittleCalibr = "Градуировка отсутствует";
				}
				else
					tooLittleCalibr = $"Определяется косвенно по компоненту {injComp.Standart.Name}";
					
				if (arrayToWt2 != null)
				{
					WriteTableDataRow(injComp.Name, Attr.Make.Rowspan(2).Width(200), values, tooLittleCalibr, Attr.Make.Rowspan(2).Width(700));
					WriteTableDataRow(arrayToWt2);
				}
				else
					WriteTableDataRow(injComp.Name, Attr.Make.Width(200), values, tooLittleCalibr, Attr.Make.Width(700));
			}
			WriteTableFooter();
			// Builds one sentence listing names as "A, B, ", then replaces only the final ", "
			// with <BR>. For CH4 and N2 it ends "компонентов CH4, N2<BR>". The singular or plural
			// noun follows the count.
			if (notFullUncert.Count > 0)
			{
				StringBuilder message = new StringBuilder();
				message.AppendFormat("Неопределённость задана не во всех хроматограммах для ");
				message.Append(notFullUncert.Count == 1 ? "компонента " : "компонентов ");
				foreach (GraduatedComponent gradComp in notFullUncert)
					message.AppendFormat("{0}, ", gradComp.Name);
				message.Replace(", ", "<BR>", message.Length - 2, 2);
				WriteLineBreak("<b>Замечания:</b>");
				WriteLineBreak(message.ToString());
			}

			// Without source data the calibration tables above were skipped, so remarks and
			// per-level outlier notes are gathered here as text instead, one paragraph per
			// component that has any.
			if (!Options.ReportShowSource)
			{
				StringBuilder message = new StringBuilder();
				foreach (GraduatedComponent gradComp in GradComps)
				{
					var sb = new StringBuilder();
					if (!string.IsNullOrEmpty(gradComp.Remark))
						sb.AppendFormat("{0}", gradComp.Remark);
					if (gradComp.GradLevels.Exists(gl => !string.IsNullOrEmpty(gl.Prim)))
					{
						sb.Append("Хроматограммы, не удовлетворяющие критерию проверки на выбросы:<BR>");
						foreach (GradLevel level in gradComp.GradLevels)
						{
							if (!string.IsNullOrEmpty(level.Prim))
								sb.AppendFormat("{0}<BR>", level.Prim);
						}
					}
					if (sb.Length != 0)
						message.AppendFormat("По входным данным компонента {0}:<BR>{1}<BR>", gradComp.Name, sb);
				}
				
				if (message.Length > 0)
				{
					// The Замечания heading is skipped when the uncertainty remark above has
					// already written it.
					if (notFullUncert.Count == 0)
						WriteLineBreak("<b>Замечания:</b>");
					WriteLineBreak(message.ToString());
				}
			}

			#region Концентрации компонентов анализа ГСО
			{
				// ГСО section: one table with a row per component of GradCompsGSO, each built from
				// that component's first level only.
				WriteLineBreak("<p/><br><strong><h4>Расчет компонентного состава ГГП по ИСО 6974</h4></strong>");
				WriteLineBreak("<b>Хроматограммы ГСО: </b>");
				foreach (Injection inj in GSOList)
				{
					WriteLineBreak($"{inj.InjectionTime} №{inj.AnalysisNumber}.{inj.ProbeNumber}");
				}
				WriteLineBreak();
				// Same header scheme as the calibration table plus a leading Компонент column. The
				// three inserts at 1, 3 and 5 put a rowspan after Компонент, Концентрация and
				// Неопределенность in turn, as each insert shifts later indexes by one.
				var firstRowValues = new List<object>(new[] { "Компонент", "Концентрация", "Неопределенность" });
				var secondRowValues = new List<object>();
				if (Options.ReportShowSource)
				{
					firstRowValues.Add("Входные данные");
					firstRowValues.Add(Attr.Make.Colspan(2));

					secondRowValues.Add("Количество<BR>(объём)");
					secondRowValues.Add("Отклик");
				}
				if (EjectCheckAnalyzeGSO != EjectCheck.None)
				{
					firstRowValues.Add("Проверка на выбросы");
					firstRowValues.Add(Attr.Make.Colspan(3));

					secondRowValues.Add("Фактическое значение статистики");
					secondRowValues.Add("Критическое значение");
					secondRowValues.Add("Примечание");
					secondRowValues.Add(Attr.Make.Width(700));
				}
				if (secondRowValues.Count > 0)
				{
					firstRowValues.Insert(1, Attr.Make.Rowspan(2));
					firstRowValues.Insert(3, Attr.Make.Rowspan(2));
					firstRowValues.Insert(5, Attr.Make.Rowspan(2));
				}
				
				WriteTableHeader("<p/>Состав ГСО:");
				WriteTableHeaderRow(firstRowValues);
				// Only GradLevels[0] is examined, so each GradCompsGSO entry must have at least
				// one level.
				bool hasEjNums = EjectCheckAnalyzeGSO != EjectCheck.None
					&& GradCompsGSO.Exists(gradComp => gradComp.GradLevels[0].EjectNumbersInNativeArray != null);
				if (hasEjNums)
				{
					var index = secondRowValues.IndexOf("Примечание");
					if (index >= 0)
						secondRowValues[index] = "Примечание<sup>1</sup>";
				}
				else
				{
					var index = secondRowValues.IndexOf("Примечание<sup>1</sup>");
					if (index >= 0)
						secondRowValues[index] = "Примечание";
				}
				if (secondRowValues.Count > 0)
					WriteTableHeaderRow(secondRowValues);

				#region Компоненты анализа ГСО

				// outOfCalibrRange collects components whose predefined concentration lies outside
				// the calibration range. allOut records that any measured concentration falls
				// outside the measurement range.
				var outOfCalibrRange = new List<GraduatedComponent>();
				var allOut = false;
				CalcCalibrComponent component = null;
				foreach (GraduatedComponent gradComp in GradCompsGSO)
				{
					GradLevel gradLevel = gradComp.GradLevels[0];
					Attr builder = null;
					string uncertStr;
					if (gradLevel.Uncertainty.Count == 1)
						uncertStr = double.IsNaN(gradLevel.Uncertainty[0]) ? "-" : gradLevel.Uncertainty[0].ToString();
					else
					{
						var uncertSB = new StringBuilder();
						// EquallyRGSO plays the same role here as EquallyR does in the calibration
						// table.
						if (EquallyRGSO)
						{
							builder = Attr.Make;
							var build = typeof(Attr).InvokeMember("builder", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, builder, null);
							((StringBuilder)(build)).Append(" bgcolor=\"red\"");
						}
						for (int i = 0; i < gradLevel.Uncertainty.Count; i++)
						{
							double uncert = gradLevel.Uncertainty[i];
							uncertSB.Append(double.IsNaN(uncert) ? "-" : uncert.ToString());
							if (i != gradLevel.Uncertainty.Count - 1)
								uncertSB.Append("<BR>");
						}
						uncertStr = uncertSB.ToString();
					}
					var values = new List<object>() { gradComp.Name, double.IsNaN(gradLevel.Concentration) ? "-" : gradLevel.Concentration, uncertStr };
					if (EquallyRGSO && builder != null)
						values.Add(builder);
					if (Options.ReportShowSource)
					{
						// Trace: [name, conc, uncert] becomes [name, span, conc, span, uncert]. It
						// then gets a span at index 5, or the red uncertainty Attr already at
						// index 5 receives the rowspan instead.
						values.Insert(1, Attr.Make.Rowspan(gradLevel.LevelLen));
						values.Insert(3, Attr.Make.Rowspan(gradLevel.LevelLen));
						if (builder == null)
							values.Insert(5, Attr.Make.Rowspan(gradLevel.LevelLen));
						else
							builder.Rowspan(gradLevel.LevelLen);

						values.Add(SDRoundStr(gradLevel.Volumes[0]));
						values.Add(SDRoundStr(gradLevel.ResponcesAsIs[0]));
					}
					if (EjectCheckAnalyzeGSO != EjectCheck.None)
					{
						var fact = SDRoundStrBound(gradLevel.Fact, gradLevel.KritRound);
						values.Add(gradLevel.LevelTooSmall ? "-" : fact);
						Attr attr = null;
						if (Options.ReportShowSource)
						{
							attr = Attr.Make.Rowspan(gradLevel.LevelLen);
							values.Add(attr);
						}
						if (gradLevel.EjectNumbersInNativeArray != null)
						{
							if (attr == null)
							{
								attr = Attr.Make;
								values.Add(attr);
							}
							var build = typeof(Attr).InvokeMember("builder", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, attr, null);
							((StringBuilder)(build)).Append(" bgcolor=\"red\"");
						}
						
						values.Add(gradLevel.LevelTooSmall ? "-" : SDRoundStrBound(gradLevel.Krit, gradLevel.KritRound));
						if (Options.ReportShowSource)
							values.Add(Attr.Make.Rowspan(gradLevel.LevelLen));
						values.Add(gradLevel.Prim);
						if (Options.ReportShowSource)
							values.Add(Attr.Make.Rowspan(gradLevel.LevelLen));
					}
					// component is looked up by name in ComponentList. A component that is not
					// found skips both range checks.
					component = ComponentList.Find(c => Reference.NamesEquals(c.Name, gradComp.Name));
					if (component != null && !component.IsSingleLevelCalced)
					{
						// For multi-level calibrations the range is the minimum to maximum of
						// OwnConcentrationsES, taken from the standard when the component has one.
						// Levels 1.0, 2.5 and 4.0 give 1.0 to 4.0, so a predefined 5.0 is
						// reported.
						var currRanges = (component.ComponentStandart == null ? component.OwnConcentrationsES : component.ComponentStandart.OwnConcentrationsES);
						var min = currRanges.Minimum();
						var max = currRanges.Maximum();
						if ((gradComp.BaseComponent.ConcentrationPredefined < min || gradComp.BaseComponent.ConcentrationPredefined > max))
							outOfCalibrRange.Add(gradComp);
					}
					// A concentration outside ExtraMinConc to ExtraMaxConc turns the concentration
					// cell red. With source shown, values[3] is the rowspan Attr after the
					// concentration and is reused; otherwise a new Attr is inserted at 2, right
					// after the concentration.
					if (component != null && (gradLevel.Concentration < component.ExtraMinConc || gradLevel.Concentration > component.ExtraMaxConc))
					{
						allOut = true;
						if (Options.ReportShowSource)
							builder = (Attr)(values[3]);
						else
						{
							builder = Attr.Make;
							values.Insert(2, builder);
						}
						var build = typeof(Attr).InvokeMember("builder", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, builder, null);
						((StringBuilder)(build)).Append(" bgcolor=\"red\"");
					}
					WriteTableDataRow(values);
					if (Options.ReportShowSource)
					{
						for (int i = 1; i < gradLevel.LevelLen; i++)
							WriteTableDataRow(SDRoundStr(gradLevel.Volumes[i]), SDRoundStr(gradLevel.ResponcesAsIs[i]));
					}
				}
				// 8 or 6 columns: the calibration footnote's count plus the Компонент column.
				if (hasEjNums)
					WriteTableDataRow("<sup>1</sup> – хроматограммы, не удовлетворяющие критерию проверки на выбросы.", Attr.Make.Colspan(Options.ReportShowSource ? 8 : 6));

				#endregion

				// Components with a non-empty Remark are only named in the note; the Remark text
				// itself is not printed. Each list ends in <BR> through the trailing-comma
				// replacement, so the next note starts on a new line.
				var gradComps = GradCompsGSO.FindAll(gc => !string.IsNullOrEmpty(gc.Remark));
				if (gradComps.Count > 0 || outOfCalibrRange.Count > 0 || allOut)
				{
					WriteTableFooter(0);
					WriteLineBreak("<b>Замечания:</b>");
					var sb = new StringBuilder();
					if (gradComps.Count > 0)
					{
						sb.AppendFormat("В хроматограммах заданы различные неопределённости для ");
						sb.Append(gradComps.Count == 1 ? "компонента " : "компонентов ");
						foreach (GraduatedComponent gradComp in gradComps)
							sb.AppendFormat("{0}, ", gradComp.Name);
						sb.Replace(", ", "<BR>", sb.Length - 2, 2);
					}
					if (outOfCalibrRange.Count > 0)
					{
						sb.Append("Не соответствует диапазону градуировки концентрация ");
						sb.Append(outOfCalibrRange.Count == 1 ? "компонента " : "компонентов: ");
						foreach (GraduatedComponent gradComp in outOfCalibrRange)
							sb.AppendFormat("{0}, ", gradComp.Name);
						sb.Replace(", ", "<BR>", sb.Length - 2, 2);
					}
					if (allOut)
						sb.Append("Выделенные концентрации не соответствуют диапазону измерений.<BR>");
					WriteLineBreak(sb.ToString());
				}
				else
					WriteTableFooter();
			}
			#endregion

			#region Концентрации компонентов анализа продукции
			// Sample section: the injections used, then a table with component name, optional
			// input data and optional outlier check, but no concentration or uncertainty columns.
			WriteLineBreak("<b>Хроматограммы пробы: </b>");
			foreach (Injection inj in SetupData.SetupResult.InjectionsUsed)
				WriteLineBreak($"{inj.InjectionTime} №{inj.AnalysisNumber}.{inj.ProbeNumber}");
			WriteLineBreak();
			var firstRows = new List<object>() {"Компонент" };
			var secondRows = new List<object>();
			if (Options.ReportShowSource)
			{
				firstRows.Add("Входные данные");
				firstRows.Add(Attr.Make.Colspan(2));

				secondRows.Add("Количество<BR>(объём)");
				secondRows.Add("Отклик");
			}
			if (EjectCheckAnalyzeProbe != EjectCheck.None)
			{
				firstRows.Add("Проверка на выбросы");
				firstRows.Add(Attr.Make.Colspan(3));

				secondRows.Add("Фактическое значение статистики");
				secondRows.Add("Критическое значение");
				secondRows.Add("Примечание");
				secondRows.Add(Attr.Make.Width(700));
			}

			// Only Компонент needs a rowspan, since it is the single column before the grouped
			// headings.
			if (secondRows.Count > 0)
				firstRows.Insert(1, Attr.Make.Rowspan(2));

			WriteTableHeader("<p/>");
			WriteTableHeaderRow(firstRows);
			bool hasEjNumsP = EjectCheckAnalyzeProbe != EjectCheck.None
					&& GradCompsProbe.Exists(gradComp => gradComp.GradLevels[0].EjectNumbersInNativeArray != null);
			if (hasEjNumsP)
			{
				var index = secondRows.IndexOf("Примечание");
				if (index >= 0)
					secondRows[index] = "Примечание<sup>1</sup>";
			}
			else
			{
				var index = secondRows.IndexOf("Примечание<sup>1</sup>");
				if (index >= 0)
					secondRows[index] = "Примечание";
			}
			if (secondRows.Count > 0)
				WriteTableHeaderRow(secondRows);

			foreach (GraduatedComponent gradComp in GradCompsProbe)
			{
				// As for ГСО, only the first level of each sample component is reported, and that
				// level must exist.
				var gradLevel = gradComp.GradLevels[0];
				var values = new List<object>() {gradComp.Name };
				if (Options.ReportShowSource)
				{
					// values becomes [name, span, volume, response]. The remaining pairs follow in
					// LevelLen - 1 short rows.
					values.Insert(1, Attr.Make.Rowspan(gradLevel.LevelLen));
					values.Add(SDRoundStr(gradLevel.Volumes[0]));
					values.Add(SDRoundStr(gradLevel.ResponcesAsIs[0]));
				}
				if (EjectCheckAnalyzeProbe != EjectCheck.None)
				{
					var fact = SDRoundStrBound(gradLevel.Fact, gradLevel.KritRound);
					values.Add(gradLevel.LevelTooSmall ? "-" : fact);
					Attr attr = null;
					if (Options.ReportShowSource)
					{
						attr = Attr.Make.Rowspan(gradLevel.LevelLen);
						values.Add(attr);
					}
					if (gradLevel.EjectNumbersInNativeArray != null)
					{
						if (attr == null)
						{
							attr = Attr.Make;
							values.Add(attr);
						}
						var build = typeof(Attr).InvokeMember("builder", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, attr, null);
						((StringBuilder)(build)).Append(" bgcolor=\"red\"");
					}

					values.Add(gradLevel.LevelTooSmall ? "-" : SDRoundStrBound(gradLevel.Krit, gradLevel.KritRound));
					if (Options.ReportShowSource)
						values.Add(Attr.Make.Rowspan(gradLevel.LevelLen));
					values.Add(gradLevel.Prim);
					if (Options.ReportShowSource)
						values.Add(Attr.Make.Rowspan(gradLevel.LevelLen));
				}
				WriteTableDataRow(values);
				if (Options.ReportShowSource)
				{
					for (int i = 1; i < gradLevel.LevelLen; i++)
						WriteTableDataRow(SDRoundStr(gradLevel.Volumes[i]), SDRoundStr(gradLevel.ResponcesAsIs[i]));
				}
			}
			// Name, two input columns and three outlier columns give 6, or 4 without the input
			// data.
			if (hasEjNumsP)
				WriteTableDataRow("<sup>1</sup> – хроматограммы, не удовлетворяющие критерию проверки на выбросы.", Attr.Make.Colspan(Options.ReportShowSource ? 6 : 4));
			WriteTableFooter();
			#endregion

			#region Рассчитанный состав

			// With group summation the grouped list is shown. The whole composition table is
			// skipped when the chosen list is null.
			var list = Options.DoGroupSummation ? GrouppedList : ComponentList;

			if (list != null)
			{
				WriteTableHeader("<p/>Состав газа, оценка неопределенности");
				// One Attr instance is reused for every rowspan-2 header cell. Диапазон измерений
				// takes colspan 2, and its two limit labels come from the second header row.
				var attrRowspan = Attr.Make.Rowspan(2);
				WriteTableHeaderRow(new object[]
				{
					"Компонент",
					Attr.Make.Width(200).Rowspan(2), "Концентрация",
					attrRowspan, "Неопределен-<BR>ность, абc. ед.",
					attrRowspan, "Неопределен-<BR>ность, отн. %",
					attrRowspan, "Сходимость ненормализованной доли, абc. ед.",
					attrRowspan, "Диапазон измерений",
					Attr.Make.Colspan(2), "Метод",
					attrRowspan, "Примечания", attrRowspan
				});
				WriteTableHeaderRow("Мин. концентр.", "Макс. концентр.");
				var allOut = false;
				for (int ind = 0; ind < list.Count; ind++)
				{
					var component = list[ind];
					// The rounding length comes from Uabs, or from X itself when Uabs is NaN, and
					// the same length formats both X and Uabs. The range test uses the rounded
					// concentration, so a value that rounds exactly onto a limit is not flagged.
					var round = AuxMath.Gost71RoundLenFint(double.IsNaN(component.Uabs) ? component.X : component.Uabs);
					var conc = AuxMath.Round(component.X, round);
					bool outRange = false;
					var builder = Attr.Make;
					if (conc < component.ExtraMinConc || conc > component.ExtraMaxConc)
					{
						outRange = true;
						allOut = true;
						var build = typeof(Attr).InvokeMember("builder", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, builder, null);
						((StringBuilder)(build)).Append(" bgcolor=\"red\"");
					}
					// Nine cells per row: name, concentration (red when out of range), absolute
					// uncertainty, relative uncertainty and repeatability to two significant
					// digits, the range limits, method and note. Method is empty when GroupDiffM
					// is set, B for single-level calculation and A otherwise. The note carries
					// footnote mark 1 for out-of-range rows.
					WriteTableDataRow(
						component.Name, Attr.Make.Width(200), RoundStr(component.X, round),
						builder, RoundStr(component.Uabs, round), SDRoundStr(component.Uotn, 2), SDRoundStr(component.DeltaXStar, 2), component.ExtraMinConc, component.ExtraMaxConc,
						component.GroupDiffM ? "" : (component.IsSingleLevelCalced ? "B" : "A"),
						outRange ? "1" : string.Empty);
				}
				// The footnote spans all nine columns.
				if (allOut)
					WriteTableDataRow("1 – концентрация не соответствует диапазону измерений", Attr.Make.Colspan(9));
				WriteTableFooter();
				// The remarks below always scan ComponentList, even when the table showed
				// GrouppedList. Names are collected with a trailing ", ", which is removed before
				// the sentence is completed.
				StringBuilder differenceM = new StringBuilder();
				StringBuilder notEnoughPoints = new StringBuilder();
				bool zeroDivision = false;
				foreach (CalcCalibrComponent component in ComponentList)
				{
					if(component.BeyondW)
						differenceM.AppendFormat("{0}, ", component.Name);
					if (component.TooLittleCalibr)
						notEnoughPoints.AppendFormat("{0}, ", component.Name);

					// zeroDivision becomes true if any component reports it, and one shared
					// sentence covers them all.
					zeroDivision |= component.ZeroDivision;
				}
				if (differenceM.Length > 0 || notEnoughPoints.Length > 0 || zeroDivision)
				{
					WriteLineBreak("<b>Замечания:</b>");
					if (differenceM.Length > 0)
					{
						differenceM.Remove(differenceM.Length - 2, 2);
						differenceM.Insert(0, "Для компонентов: ");
						differenceM.Append(" относительное отклонение значения молярной доли компонента в градуировочном газе от его значения " +
							"в пробе за пределами допустимых по ГОСТ значений.");
						WriteLineBreak(differenceM.ToString());
					}
					if (notEnoughPoints.Length > 0)
					{
						notEnoughPoints.Remove(notEnoughPoints.Length - 2, 2);
						notEnoughPoints.Insert(0, "Количество точек оптимальной градуировочной характеристики недостаточно для расчёта неопределённостей (");
						notEnoughPoints.Append(")");
						WriteLineBreak(notEnoughPoints.ToString());
					}
					if (zeroDivision)
						WriteLineBreak("Для одной хроматограммы неопределённость не может быть рассчитана");

				}
			}
			#endregion
			// ReportShowComposite appends the property block; otherwise only a line break comes
			// before the operator line.
			if (Options.ReportShowComposite)
				__WriteCalc31369DataBlock();
			else
				WriteLineBreak();
			// The first element of InjectionsUsed is read directly, so the list must not be empty.
			// A null first entry yields an empty analyst name.
			WriteLineBreak("Оператор: ___________________ ",
				SetupData.SetupResult.InjectionsUsed[0] != null ? SetupData.SetupResult.InjectionsUsed[0].Analyst : string.Empty);
		}

		/// <summary>
		/// Caps the length from SDRoundLen at round. If SDRoundLen gives 4 and round is 2, RoundStr
		/// gets 2; if it gives 1 and round is 3, RoundStr gets 1.
		/// </summary>
		private string SDRoundStrBound(double number, int round)
		{
			var sigDigitsCount = SDRoundLen(number, Options.ReportRoundLength);
			return RoundStr(number, sigDigitsCount > round ? round : sigDigitsCount);
		}

		/// <summary>
		/// Injection whose time and label head the coefficient table.
		/// </summary>
		public Injection OptimalIjection { get; internal set; }
		
		/// <summary>
		/// Writes the ISO 6976 / ГОСТ 31369 property block: links to related reports, existing
		/// checklist files, calculation conditions, the component amounts table, and the property
		/// table with repeatability and uncertainties. Calc31369 warnings close the block.
		/// </summary>
		protected void __WriteCalc31369DataBlock()
		{
			WriteLineBreak("<p>");
			WriteLineBreakChecked(1, "<p><strong>Отчет контроля стабильности и отклика измерительной системы:</strong><br>", Options.StabilityReportPath);
			WriteLineBreakChecked(1, "<p><strong>Отчет прослеживаемости эталонных смесей:</strong><br>", Options.TraceabilityReportPath);
			WriteLineBreakChecked(1, "<p><strong>Отчет периодичности градуировки:</strong><br>", Options.GraduationReportPath);
			// The setting is split on ';' and only paths that exist on disk are listed, so empty
			// or missing entries drop out. The setting itself must not be null.
			var paths = Options.CalibrationChecklistsPaths.Split(';');
			var controlFiles = Array.FindAll(paths, p => File.Exists(p));
			
			if (controlFiles.Length > 0)
			{
				WriteLineBreak("<p><strong>Контрольные карты валидации градуировочных зависимостей:</strong>");
				Array.ForEach(controlFiles, p => WriteLineBreak(p));
			}

			WriteLine("<p><br><h4>", "Расчeт физико-химических показателей по ИСО 6976, ГОСТ 31369", "</h4>");
			WriteLineBreak("<p><br><strong>Параметры расчета:</strong>");
			WriteLineBreak("Температура сгорания: ", Reference.TemperatureBurn, " °C");
			WriteLineBreak("Температура измерения: ", Reference.TemperatureMeasure, " °C");
			WriteLineBreak("Давление измерения: ", Reference.PressureMeasure, " кПа");
			WriteLineBreak("Набор справочных данных: ", 
				string.IsNullOrEmpty(Calc31369.Options.ReferenceSetPath) ? "Стандартный" : Path.GetFileName(Calc31369.Options.ReferenceSetPath));
			WriteLineBreak("<p>");
			WriteTableHeader("Концентрации компонентов");
			// With PartUnits.Unity the stored percentages are divided by 100, so 95.3 mol % prints
			// as 0.953. The column headers switch to ед. to match.
			var percent = _options.AmountPartUnits == PartUnits.Unity ? "ед." : "%";
			WriteTableHeaderRow("Название", Attr.Make.Width(170), $"Мол. {percent}", Attr.Make.Width(100),
				$"Объем. {percent}", Attr.Make.Width(100), $"Масс. {percent}", Attr.Make.Width(100));
			var comps = Calc31369.GasParts.Components;
			for (int i = 0; i < comps.Count; i++)
			{
				PartsCalc.Component comp = comps[i];
				if (_options.AmountPartUnits == PartUnits.Unity)
					WriteTableDataRow(comp.Name, SDRoundStr(comp.AmountMolar / 100), SDRoundStr(comp.AmountVolume / 100),
						SDRoundStr(comp.AmountMass / 100));
				else
					WriteTableDataRow(comp.Name, SDRoundStr(comp.AmountMolar), SDRoundStr(comp.AmountVolume), SDRoundStr(comp.AmountMass));
			}
			WriteTableFooter();
			// convergence and uncert may be null, in which case their cells fall back to NaN.
			// Calc31369Kosv is read without null checks.
			var gasProps = Calc31369.GasProps;
			var convergence = Calc31369.Convergence;
			var uncert = Calc31369.UncertaintyCalc;

			WriteLineBreak("<p>");
			WriteTableHeader("Физико-химические показатели газа");
			WriteTableHeaderRow(
				"Параметр", Attr.Make.Width(350).Rowspan(2),
				"Значение", Attr.Make.Width(70).Rowspan(2),
				"Сходимость, абс. ед.", Attr.Make.Width(130).Colspan(2),
				"Неопред. (прил. N), абс. ед.", Attr.Make.Width(85).Rowspan(2),
				"Неопред. (прил. M), абс. ед.", Attr.Make.Width(85).Rowspan(2));
			WriteTableHeaderRow("прям. выч.", "косв. выч.");
			#region Таблица
			// The third argument is the rounding length of the value: ReportRoundLength for molar
			// mass and compressibility, 2 for heats and Wobbe index, and 4 for densities. The last
			// argument is NaN where the last uncertainty column has no value.
			__WriteGasParamRow("Молярная масса, г/моль", gasProps.MolarMass, Options.ReportRoundLength, convergence?.CMolarMass ?? double.NaN,
				Calc31369Kosv.CMolarMass, uncert?.UMolarMass ?? double.NaN, double.NaN);
			__WriteGasParamRow("Фактор сжимаемости", gasProps.CompressFactor, Options.ReportRoundLength, convergence?.CCompressFactor ?? double.NaN,
				Calc31369Kosv.CCompressFactor, uncert?.UCompressFactor ?? double.NaN, double.NaN);
			__WriteGasParamRow("Молярная теплота сгорания высшая, кДж/моль", gasProps.CalorificMolarSuperior, 2,
				convergence?.CQMolarSuperior ?? double.NaN, Calc31369Kosv.CQMolarSuperior,
				uncert?.UQMolarSuperior ?? double.NaN, uncert?.UQMolarSuperiorQuota ?? double.NaN);
			__WriteGasParamRow("Молярная теплота сгорания низшая, кДж/моль", gasProps.CalorificMolarInferior, 2,
				convergence?.CQMolarInferior ?? double.NaN, Calc31369Kosv.CQMolarInferior,
				uncert?.UQMolarInferior ?? double.NaN, uncert?.UQMolarInferiorQuota ?? double.NaN);
			__WriteGasParamRow("Массовая теплота сгорания высшая, МДж/кг", gasProps.CalorificMassSuperior, 2,
				convergence?.CQMassSuperior ?? double.NaN, Calc31369Kosv.CQMassSuperior,
				uncert?.UQMassSuperior ?? double.NaN, double.NaN);
			__WriteGasParamRow("Массовая теплота сгорания низшая, МДж/кг", gasProps.CalorificMassInferior, 2,
				convergence?.CQMassInferior ?? double.NaN, Calc31369Kosv.CQMassInferior,
				uncert?.UQMassInferior ?? double.NaN, double.NaN);
			// Section caption rows span all six columns.
			WriteTableDataRow("<strong>Идеальный газ</strong>", Attr.Make.Colspan(6));
			__WriteGasParamRow("Объемная теплота сгорания высшая, МДж/м³", gasProps.CalorificVolumeIdealSuperior, 2,
				convergence?.CQVolumeIdealSuperior ?? double.NaN, Calc31369Kosv.CQVolumeIdealSuperior,
				uncert?.UQVolumeIdealSuperior ?? double.NaN, uncert?.UQVolumeSuperiorQuota ?? double.NaN);
			__WriteGasParamRow("Объемная теплота сгорания низшая, МДж/м³", gasProps.CalorificVolumeIdealInferior, 2,
				convergence?.CQVolumeIdealInferior ?? double.NaN, Calc31369Kosv.CQVolumeIdealInferior,
				uncert?.UQVolumeIdealInferior ?? double.NaN, uncert?.UQVolumeInferiorQuota ?? double.NaN);
			__WriteGasParamRow("Плотность относительная", gasProps.RelativeDensityIdeal, 4,
				convergence?.CRelativeDensityIdeal ?? double.NaN,
				Calc31369Kosv.CRelativeDensityIdeal, uncert?.URelativeDensityIdeal ?? double.NaN, double.NaN);
			__WriteGasParamRow("Плотность, кг/м³", gasProps.AbsoluteDensityIdeal, 4,
				convergence?.CAbsoluteDensityIdeal ?? double.NaN, Calc31369Kosv.CAbsoluteDensityIdeal,
				uncert?.UAbsoluteDensityIdeal ?? double.NaN, uncert?.UAbsoluteDensityQuota ?? double.NaN);
			__WriteGasParamRow("Число Воббе, МДж/м³", gasProps.WobbeIndexIdeal, 2,
				convergence?.CWobbeIndexIdeal ?? double.NaN, Calc31369Kosv.CWobbeIndexIdeal,
				uncert?.UWobbeIndexIdeal ?? double.NaN, double.NaN);
			WriteTableDataRow("<strong>Реальный газ</strong>", Attr.Make.Colspan(6));
			__WriteGasParamRow("Объемная теплота сгорания высшая, МДж/м³", gasProps.CalorificVolumeRealSuperior, 2,
				convergence?.CQVolumeRealSuperior ?? double.NaN, Calc31369Kosv.CQVolumeRealSuperior,
				uncert?.UQVolumeRealSuperior ?? double.NaN, uncert?.UQVolumeSuperiorQuota ?? double.NaN);
			__WriteGasParamRow("Объемная теплота сгорания низшая, МДж/м³", gasProps.CalorificVolumeRealInferior, 2,
				convergence?.CQVolumeRealInferior ?? double.NaN, Calc31369Kosv.CQVolumeRealInferior,
				uncert?.UQVolumeRealInferior ?? double.NaN, uncert?.UQVolumeInferiorQuota ?? double.NaN);
			__WriteGasParamRow("Плотность относительная", gasProps.RelativeDensityReal, 4,
				convergence?.CRelativeDensityReal ?? double.NaN, Calc31369Kosv.CRelativeDensityReal,
				uncert?.URelativeDensityReal ?? double.NaN, double.NaN);
			__WriteGasParamRow("Плотность, кг/м³", gasProps.AbsoluteDensityReal, 4,
				convergence?.CAbsoluteDensityReal ?? double.NaN, Calc31369Kosv.CAbsoluteDensityReal,
				uncert?.UAbsoluteDensityReal ?? double.NaN, uncert?.UAbsoluteDensityQuota ?? double.NaN);
			__WriteGasParamRow("Число Воббе, МДж/м³", gasProps.WobbeIndexReal, 2,
				convergence?.CWobbeIndexReal ?? double.NaN, Calc31369Kosv.CWobbeIndexReal,
				uncert?.UWobbeIndexReal ?? double.NaN, double.NaN);
			#endregion
			WriteTableFooter();
			if (Calc31369.Warnings.Count > 0)
			{
				WriteLineBreak("<strong>Замечания:</strong>");
				foreach (string warning in Calc31369.Warnings)
					WriteLineBreak(warning);
				WriteLineBreak();
			}
		}
		/// <summary>
		/// Six cells matching the header. The value is formatted with RoundStr at length round;
		/// both repeatabilities and both uncertainties use two significant digits. Only the first
		/// uncertainty gets the ± prefix.
		/// </summary>
		private void __WriteGasParamRow(String pname, double value, int round, double delta, double kosvDelta, double uncert, double quncert)
		{
			WriteTableDataRow(pname, RoundStr(value, round), SDRoundStr(delta, 2), SDRoundStr(kosvDelta, 2), "± " + SDRoundStr(uncert, 2), SDRoundStr(quncert, 2));
		}

		// Контроль выбросов для анализа ГСО
		public EjectCheck EjectCheckAnalyzeGSO { get; internal set; }

		// Контроль выбросов для анализа продукции
		public EjectCheck EjectCheckAnalyzeProbe { get; internal set; }

		// Градуировочные хроматограммы (входящие в полное уравнение)
		public InjectionList GradEsList { get; internal set; }

		// Анализ ГСО
		public InjectionList GSOList { get; internal set; }

		// Компоненты пробы продукции
		public CalcCalibrComponents ComponentList { get; internal set; }

		// Компоненты пробы продукции, суммированные по группам
		public CalcCalibrComponents GrouppedList { get; internal set; }
		
		// Оптимальные градуировочные хроматограммы
		public InjectionList GradEsListR { get; internal set; }

		// Градуировочные компоненты, построенные по оптимальным хроматограммам (с уравнениями регрессии)
		public GraduatedComponentList GradComps { get; internal set; }

		//Градуировочные компоненты ГСО
		public GraduatedComponentList GradCompsGSO { get; internal set; }

		// Градуировочные компоненты продукции
		public GraduatedComponentList GradCompsProbe { get; internal set; }

		/// <summary>
		/// Source of the coefficient table rows, with FunctionFactors giving K0 to K3 for each
		/// component.
		/// </summary>
		public Injection.ComponentList InjComponentsFull { get; internal set; }

		/// <summary>
		/// When set, a calibration level with several uncertainties gets a red uncertainty cell.
		/// EquallyRGSO does the same for ГСО rows.
		/// </summary>
		public bool EquallyR { get; internal set; }
		public bool EquallyRGSO { get; internal set; }
		public bool EquallyRProbe { get; internal set; }

		/// <summary>
		/// Supplies the values of the косв. выч. repeatability column in the property table.
		/// </summary>
		public GasConvergenceKosv Calc31369Kosv { get; internal set; }

		/// <summary>
		/// Writes the report heading and calculation settings: laboratory, protocol number, sample
		/// identification, and options rendered through their type converters. It then adds program
		/// and project info, comments, and the list of injections used.
		/// </summary>
		protected void __WriteCommonDataBlock()
		{
			WriteLine("<h3><center>");
			WriteLineBreakChecked(0, Options.LaboratoryName, "<br>");
			WriteLineBreak("Протокол анализа", string.IsNullOrEmpty(Options.ProtocolNumber) ? string.Empty : $" №{Options.ProtocolNumber}");
			WriteLineBreak("</center></h3>");
			WriteLineBreak("<p><br><strong>Идентификация пробы:</strong>");
			// A default SamplingDate is passed as null instead of being printed as the default
			// date.
			WriteLineBreak("Дата отбора пробы: ", Options.SamplingDate == default ? null : Options.SamplingDate);
			WriteLineBreak("Точка отбора пробы: ", Options.SamplingPlace);
			// Cylinder identification joins the Sample of every used injection with "; ".
			WriteLineBreak("Идентификация баллона: ", Formatter.Format(SetupData.SetupResult.InjectionsUsed, "; ", a => a.Sample, true));
			WriteLineBreak("<p><br><strong>Параметры расчета:</strong>");
			WriteLineBreak("Набор справочных данных: ", string.IsNullOrEmpty(Options.ReferenceSetPath) ? "Стандартный" : Path.GetFileName(Options.ReferenceSetPath));
			WriteLineBreak("Коррекция по воздуху: ", new AirCorrectModeTypeConverter().ConvertTo(Options.AirCorrectionMode, typeof(string)));
			WriteLineBreak("Доверительная вероятность: ", new AlphaTypeConverter().ConvertTo(_options.AlphaSize, typeof(string)));
			WriteLineBreak("Критерий для проверки выбросов градуировочной характеристики: ", 
				new EjectCheckTypeConverter().ConvertTo(_options.EjectCheckGrad, typeof(string)));
			var converter = new EjectCheckTypeConverter();
			// A single criterion is shown when the ГСО and sample criteria match; otherwise both
			// are shown as "ГСО / sample".
			WriteLineBreak("Критерий для проверки выбросов результатов анализа: ",
				EjectCheckAnalyzeGSO == EjectCheckAnalyzeProbe ? converter.ConvertTo(EjectCheckAnalyzeGSO, typeof(string)) :
				$"{converter.ConvertTo(EjectCheckAnalyzeGSO, typeof(string))} / {converter.ConvertTo(EjectCheckAnalyzeProbe, typeof(string))}");
			WriteLineBreak("Суммировать компоненты по группам: ", new TypeConverterBoolean().ConvertTo(_options.DoGroupSummation, typeof(string)));
			WriteLineBreak("Исправлять уравнения регрессии: ", new TypeConverterBoolean().ConvertTo(_options.CorrectInAnalytic, typeof(string)));
			WriteLineBreak(CalcCalibrComponent.EquallyPredef ? "Измерения равноточные" : "Измерения неравноточные");
			WriteLineBreak("<p><br><strong>Комментарии:</strong>");
			WriteLineBreak("Программа: Природный газ ", SetupData.ProgramVersion);
			WriteLineBreak("Проект: ", Options.RecentProjectPath);
			// Uses the current local time at the moment the report is generated.
			WriteLineBreak("Дата выполнения расчета: ", DateTime.Now.ToString());
			if (!string.IsNullOrEmpty(Options.Comments))
				WriteLineBreak(Options.Comments.Replace("\r\n","<br>"));
			WriteLineBreak("<p><br><strong>Дата анализа:</strong>");
			foreach (Injection inj in SetupData.SetupResult.InjectionsUsed)
				WriteLineBreak($"{inj.InjectionTime} №{inj.AnalysisNumber}.{inj.ProbeNumber}");
		}
	}
}
