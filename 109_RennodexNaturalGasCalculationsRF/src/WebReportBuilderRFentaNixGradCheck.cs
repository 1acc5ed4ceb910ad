/*
 * Builds the HTML report for a calibration check from a finished RFentaNixGradCheck.
 * BuildReportBody writes, in order, the caption, the calculation settings and links, the list of
 * calibration chromatograms, the per-component results table, the general remarks, the conclusion
 * and the operator line. Remark sets are turned into text by the ToString overloads. The short
 * form gives numeric codes marked with "*" and joined by ", ", and the full form gives sentences
 * joined by "<br>". A component that was calibrated with several distinct reference concentrations
 * takes several table rows, and its other cells are merged across them by rowspan.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.Plugins.Utils;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
	/// <summary>
	/// Web-отчет "Контроль градуировок"
	/// </summary>
	public class WebReportBuilderRFentaNixGradCheck : WebReportBuilderBaseEx<PluginFentaNixGradCheckSettings>
	{
		/// <summary>
		/// Калькулятор, по которому будет построен отчет
		/// </summary>
		public RFentaNixGradCheck RFentaNixGradCheck { get; private set; }


		public WebReportBuilderRFentaNixGradCheck( RFentaNixGradCheck rFentaNixGradCheck )
		{
			this.RFentaNixGradCheck = rFentaNixGradCheck;
		}

		/// <summary>
		/// In the short form the result is only the numeric code plus "*", for example "4*". In the
		/// full form a sentence is prefixed by rkErr, which is the code plus " -", for example "4 -
		/// ...". When fromCalc is set, the prefix becomes a generic phrase about one or more
		/// components instead of a code.
		/// </summary>
		protected static string ToString( RFentaNixGradCheckComponentInfo info, bool full = false, bool fromCalc = false )
		{
			string rkErr = WebReportBuilderBaseEx<PluginFentaNixGradCheckSettings>.ToString( ( int )info ) + " -";
			if ( !full )
				return WebReportBuilderBaseEx<PluginFentaNixGradCheckSettings>.ToString( ( int )info ) + "*";

			// The second generic phrase is used only for Need2SetConcentration when the remark
			// comes from the calculation.
			string simple = "Для одного или нескольких компонентов";

			if (fromCalc)
			{
				rkErr = "У одного или нескольких компонентов";
			}

			switch ( info )
			{
				case RFentaNixGradCheckComponentInfo.ConcentrationNotInRange:
					return string.Format( "{0} заданные концентрации находятся вне контролируемого диапазона по таблице 1 Р Газпром 5.9-2010", rkErr );
				case RFentaNixGradCheckComponentInfo.Need2SetConcentration:
					return string.Format( "{0} необходимо использовать не менее 2-х различных смесей ГСО", fromCalc ? simple : rkErr );
				case RFentaNixGradCheckComponentInfo.UncertaintyNotSet:
					return string.Format( "{0} отсутсвует заданная неопределенность в одной из хроматограмм", rkErr );
				case RFentaNixGradCheckComponentInfo.DifferentGso:
					return string.Format( "{0} для градуировки были использованы разные ГСО", rkErr );
				case RFentaNixGradCheckComponentInfo.DifferentMore10:
					return string.Format( "{0} соседние концентрации ГСО отличаются более, чем в 10 раз", rkErr );
				// When fromCalc is set, this case returns a complete sentence that uses no prefix
				// at all.
				case RFentaNixGradCheckComponentInfo.NotRFentaNix:
					if ( !fromCalc )
						return string.Format( "{0} - компонент отсутствует в таблице 1 Р Газпром 5.9-2010 и является неконтролируемым", rkErr );
					else
						return "Один или несколько компонентов отсутсвуют в таблице 1 Р Газпром 5.9-2010 и является неконтролируемым";
				case RFentaNixGradCheckComponentInfo.NotKmidXFucntion:
					return string.Format( "{0} во всех градуировочных хроматограммах должна быть функция Y=Kср*X", rkErr );
				case RFentaNixGradCheckComponentInfo.NotLgXFucntion:
					return string.Format( "{0} во всех градуировочных хроматограммах должна быть функция Lg(Y)=K1*Lg(X)+K0", rkErr );
				case RFentaNixGradCheckComponentInfo.NotTcd:
					return string.Format( "{0} детектирование не на ДТП", rkErr );
				case RFentaNixGradCheckComponentInfo.NotFpd:
					return string.Format("{0} детектирование не на ПФД", rkErr);
				case RFentaNixGradCheckComponentInfo.RkAboveNorm:
					return string.Format("{0} расхождение больше нормы", rkErr);
				case RFentaNixGradCheckComponentInfo.Not3Grad:
					return string.Format( "{0} количество градуировочных точек не равно 3", rkErr );
				default:
					return string.Format( "Хер знает что написать - {0}", info );
			}
		}

		/// <summary>
		/// Appends each remark followed by a separator and then cuts off the last separator: 4
		/// characters for "&lt;br&gt;" and 2 for ", ". For example, two short items give "1*, 2*,
		/// ", which is cut to "1*, 2*". An empty remark set gives the empty string.
		/// </summary>
		public static string ToString( Remark<RFentaNixGradCheckComponentInfo> remark, bool full = false, bool fromCalc = false )
		{
			if ( remark.IsClear )
				return string.Empty;

			StringBuilder str = new StringBuilder();

			foreach ( var item in remark )
			{
				str.Append( ToString( item, full, fromCalc ) );
				str.Append( full ? "<br>" : ", " );
			}

			return str.ToString( 0, str.Length - ( full ? 4 : 2 ) );
		}

		/// <summary>
		/// Turns a general (non-component) remark into its fixed sentence.
		/// </summary>
		protected string ToString( RFentaNix_GradCheckCommonRemark info )
		{

			switch ( info )
			{
				case RFentaNix_GradCheckCommonRemark.ComponentsIsAbsent:
					return "В выбранных хроматограммах отсутсуют компоненты";
				case RFentaNix_GradCheckCommonRemark.HaveNoGrad:
					return "Отсутсвует градуировка";
				default:
					return string.Format( "Хер знает что написать - {0}", info );
			}
		}

		/// <summary>
		/// Joins general remarks with "&lt;br&gt;" and trims the trailing 4-character separator, in
		/// the same way as the component overload.
		/// </summary>
		protected string ToString( Remark<RFentaNix_GradCheckCommonRemark> remark )
		{
			if ( remark.IsClear )
				return string.Empty;

			StringBuilder str = new StringBuilder();

			foreach ( var item in remark )
			{
				str.Append( this.ToString( item ) );
				str.Append( "<br>" );
			}

			return str.ToString( 0, str.Length - 4 );
		}

		/// <summary>
		/// Построение тела отчета
		/// </summary>
		protected override void BuildReportBody()
		{
			// The order of these calls is the order in which the sections appear in the report.
			this.BuildCaption();
			this.BuildSetupData();
			this.BuildChroms();
			this.BuildTable();
			this.BuildComments();
			this.BuildResult();


			this.__WriteFinalizationDataBlock();
		}

		// записываем данные в нижний блок
		protected void __WriteFinalizationDataBlock()
		{
			this.WriteLineBreak( "<p>" );
			// Takes the analyst from the first check chromatogram, so CheckChroms must contain at
			// least one entry.
			this.WriteLineBreak( "Оператор: ___________________ ", this.RFentaNixGradCheck.CheckChroms[0].Analyst );
		}

		protected void BuildResult()
		{
			// The wording depends on whether a single chromatogram was checked or a set intended
			// for building a calibration.
			string okStr = this.RFentaNixGradCheck.IsSingleChomatogram ? "Градуировка приемлема" : "Результат контроля градуировки удовлетворяет требованиям нормативов. Хроматограммы подходят для построения градуировки";
			string errStr = this.RFentaNixGradCheck.IsSingleChomatogram ? Red( "Градуировка не приемлема" ) : Red( "Результат контроля градуировки не удовлетворяет требованиям нормативов. Хроматограммы не подходят для построения градуировки" );
      
			this.Write( "<strong>Вывод: </strong>" );
			if ( this.RFentaNixGradCheck.Result )
				this.WriteLine( okStr );
			else
			{
				this.WriteLineBreak( errStr );
				this.WriteLineBreak( "<strong>Причина: </strong>" );
				// A failed check also lists its reasons as full sentences, with fromCalc left
				// false so each sentence starts with its code.
				this.WriteLineBreak( ToString( this.RFentaNixGradCheck.ResultRemarks, true ) );
			}
		}

		protected void BuildChroms()
		{
			this.WriteLineBreak( "<strong>Градуировочные хроматограммы:</strong>" );
			foreach ( var injection in this.RFentaNixGradCheck.GradChroms )
				this.WriteLineBreak( injection.ToStringFull() );

			this.WriteLineBreak();
		}

		protected void BuildCaption()
		{
			this.WriteLine( "<h3><center>" );
			// Writes the laboratory name through WriteLineBreakChecked, and the protocol number
			// line only when a number is set.
			this.WriteLineBreakChecked( 0, this.Options.LaboratoryName, "<br>" );
			if ( !string.IsNullOrEmpty( this.Options.ProtocolNumber ) )
				this.WriteLineBreak( "Протокол №", this.Options.ProtocolNumber );
			this.WriteLineBreak( "Протокол градуировки по Р Газпром 5.9-2010" );
			this.WriteLineBreak( "</center></h3>" );
		}

		/// <summary>
		/// Записываем таблицу
		/// </summary>
		protected void BuildTable()
		{
			this.WriteTableHeader( "Результат контроля градуировки" );
      
			// The comment column is added only if at least one component has a non-empty Info. The
			// loop stops at the first one it finds.
			bool needComment = false;
			foreach ( var component in this.RFentaNixGradCheck.CheckComponents )
			{
				if ( !component.Info.IsClear )
				{
					needComment = true;
					break;
				}
			}
      
			// Attribute objects follow the title they apply to. The header has 6 columns, or 7
			// with the comment column.
			var args = new List<object>() {
				"Компонент", Attr.Make.Width( 200 ),
				"Состав ГСО", Attr.Make.Width( 300 ),
				"Кол-во изм.", "Кср", "Отн. расхождение, %", "Норматив отн. расхождения, %" };
			if ( needComment )
				args.Add( "Коментарии" );
			this.WriteTableHeaderRow( args );

			// Merges every component's Info into one set. After the rows, it is written as one
			// full-text row that explains the short codes shown in the comment cells.
			Remark<RFentaNixGradCheckComponentInfo> ri = new Remark<RFentaNixGradCheckComponentInfo>();
			foreach ( var component in this.RFentaNixGradCheck.CheckComponents )
			{
				ri += component.Info;
				this.WriteTableComponent( component, needComment );
			}

			string remarkStr = ToString( ri, true );
			if ( !string.IsNullOrEmpty( remarkStr ) )
			{
				this.WriteTableDataRow(
					remarkStr, Attr.Make.Colspan( 7 )
					);
			}
			this.WriteTableFooter();
		}

		/// <summary>
		/// Блок комментариев
		/// </summary>
		protected void BuildComments()
		{
			if ( this.RFentaNixGradCheck.Remarks.IsClear )
				return;

			this.WriteLineBreak( "<strong>Замечания:</strong>" );
			this.WriteLineBreak( this.ToString( this.RFentaNixGradCheck.Remarks ) );
		}

		/// <summary>
		/// Formats each reference concentration as "value ± uncertainty", or as the value alone
		/// when the uncertainty is NaN. It sorts the strings and skips neighbours that are equal,
		/// so duplicates collapse. For example, "1.5 ± 0.1", "1.0", "1.5 ± 0.1" becomes "1.0", "1.5
		/// ± 0.1". The order is string order, not numeric order.
		/// </summary>
		protected List<string> GetGroupConcentration( RFentaNixGradCheckComponent component )
		{
			int count = component.Components.Count;
			string[] array = new string[count];
			int j = 0;
			foreach ( var concentration in component.Components )
			{
				array[j++] = double.IsNaN( concentration.Uncertainty ) ? ToString( concentration.ConcentrationPredefined ) : string.Format( "{0} ± {1}", ToString( concentration.ConcentrationPredefined ), ToString( concentration.Uncertainty ) );
			}
			Array.Sort( array );

			List<string> list = new List<string>();
			string temp = string.Empty;
			for ( int i = 0; i < count; i++ )
			{
				if ( array[i] == temp )
					continue;
				temp = array[i];
				list.Add( array[i] );
			}

			return list;
		}

		/// <summary>
		/// Adds the cell value and, when the component spans two or more rows, a Rowspan attribute
		/// right after it, so the cell covers all of that component's concentration rows.
		/// </summary>
		protected void AddToArgs( List<object> args, object value, int countRow )
		{
			if ( countRow < 2 )
			{
				args.Add( value );
				return;
			}
      
			args.Add( value );
			args.Add( Attr.Make.Rowspan( countRow ) );
		}

		/// <summary>
		/// Запись данных в таблицу
		/// </summary>
		protected void WriteTableComponent( RFentaNixGradCheckComponent component, bool needComment )
		{
			var conc = this.GetGroupConcentration( component );
			// The number of rows equals the number of distinct concentrations. conc[0] below
			// requires at least one.
			int countRow = conc.Count;

			var args = new List<object>();
      
			this.AddToArgs( args, component.Name, countRow );
			// The concentration cell gets no rowspan because each concentration occupies its own
			// row.
			args.Add( this.ToRight( conc[0] ) );
			this.AddToArgs( args, this.ToRight( ToString( component.Count ) ), countRow );
			this.AddToArgs( args, this.ToRight( ToString( component.Kmid, 0 ) ), countRow );
			this.AddToArgs( args, this.ToRight( ToString( component.Rk, 2 ) ), countRow );
			// The Red attribute directly follows the divergence cell, so only that cell is
			// highlighted when it exceeds the norm.
			if ( component.IsRkAboveNorm )
				args.Add( Attr.Make.Red() );
			this.AddToArgs( args, this.ToRight( ToString( component.RkNorm, 2 ) ), countRow );
			if ( needComment )
				this.AddToArgs( args, this.ToRight( ToString( component.Info ) ), countRow );
			
			this.WriteTableDataRow( args );
			// The remaining concentrations are written as one-cell rows that fill the
			// concentration column under the merged cells. With 3 concentrations, the first row is
			// full and two single-cell rows follow.
			if ( countRow > 1 )
				for ( int i = 1; i < conc.Count; i++ )
				{
					this.WriteTableDataRow( this.ToRight( conc[i] ) );
				}
		}

		/// <summary>
		/// Заполняем блок SetupData
		/// </summary>
		protected void BuildSetupData()
		{
			this.WriteLineBreak( "<p><strong>Параметры расчёта:</strong>" );
			// Shows only the file name of the reference data set, or the standard label when no
			// path is set.
			this.WriteLineBreak( "Набор справочных данных: ", string.IsNullOrEmpty( this.Options.ReferenceSetPath ) ? "Стандартный" : Path.GetFileName( this.Options.ReferenceSetPath ) );
			this.WriteLineBreak( "Единицы концентрации: мол.%" );
      
			this.WriteLineBreak( "<p><strong>Комментарии:</strong>" );
			this.WriteLineBreak( "Программа: Природный газ ", this.SetupData.ProgramVersion );
			this.WriteLineBreak( "Проект: ", this.Options.RecentProjectPath );
			this.WriteLineBreak( $"Дата выполнения расчета: {DateTime.Now}" );
			this.WriteLineBreak();
			this.WriteLinks();
		}

		/// <summary>
		/// Writes only the links and comments that are set. Checklist paths are split on ';', and
		/// only files that exist on disk are kept. Their heading appears only if at least one path
		/// remains.
		/// </summary>
		private void WriteLinks()
		{
			if ( !string.IsNullOrEmpty( this.Options.StabilityReportPath ) )
			{
				this.WriteLineBreak( $"Отчёт контроля стабильности: {this.Options.StabilityReportPath}" );
			}
			if ( !string.IsNullOrEmpty( this.Options.TraceabilityReportPath ) )
			{
				this.WriteLineBreak( $"Отчёт прослеживаемости ЭС: {this.Options.TraceabilityReportPath}" );
			}
			if ( !string.IsNullOrEmpty( this.Options.GraduationReportPath ) )
			{
				this.WriteLineBreak( $"Отчет периодичности градуировки: {this.Options.GraduationReportPath}" );
			}
			if ( !string.IsNullOrEmpty( this.Options.CalibrationChecklistsPaths ) )
			{
				string[] paths = this.Options.CalibrationChecklistsPaths.Split( ';' );
				paths = Array.FindAll( paths, File.Exists );
				if ( paths.Length > 0 )
				{
					this.WriteLineBreak( "Карты валидации градуировочных зависимостей: " );
					Array.ForEach( paths, p => this.WriteLineBreak( p ) );
				}
			}
			if ( !string.IsNullOrEmpty( this.Options.Comments ) )
			{
				// Turns CRLF line breaks in the comments into HTML <BR> breaks. A lone "\n" is
				// left unchanged.
				this.WriteLineBreak( this.Options.Comments.Replace( "\r\n", "<BR>\r\n" ) );
			}
		}		
	}
}
