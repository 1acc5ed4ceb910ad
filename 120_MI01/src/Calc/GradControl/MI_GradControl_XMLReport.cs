/*
 * Produces the XML form of the calibration-control protocol as a series of named tables filled
 * from the MI_GradControl assigned to GradControl, which has to be set before BuildReportBody
 * runs. Each table is opened with SelectTable, given its columns, filled row by row and closed
 * with FinishTable, so these calls stay paired and in that order. Unlike the web report, the
 * result table always has a comments column, whether or not any remarks exist.
 */
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Plugins.Utils;
using MI_01.Calc.GradCheck;
using CommonPlugin;

namespace MI_01.Calc.GradControl
{
	/// <summary>
	/// Отчет "Контроль градуировочной характеристики по МИ Г.001". "XML".
	/// </summary>
	public class MI_GradControl_XMLReport : MI_GradCheck_XMLReport {
		public MI_GradControl GradControl { get; set; }

		/// <summary>
		/// Returns the fixed token string that the base report asks for through this override.
		/// </summary>
		protected override string GetReportToken() {
			return "NaturalGas2.MI_GradControl_XMLReport";
		}
		
		protected override void BuildReportBody() {			
			AddCommonParameters( GradControl.GradChroms );
			AddSourceChrom( GradControl.Data.InjectionsUsed );
			AddResultGradCheck();
			AddResultTable();
			AddResult();
		}

		/// <summary>
		/// Both verdict flags are written into the "Результат" table through AddColumnWV.
		/// </summary>
		private void AddResult() {
			this.SelectTable( "Результат" );
			this.AddColumnWV( "Разные градуировочные зависимости?", GradControl.IsDifferentCalGroup, TypeColumn.ARM);
			this.AddColumnWV( "Контроль градуировки удовлетворителен?", GradControl.IsGradControlOk, TypeColumn.ARM );
			this.FinishTable();
		}

		private void AddResultTable() {
			SelectTable("Контроль градуировочной характеристики");
			AddColumn("Компонент", typeof(string));
			AddColumn("Конц-я по паспорту", typeof(double));
			AddColumn("Кол-во измерений", typeof(int));
			AddColumn( "Размах, отн.%", typeof( double ) );
			AddColumn( "Норматив размаха, отн.%", typeof( double ) );
			AddColumn( "Точность, отн.%", typeof( double ) );
			AddColumn( "Норматив точности, отн.%", typeof( double ) );
			AddColumn( "Комментарии", typeof( string ) );

			// Writes one row per concentration level, repeating the component name and its Rj on
			// every level of that component; the comments cell is always filled, from Remarks
			// converted to text.
			foreach ( MI_GradControl_Component gcComponent in GradControl.Components ) {
				foreach ( MI_GradControl_ConcentrationLevel cl in gcComponent.ConcentrationLevels ) {
					AddRow( gcComponent.BaseElement.Name, cl.Value, cl.CountPoints, gcComponent.Rj, cl.RjNorm, cl.Sko, cl.SkoNorm, cl.Remarks.ConvertToString() );
				}
			}
			FinishTable();
		}
				
		protected void AddResultGradCheck() {
			// This table is created even when GradEmptyComponents is empty, and then it has its
			// column but no rows.
			SelectTable("Отсутсвует градуировка");
			AddColumn("Компонент", typeof(string));
			foreach (Injection.Component component in this.GradControl.GradEmptyComponents)
			{
				AddRow(component.Name);
			}
			FinishTable();

			SelectTable("Приемлемость градуировки");
			AddColumnWV("Градуировка приемлема?", this.GradControl.IsGradOk, TypeColumn.ARM);			
			FinishTable();
		}
		
		protected void AddSourceChrom( InjectionList injectionList )
		{
			SelectTable("Хроматограммы для контроля градуировочной характеристики:");
			AddColumn( "Хроматограмма", typeof( string ) );
			foreach ( Injection injection in injectionList ) {
				AddRow( injection.ConvertToString() );
			}
			FinishTable();
		}
	}
}
