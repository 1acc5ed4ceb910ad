/*
 * Writes the HTML-formatted web protocol for a calibration-characteristic control run, taking
 * every figure from the MI_GradControl object assigned through GradControl, which must be set
 * before the body is built. BuildReportBody writes the sections in a fixed order: caption, setup
 * data, source chromatograms, calibration acceptability, the per-level result table, the
 * conclusion and the operator block. The output itself is produced by writer methods inherited
 * from MI_GradCheck_WebReport; this class chooses the content and the table layout.
 */
using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Plugins.Utils;
using MI_01.Calc.GradCheck;

namespace MI_01.Calc.GradControl {
	/// <summary>
	/// Отчет "Контроль градуировочной характеристики по МИ Г.001". "Web".
	/// </summary>
	public class MI_GradControl_WebReport : MI_GradCheck_WebReport {
		private MI_GradControl _gradControl;

		#region implement MI_GradCheck_WebReport

		/// <summary>
		/// Sections appear in exactly the order called here; the chromatogram list and the operator
		/// block both read Data.InjectionsUsed.
		/// </summary>
		protected override void BuildReportBody() {
			BuildCaption("Протокол контроля градуировочной характеристики по МИ № Г.001-2015");

			BuildSetupData( _gradControl.GradChroms );
			BuildSourceChrom( _gradControl.Data.InjectionsUsed );
			BuildResultGradCheck();
			BuildResultTable();
			BuildResult();
			BuildOperator(_gradControl.Data.InjectionsUsed);
		}

		protected void BuildResultGradCheck() {
			WriteLineBreak();

			// The missing-calibration line is written only when at least one component lacks
			// calibration; the verdict line follows in every case and is passed through Red when
			// IsGradOk is false.
			if ( _gradControl.GradEmptyComponents.Count > 0 ) {
				WriteLineBreak( "Отсутсвует градуировка у ", ListToString( _gradControl.GradEmptyComponents ) );
			}

			WriteLineBreak(_gradControl.IsGradOk ? "Градуировка приемлема." : Red("Градуировка неприемлема."));			
		}

		protected void BuildSourceChrom( InjectionList injectionList )
		{
			WriteLineBreak( "<p><strong>Хроматограммы для контроля градуировочной характеристики:</strong>" );
			foreach ( Injection injection in injectionList ) {
				WriteLineBreak( ToString( injection ) );
			}
		}

		protected void BuildResultTable() {
			WriteTableHeader("<br>Контроль градуировочной характеристики");
			// Single columns span both header rows, while the range and accuracy groups span two
			// columns each; their "значение"/"норматив" sub-headers come from the second header
			// row.
			List<object> objects = new List<object>() {
				"Компонент", Attr.Make.Rowspan( 2 ),
				"Значение мол. доли по пасп., %", Attr.Make.Rowspan( 2 ),
				"Кол-во измерений", Attr.Make.Rowspan(2),
				"Размах сигнала, отн.%", Attr.Make.Colspan(2),
				"Точность вычисленной мол. доли, отн.%", Attr.Make.Colspan(2),
			};

			// The comments column exists only when HaveRemarks is set, so the data rows below add
			// the remarks cell under the same condition to keep the column counts equal.
			if ( _gradControl.HaveRemarks ) {
				objects.Add( "Комментарии" );
				objects.Add( Attr.Make.Rowspan( 2 ) );
			}

			WriteTableHeaderRow(objects.ToArray());
			WriteTableHeaderRow("значение", "норматив", "значение", "норматив");

			// Each concentration level gives one row, and only a component's first row starts with
			// the name and its rowspan, because objects is cleared after every row. Example: a
			// component with three levels writes three rows and gets rowspan 3 on its name. A
			// component with no levels writes no row, since its name is dropped by the Clear at
			// the start of the next component.
			foreach ( MI_GradControl_Component gcComponent in _gradControl.Components ) {
				objects.Clear();
				objects.Add( gcComponent.BaseElement.Name );
				objects.Add( Attr.Make.Rowspan( gcComponent.ConcentrationLevels.Count ) );
				foreach ( MI_GradControl_ConcentrationLevel cl in gcComponent.ConcentrationLevels ) {
					objects.Add( ToString( cl.Value ) );
					objects.Add( cl.CountPoints );
					// Rj comes from the component, so the same range value repeats on every level
					// row, while its norm, accuracy and accuracy norm are per level.
					objects.Add( ToString2( gcComponent.Rj ) );
					objects.Add( ToString2( cl.RjNorm ) );
					objects.Add( ToString2( cl.Sko ) );
					objects.Add( ToString2( cl.SkoNorm ) );

					if ( _gradControl.HaveRemarks ) {
						objects.Add( ToString( cl.Remarks ) );
					}

					WriteTableDataRow(objects.ToArray());
					objects.Clear();
				}

			}

			// The footnote row spans 8 columns: component, passport value, count, two range
			// columns, two accuracy columns and the comments column that exists in this branch.
			if ( _gradControl.HaveRemarks ) {
				WriteTableDataRow("*1 Значение размаха  превышает норматив. Приемлемость размаха сигнала по компоненту неудовлетворительная.<br>" +
					"*2 Значение точности превышает норматив. Приемлемость вычисленной молярной доли компонента неудовлетворительная.<br>" +
					"*3 Значение молярной доли компонента менее требуемых по МИ № Г.001-2015 п.8.5.2.1 0,010%. Контроль не проводится.",
						Attr.Make.Colspan(8));
			}

			WriteTableFooter();
		}

		protected void BuildResult() {
			// The warning about differing calibration dependencies goes above the conclusion, and
			// the conclusion is passed through Red when IsGradControlOk is false.
			if (_gradControl.IsDifferentCalGroup) {
				WriteLineBreak("Хроматограммы имеют разные градуировочные зависимости. Контроль градуировки может быть некорректным.");
			}
			WriteLineBreak("<br><strong>Вывод: </strong>", _gradControl.IsGradControlOk ? "Результаты контроля градуировочной характеристики удовлетворительные." : Red("Результаты контроля градуировочной характеристики неудовлетворительные."));
			WriteLineBreak();
		}

		#endregion

		public MI_GradControl GradControl
		{
			get { return _gradControl; }
			set { _gradControl = value; }
		}
	}
}
