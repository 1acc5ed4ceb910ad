/*
 * Writes the calibration check results into an XML report. BuildReportBody fixes the order of the
 * tables: parameters with the calculated chromatograms, standard samples, calibration control,
 * coefficient acceptability, then the components lacking calibration and the overall verdict. Each
 * table is opened by SelectTable, given its columns, filled row by row and closed by FinishTable,
 * and the values in each row must follow the column order. GradCheck must be assigned and
 * calculated before the report is built, since every table reads from it.
 */
using Rennodex.NaturalGas.Plugins.Utils;

using Rennodex.IO.ProjectAccess;
using static Rennodex.IO.ProjectAccess.Injection;

namespace MI_01.Calc.GradCheck
{
	public class MI_GradCheck_XMLReport : XmlReportBuilderBaseEx<MI_GradCheck_Settings>
    {
        public MI_GradCheck GradCheck { get; set; }

		protected override string GetReportToken()
        {
            return @"NaturalGas2.MI_GradCheck_XMLReport";
        }

        protected override void BuildReportBody()
        {
			AddCommonParameters(GradCheck.GradChroms);

			AddStandartSamples();
			AddGradControl();
			AddGradPriemlemost();

			AddResult();
		}

		private void AddResult()
		{
			// One row for each component name that has no calibration, followed by a single-value
			// table holding the overall acceptability flag.
			SelectTable("Отсутсвует градуировка");
			AddColumn("Компонент", typeof(string));
			foreach (var component in GradCheck.GradEmptyComponents)
				AddRow(component.Name);
			FinishTable();

			SelectTable("Результат");
			AddColumnWV("Градуировка приемлема?", GradCheck.IsGradOk);
			FinishTable();
		}

		private void AddGradPriemlemost()
		{
			SelectTable("Приемлемость градуировочного коэффициента");
            AddColumn("Компонент", typeof(string));
            AddColumn("Градуировочный коэффициент b", typeof(double));
            AddColumn("Конц-я по паспорту", typeof(double));
            AddColumn("Расчётная конц-я", typeof(double));
            AddColumn("Точность, отн.%", typeof(double));
            AddColumn("Норматив точности, отн.%", typeof(double));
            AddColumn("Комментарии", typeof(string));

			foreach (var component in GradCheck.Components)
			{
				// Unlike the other tables, this one lists only components whose dictionary entry
				// is a true MI component. Each remaining component gives one row per concentration
				// level, and every row repeats the component's single coefficient b.
				if (!component.DicComponent.IsTrueMIComponent) continue;

				foreach (var level in component.GradLevels)
					AddRow(component.Name,
						component.b,
						level.Value, level.Xm,
						level.KoeffAccuracy, level.KoeffAccuracyNorm,
						Helper.ConvertToString(level.RemarkKoeff)
						);
			}

			FinishTable();
		}

		private void AddGradControl()
		{
			SelectTable("Контроль градуировки");
            AddColumn("Компонент", typeof(string));
            AddColumn("Конц-я по паспорту", typeof(double));
            AddColumn("Кол-во измер.", typeof(int));
            AddColumn("ОСКО σ, %", typeof(double));
            AddColumn("Норматив ОСКО σ^k, %", typeof(double));
            AddColumn("Комментарии", typeof(string));

			// One row per component and level, comparing the level's relative standard deviation
			// with its norm.
			foreach (var component in GradCheck.Components)
				foreach (var level in component.GradLevels)
					AddRow(component.Name,
						level.Value, level.CountPoints,
						level.SKO, level.SKONorm,
						Helper.ConvertToString(level.Remark)
						);

			FinishTable();
		}

		private void AddStandartSamples()
		{
			SelectTable("Стандартные образцы");
			AddColumn("Компонент", typeof(string));
            AddColumn("Концентрация", typeof(double));
            AddColumn("Абс. неопределённость", typeof(double));
            AddColumn("Норматив абс. неопределённости", typeof(double));
            AddColumn("Отн. неопределённость", typeof(double));
            AddColumn("Норматив отн. неопределённости", typeof(double));
            AddColumn("Комментарии", typeof(string));

			// Three nested loops give one row per uncertainty entry of each level, so a level with
			// no entries adds no row.
			foreach (var component in GradCheck.Components)
				foreach (var level in component.GradLevels)
					foreach (var undefine in level.UndefinesLevels)
						AddRow(component.Name,
							level.Value,
							undefine.Value, undefine.MINormUndefinesAbs,
							undefine.RelValue, undefine.MINormUndefinesRel,
							Helper.ConvertToString(undefine.Remark)
							);

			FinishTable();
		}

        protected void AddCommonParameters(InjectionList chroms)
        {
            // A one-row table in which each AddColumnWV adds a column together with its value; the
            // date is taken when the report is built.
            SelectTable("Параметры");
			AddColumnWV("Версия программы",          SetupData.ProgramVersion.ToString());
            AddColumnWV("Проект",                   Options.RecentProjectPath);
            AddColumnWV("Дата",                     System.DateTime.Now);
            AddColumnWV("Номер протокола",          Options.ProtocolNumber,          TypeColumn.Input);
            AddColumnWV("Дата отбора пробы",        Options.SamplingDate);
            AddColumnWV("Точка отбора пробы",       Options.SamplingPlace);
            AddColumnWV("Лаборатория",              Options.LaboratoryName,          TypeColumn.Input);
            AddColumnWV("Отчет контроля стабильности",       Options.StabilityReportPath,     TypeColumn.Input);
            AddColumnWV("Отчет прослеживаемости ЭС",            Options.TraceabilityReportPath,  TypeColumn.Input);
            AddColumnWV("Отчет периодичности градуировки",  Options.GraduationReportPath,    TypeColumn.Input);
            AddColumnWV("Карты градуировочных зависимостей",        Options.CalibrationChecklistsPaths,     TypeColumn.Input);
            AddColumnWV("Комментарии",              Options.Comments,                TypeColumn.Input);
            AddColumnWV("Округление",               Options.ReportRoundLength);
			AddColumnWV("Набор справочных данных", Helper.ReferenceSetPathToString(Options.ReferenceSetPath));
			FinishTable();

			WriteChroms("Расчётные хроматограммы",chroms);
        }
    }
}
