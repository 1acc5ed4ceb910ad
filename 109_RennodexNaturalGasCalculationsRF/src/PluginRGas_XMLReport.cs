/*
 * Writes the settings of an RFentaNix calculation into an XML report as three tables: general
 * parameters, ISO 6976 parameters and OST parameters. The base builder's BuildReportBody hook
 * calls AddCommonParameters. Most values come from Options, the settings object supplied by the
 * base class. The check chromatograms and the lookup of the blank chromatogram come from the
 * calculation given to the constructor, so that calculation must be non-null before the body is
 * built.
 */
using System;
using System.Linq;
using Rennodex.Auxiliary.Text;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;
using Rennodex.NaturalGas.Plugins.Utils;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
	internal class PluginRGas_XMLReport : XmlReportBuilderBaseEx<PluginFentaNixSettings>
	{
		/// <summary>
		/// Returns a fixed token that names this kind of report.
		/// </summary>
		protected override string GetReportToken()
		{
			return "NaturalGas2.RFentaNix";
		}

		/// <summary>
		/// The whole report body consists of the common parameter tables.
		/// </summary>
		protected override void BuildReportBody()
		{
			this.AddCommonParameters();
		}

		public RFentaNixCalculation RFentaNixCalculation { get; private set; }
		/// <summary>
		/// Throws if RFentaNixCalculation is null, because it is dereferenced with no check.
		/// </summary>
		public Calculation31369 Calc31369 { get { return this.RFentaNixCalculation.Iso6976; } }
		/// <summary>
		/// Returns null when no blank chromatogram is set in Options, or when that name is not
		/// found among all of the calculation's chromatograms. Otherwise it returns the injection's
		/// full text description. Row 346 writes it as a Nullable column.
		/// </summary>
		protected string ZeroChrom
		{
			get
			{
				if ( string.IsNullOrEmpty( this.Options.ZeroChrom ) )
					return null;
				Injection inj = this.RFentaNixCalculation.AllChroms.Find (this.Options.ZeroChrom);
				if (ReferenceEquals (inj, null))
					return null;
				return inj.ToStringFull();
			}
		}

		/// <summary>
		/// Stores the calculation that the ZeroChrom lookup and the parameter rows read later.
		/// </summary>
		public PluginRGas_XMLReport( RFentaNixCalculation rFentaNixCalculation )
		{
			this.RFentaNixCalculation = rFentaNixCalculation;
		}

		/// <summary>
		/// Запись итоговых расчётов
		/// </summary>
		protected void AddCommonParameters()
		{
			// Each table is opened with SelectTable and closed with FinishTable, and the
			// AddColumnWV calls between them go into that table.
			this.SelectTable( "Параметры" );
			this.AddColumnWV( "Версия программы", this.SetupData.ProgramVersion.ToString() );
			this.AddColumnWV( "Проект", this.Options.RecentProjectPath );
			this.AddColumnWV( "Дата", DateTime.Now );
			this.AddColumnWV( "Номер протокола", this.Options.ProtocolNumber, TypeColumn.Nullable );
			this.AddColumnWV( "Дата отбора пробы", this.Options.SamplingDate );
			this.AddColumnWV( "Точка отбора пробы", this.Options.SamplingPlace );
			// Joins the sample identifiers of all check chromatograms with "; ", so two cylinders
			// give "A; B".
			this.AddColumnWV( "Идентификация баллона", this.RFentaNixCalculation.CheckChroms.Format( "; ", a => a.Sample ) );
			this.AddColumnWV( "Лаборатория", this.Options.LaboratoryName, TypeColumn.Nullable );
			// First() throws InvalidOperationException when there are no check chromatograms, so
			// at least one is required.
			this.AddColumnWV( "Оператор", this.RFentaNixCalculation.CheckChroms.First().Analyst, TypeColumn.Nullable );
			this.AddColumnWV( "Отчет контроля стабильности", this.Options.StabilityReportPath, TypeColumn.Nullable );
			this.AddColumnWV( "Отчет прослеживаемости ЭС", this.Options.TraceabilityReportPath, TypeColumn.Nullable );
			this.AddColumnWV( "Отчет периодичности градуировки", this.Options.GraduationReportPath, TypeColumn.Nullable );
			this.AddColumnWV( "Карты градуировочных зависимостей", this.Options.CalibrationChecklistsPaths, TypeColumn.Nullable );
			this.AddColumnWV( "Комментарии", this.Options.Comments, TypeColumn.Nullable );
			this.AddColumnWV( "Округление", this.Options.ReportRoundLength  );
			this.AddColumnWV( "Суммировать компоненты по группам", this.Options.DoGroupSummation );
			// Any air correction mode other than None is reported only as "yes", and the specific
			// mode is not written.
			this.AddColumnWV( "Режим коррекции по воздуху", ( this.Options.AirCorrectionMode == AirCorrectMode.None ) ? "нет коррекции" : "да" );
			this.AddColumnWV( "Выполнить расчёт ИСО6976 (ГОСТ31369)", this.Options.DoCalcIso6976 );
			this.AddColumnWV( "Расчитать соотношение сигнал/шум", this.Options.DoCalcSignalNoise );
			this.AddColumnWV( "Хроматограмма холостого анализа", this.ZeroChrom, TypeColumn.Nullable );
			this.AddColumnWV( "Расчитать разрешение соседних пиков", this.Options.DoCalcResolution );
			this.FinishTable();

			this.SelectTable( "Параметры ИСО6976" );
			// Temperature tokens are written as text through the type converter, not as raw enum
			// values.
			this.AddColumnWV( "Температура сгорания", TemperatureTokenTypeConverter.ToString( this.Options.TemperatureTokenBurn ) );
			this.AddColumnWV( "Температура измерения", TemperatureTokenTypeConverter.ToString( this.Options.TemperatureTokenMeasure ) );
			this.FinishTable();

			this.SelectTable( "Параметры ОСТ" );
			this.AddColumnWV( "Температура измерения", TemperatureTokenTypeConverter.ToString( this.Options.TemperatureTokenMeasureOst ) );
			this.AddColumnWV( "Расчёт C3+высшие", this.Options.DoCalcC3Hi );
			this.AddColumnWV( "Расчёт C5+высшие", this.Options.DoCalcC5Hi );
			this.FinishTable();
		}
	}
}
