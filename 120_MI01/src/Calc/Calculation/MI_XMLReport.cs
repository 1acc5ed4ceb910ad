/*
 * Turns the results of an MI calculation into an XML report made of named tables. BuildReportBody
 * fixes the order of the sections: common parameters with the calculation chromatograms, then the
 * calibration check, calibration control, normalized composition and accuracy control, and last
 * the ISO 6976 property tables. Every table follows the same cycle from the base builder:
 * SelectTable, then columns, then rows or caption/value pairs, then FinishTable. A new section
 * must finish its table before selecting the next one. The three public properties are assigned
 * before building; Calc is read without null checks, while the two Calculation31369 results are
 * optional.
 */
#region Using Directives

using System;
using System.IO;

using Rennodex.Auxiliary.Text;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;
using Rennodex.NaturalGas.IO.Reporting;

#endregion

namespace MI_01.Calc.Calculation
{
    public class MI_XMLReport : XmlReportBuilderBaseEx<MI_Settings>
    {
        /// <summary>
        /// Source of chromatograms, calibration results and per-component values for most sections,
        /// so it must be set before BuildReportBody runs; only the ISO 6976 section never touches
        /// it, and accuracy control reads it only when that check is enabled.
        /// </summary>
        public MI_Calc             Calc            { get; set; }
        /// <summary>
        /// Main ISO 6976 result; it supplies the gas property values, the component amounts and the
        /// options shown in the property tables.
        /// </summary>
        public Calculation31369    Calculation31369       { get; set; }
        /// <summary>
        /// Second ISO 6976 result, used only for its Convergence and UncertaintyCalc; if either
        /// this or Calculation31369 is null, the whole ISO 6976 section is left out.
        /// </summary>
        public Calculation31369    Calculation31369_BySingle { get; set; }

        #region Build

        /// <summary>
        /// Constant token handed to the base builder; it does not depend on settings or on any
        /// calculation result.
        /// </summary>
        protected override string GetReportToken()
        {
            return "NaturalGas2.MI_XMLReport";
        }

        /// <summary>
        /// Sections appear in the report in call order, so reordering these calls reorders the
        /// report; AddCommonParameters also writes the calculation chromatograms right after its
        /// parameters table.
        /// </summary>
        protected override void BuildReportBody()
        {
            AddCommonParameters();
            AddGradCheck();
            AddGradControl();
            AddNormilizeTable();
            AddAccuracyControlTable();
            AddIso6976(Calculation31369, Calculation31369_BySingle);
        }

        /// <summary>
        /// Merges two results: property values, component amounts and options come from the main
        /// calculation, while convergence and uncertainty come from the BySingle one.
        /// </summary>
        private void AddIso6976(Calculation31369 calculation31369, Calculation31369 calculation31369_BySingle)
        {
            // A missing result skips all four ISO 6976 tables instead of writing a partial
            // section.
            if (ReferenceEquals(calculation31369, null) || ReferenceEquals(calculation31369_BySingle, null))
            {
                return;
            }
            AddIso6976(calculation31369.GasProps, 
                       calculation31369_BySingle.Convergence, 
                       calculation31369_BySingle.UncertaintyCalc, calculation31369.GasParts,
                       calculation31369.Options);
        }

        /// <summary>
        /// Writes four tables in turn: reference conditions, component concentrations, general gas
        /// properties, then ideal-gas and real-gas values. convergence and uncert may be null, in
        /// which case their cells become NaN; gasProps, gasParts and options are dereferenced
        /// directly and must be present.
        /// </summary>
        private void AddIso6976(GasProperties gasProps, 
                                GasConvergence convergence,
                                Calculation31369Uncert uncert,
                                PartsCalc gasParts,
                                CalculationOptions options)
        {

            this.SelectTable("Параметры расчета физико-химических показателей по ИСО 6976");
            this.AddColumnWV("Температура сгорания:", Reference.TemperatureBurn);
            this.AddColumnWV("Температура измерения:", Reference.TemperatureMeasure);
            this.AddColumnWV("Давление измерения:", Reference.PressureMeasure);
            // A null or empty ReferenceSetPath is reported as the standard set; otherwise only the
            // file name is shown, so a path ending in \data\set1.xml appears as set1.xml.
            this.AddColumnWV("Набор справочных данных:", string.IsNullOrEmpty(options.ReferenceSetPath) ? "Стандартный" : Path.GetFileName(options.ReferenceSetPath));
            this.FinishTable();


            this.SelectTable("Концентрации компонентов");
            this.AddColumn("Название", typeof(String), TypeColumn.TextLeft);
            this.AddColumn("Мол. %", typeof(Double));
            this.AddColumn("Объем. %", typeof(Double));
            this.AddColumn("Масс. %", typeof(Double));
            // One row per component, in the order gasParts.Components yields them, with molar,
            // volume and mass percentages side by side.
            foreach (PartsCalc.Component part in gasParts.Components)
            {
                this.AddRow(
                    new object[]
					        {
					            ((ComponentBase)part).Name,
					            part.AmountMolar,
                                part.AmountVolume,
					            part.AmountMass
					        });
            }
            this.FinishTable();

            GasProperties        props      = gasProps;
            GasConvergence convergConsts = convergence;
            Calculation31369Uncert Uncert  = uncert;
	        // The flag is held false here, so every unit label below takes the kJ and MJ branch.
	        bool energy_use_kka = false; // Применение единицы измерения ккал вместо кДж/кВт*ч
            this.SelectTable("Физико-химические показатели газа");
	        // All three property tables share these six columns; AddRowEx fills the fifth, the
	        // relative percentage, by itself, so each call passes only the name and four numbers.
	        this.AddColumn("Параметр", typeof(String));
            this.AddColumn("Значение",                                typeof(Double));
            this.AddColumn("Сходимость, прям. выч., абс. ед.",                 typeof(Double));
            this.AddColumn("Неопред. (прил. N) абс. ед.",                 typeof(Double));
            this.AddColumn("Неопред. (прил. N) отн.%",                 typeof(Double));
            this.AddColumn("Неопред. (прил. M), абс. ед.",              typeof(Double));

	        // Rows without an annex M figure pass NaN for the last column; in this table only the
	        // two molar calorific values carry a quota from the uncertainty result.
	        AddRowEx("Молярная масса, г/моль",             props.MolarMass,                              convergConsts == null ? double.NaN : convergConsts.CMolarMass,                             Uncert == null ? double.NaN : Uncert.UMolarMass,                              double.NaN);
            AddRowEx("Фактор сжимаемости",          props.CompressFactor,                         convergConsts == null ? double.NaN : convergConsts.CCompressFactor,                        Uncert == null ? double.NaN : Uncert.UCompressFactor,                         double.NaN);
            AddRowEx("Молярная теплота сгорания высшая, " + (energy_use_kka ? "ккал/моль" : "кДж/моль"),  props.CalorificMolarSuperior,     convergConsts == null ? double.NaN : convergConsts.CQMolarSuperior,      Uncert == null ? double.NaN : Uncert.UQMolarSuperior,      Uncert == null ? double.NaN : Uncert.UQMolarSuperiorQuota);
            AddRowEx("Молярная теплота сгорания низшая, " + (energy_use_kka ? "ккал/моль" : "кДж/моль"), props.CalorificMolarInferior,      convergConsts == null ? double.NaN : convergConsts.CQMolarInferior,       Uncert == null ? double.NaN : Uncert.UQMolarInferior,       Uncert == null ? double.NaN : Uncert.UQMolarInferiorQuota);
            AddRowEx("Массовая теплота сгорания<br>высшая, " + (energy_use_kka ? "ккал/кг" : "МДж/кг"),    props.CalorificMassSuperior,      convergConsts == null ? double.NaN : convergConsts.CQMassSuperior,       Uncert == null ? double.NaN : Uncert.UQMassSuperior,          double.NaN);
            AddRowEx("Массовая теплота сгорания<br>низшая, " + (energy_use_kka ? "ккал/кг" : "МДж/кг"),   props.CalorificMassInferior,       convergConsts == null ? double.NaN : convergConsts.CQMassInferior,    Uncert == null ? double.NaN : Uncert.UQMassInferior,        double.NaN);

            this.FinishTable();


            this.SelectTable("Идеальный газ");
            this.AddColumn("Параметр", typeof(String));
            this.AddColumn("Значение",                                typeof(Double));
            this.AddColumn("Сходимость, прям. выч., абс. ед.",                 typeof(Double));
            this.AddColumn("Неопред. (прил. N) абс. ед.",                 typeof(Double));
            this.AddColumn("Неопред. (прил. N) отн.%",                 typeof(Double));
            this.AddColumn("Неопред. (прил. M), абс. ед.",              typeof(Double));

            // Here the two volume calorific values and the absolute density carry annex M quotas,
            // while relative density and the Wobbe index get NaN.
            AddRowEx("Объемная теплота сгорания высшая, " + (energy_use_kka ? "ккал/м³" : "МДж/м³"), props.CalorificVolumeIdealSuperior, convergConsts == null ? double.NaN : convergConsts.CQVolumeIdealSuperior, Uncert == null ? double.NaN : Uncert.UQVolumeIdealSuperior, Uncert == null ? double.NaN : Uncert.UQVolumeSuperiorQuota);
            AddRowEx("Объемная теплота сгорания<br>низшая, " + (energy_use_kka ? "ккал/м³" : "МДж/м³"),   props.CalorificVolumeIdealInferior, convergConsts == null ? double.NaN : convergConsts.CQVolumeIdealInferior, Uncert == null ? double.NaN : Uncert.UQVolumeIdealInferior, Uncert == null ? double.NaN : Uncert.UQVolumeInferiorQuota);
            AddRowEx("Плотность относительная",                        props.RelativeDensityIdeal,               convergConsts == null ? double.NaN : convergConsts.CRelativeDensityIdeal,          Uncert == null ? double.NaN : Uncert.URelativeDensityIdeal,         double.NaN);
            AddRowEx("Плотность, кг/м³",                        props.AbsoluteDensityIdeal,                   convergConsts == null ? double.NaN : convergConsts.CAbsoluteDensityIdeal,          Uncert == null ? double.NaN : Uncert.UAbsoluteDensityIdeal,         Uncert == null ? double.NaN : Uncert.UAbsoluteDensityQuota);
            AddRowEx("Число Воббе, " + (energy_use_kka ? "ккал/м³" : "МДж/м³"),                      props.WobbeIndexIdeal,                        convergConsts == null ? double.NaN : convergConsts.CWobbeIndexIdeal,               Uncert == null ? double.NaN : Uncert.UWobbeIndexIdeal,              double.NaN );

            this.FinishTable();


            // Uses the same column layout and the same quota pattern as the ideal-gas table,
            // filled from the real-gas members of the same three sources.
            SelectTable("Реальный газ");
            this.AddColumn("Параметр", typeof(String));
            this.AddColumn("Значение",                                    typeof(Double));
            this.AddColumn("Сходимость, прям. выч., абс. ед.",                       typeof(Double));
            this.AddColumn("Неопред. (прил. N) абс. ед.",                       typeof(Double));
            this.AddColumn("Неопред. (прил. N) отн.%",                       typeof(Double));
            this.AddColumn("Неопред. (прил. M), абс. ед.",                    typeof(Double));

            AddRowEx("Объемная теплота сгорания<br>высшая, " + (energy_use_kka ? "ккал/м³" : "МДж/м³"), props.CalorificVolumeRealSuperior, convergConsts == null ? double.NaN : convergConsts.CQVolumeRealSuperior, Uncert == null ? double.NaN : Uncert.UQVolumeRealSuperior, Uncert == null ? double.NaN : Uncert.UQVolumeSuperiorRealQuota);
            AddRowEx("Объемная теплота сгорания<br>низшая, " + (energy_use_kka ? "ккал/м³" : "МДж/м³"),   props.CalorificVolumeRealInferior, convergConsts == null ? double.NaN : convergConsts.CQVolumeRealInferior, Uncert == null ? double.NaN : Uncert.UQVolumeRealInferior, Uncert == null ? double.NaN : Uncert.UQVolumeInferiorRealQuota);
            AddRowEx("Плотность относительная",                             props.RelativeDensityReal,               convergConsts == null ? double.NaN : convergConsts.CRelativeDensityReal,          Uncert == null ? double.NaN : Uncert.URelativeDensityReal,               double.NaN);
            AddRowEx("Плотность, кг/м³",                             props.AbsoluteDensityReal,                   convergConsts == null ? double.NaN : convergConsts.CAbsoluteDensityReal,          Uncert == null ? double.NaN : Uncert.UAbsoluteDensityReal,          Uncert == null ? double.NaN : Uncert.UAbsoluteDensityRealQuota);
            AddRowEx("Число Воббе, " + (energy_use_kka ? "ккал/м³" : "МДж/м³"),                           props.WobbeIndexReal,                        convergConsts == null ? double.NaN : convergConsts.CWobbeIndexReal,               Uncert == null ? double.NaN : Uncert.UWobbeIndexReal,              double.NaN );

            this.FinishTable();

        }

        /// <summary>
        /// Derives the relative column as 100 * uncert / value: value 37.8 with uncert 0.05 gives
        /// about 0.132 %. A NaN uncertainty yields NaN, and a zero value yields an infinite or NaN
        /// result under double arithmetic instead of an exception; delta and quncert pass through
        /// unchanged.
        /// </summary>
        private void AddRowEx(string pname, double value, double delta, double uncert, double quncert)
        {
            AddRow(pname, 
                   value,
                   delta,
                   uncert,
                   100 * uncert / value,
                   quncert);
        }

        /// <summary>
        /// The header is always written, so with accuracy control switched off the table still
        /// appears, only with no rows.
        /// </summary>
        private void AddAccuracyControlTable()
        {
            SelectTable("Контроль точности");

            this.AddColumn("Название",                     typeof(String), TypeColumn.TextLeft);
            this.AddColumn("Измеренная концентрация контрольного образца, мол. %",     typeof(Double));
            this.AddColumn("Заданная концентрация контрольного образца, мол. %",     typeof(Double));
            this.AddColumn("Отклонение,мол.%",        typeof(Double));
            this.AddColumn("Норматив,мол.%",           typeof(Double));
            this.AddColumn("Комментарии",          typeof(String), TypeColumn.Small);

            // The early exit still calls FinishTable, keeping it paired with the SelectTable
            // above.
            if (!Options.DoControlAccuracy)
            {
                this.FinishTable();
                return;
            }

            // Components whose ConcentrationPredefined is NaN are skipped; the rest show the
            // normalized measured value, the predefined value, DeltaX and UndefinesAbs as the
            // norm.
            foreach (MI_CalcComponent mc in Calc.Components)
            {
                if (!double.IsNaN(mc.ConcentrationPredefined))
                {
                    this.AddRow(mc.Name,
                                mc.XNorm,
                                mc.ConcentrationPredefined,
                                mc.DeltaX,
                                mc.UndefinesAbs,
                                Helper.ConvertToString(mc.AccuracyRemarks));
                }
            }
            this.FinishTable();
        }

        /// <summary>
        /// Lists every component of Calc without filtering, pairing molar and volume fractions with
        /// their absolute and relative expanded uncertainties and the normalization remarks
        /// converted to text.
        /// </summary>
        private void AddNormilizeTable()
        {
            this.SelectTable("Нормализованный состав газа, оценка неопределенности");

            this.AddColumn("Название",                     typeof(String), TypeColumn.TextLeft);
            this.AddColumn("Молярная доля, %",         typeof(Double));
            this.AddColumn("Расширенная неопрелённость Абс. мол.%",        typeof(Double));
            this.AddColumn("Расширенная неопрелённость Отн.%",        typeof(Double));
            this.AddColumn("Объёмная доля, %",         typeof(Double));
            this.AddColumn("Расширенная объёмная неопрелённость Абс. об.%",        typeof(Double));
            this.AddColumn("Расширенная объёмная неопрелённость Отн.%",        typeof(Double));
            this.AddColumn("Комментарии",          typeof(String), TypeColumn.Small);

            foreach (MI_CalcComponent mc in Calc.Components)
            {
                this.AddRow(mc.Name,
                            mc.XNorm,
                            mc.UndefinesAbs,
                            mc.UndefinesRel,
                            mc.XVolume,
                            mc.UndefinesVolumeAbs,
                            mc.UndefinesVolumeRel,
                            Helper.ConvertToString(mc.NormalizeRemarks));
            }
            this.FinishTable();
        }

        /// <summary>
        /// When IsGradControlComplited is false, the two result fields are written as false without
        /// reading gc, so gc only has to be meaningful after a completed control; the control
        /// chromatograms are written in either case.
        /// </summary>
        private void AddGradControl()
        {
            MI_01.Calc.GradControl.MI_GradControl gc = Calc.GradControl;

            SelectTable("Котроль градуировки");

            AddColumnWV("Выполнен?",                Calc.IsGradControlComplited);
            AddColumnWV("Разные расчётные группы?", Calc.IsGradControlComplited ? gc.IsDifferentCalGroup : false);
            AddColumnWV("Результат контроля",       Calc.IsGradControlComplited ? gc.IsGradControlOk      : false);

            FinishTable();

            WriteChroms("Хроматограммы для контроля градуировочной характеристики", Calc.GradControlChromatograms);
        }

        /// <summary>
        /// Writes the calibration chromatograms first, then a short table with the uncalibrated
        /// components and the overall verdict.
        /// </summary>
        private void AddGradCheck()
        {
            WriteChroms("Граудировочные хроматограммы", Calc.GradChroms);

            SelectTable("Проверка градуировки");
            // Names of the uncalibrated components are joined with "; ", so components named A and
            // B give "A; B".
            AddColumnWV("Отсутсвует градуировка",  Calc.GradEmptyComponents.
                                                       Format("; ", 
                                                              (Injection.Component a) => a.Name), 
                                                 TypeColumn.TextLeft);
            AddColumnWV("Градуировка приемлема?",  Calc.IsGradOk);
            FinishTable();
        }

        /// <summary>
        /// Header table of run settings and related report paths, followed by the chromatograms
        /// used in the calculation.
        /// </summary>
        protected void AddCommonParameters()
        {
            SelectTable("Параметры");
            AddColumnWV("Версия программы", SetupData.ProgramVersion.ToString());
            AddColumnWV("Проект", Options.RecentProjectPath);
            // This is the time the report is built; the sampling date comes separately from
            // Options.SamplingDate.
            AddColumnWV("Дата", DateTime.Now);
            AddColumnWV("Номер протокола", Options.ProtocolNumber, TypeColumn.Small);
            AddColumnWV("Дата отбора пробы", Options.SamplingDate);
            AddColumnWV("Точка отбора пробы", Options.SamplingPlace);
            AddColumnWV("Лаборатория", Options.LaboratoryName, TypeColumn.Small);
            AddColumnWV("Отчет контроля стабильности", Options.StabilityReportPath, TypeColumn.Small);
            AddColumnWV("Отчет прослеживаемости ЭС", Options.TraceabilityReportPath, TypeColumn.Small);
            AddColumnWV("Отчет периодичности градуировки", Options.GraduationReportPath, TypeColumn.Small);
            AddColumnWV("Карты градуировочных зависимостей", Options.CalibrationChecklistsPaths, TypeColumn.Small);
            AddColumnWV("Комментарии", Options.Comments, TypeColumn.Small);
            AddColumnWV("Округление", Options.ReportRoundLength);
            // Goes through Helper.ReferenceSetPathToString, while the ISO 6976 table formats
            // Calculation31369.Options.ReferenceSetPath on its own, so the two captions can
            // differ.
            AddColumnWV("Набор справочных данных", Helper.ReferenceSetPathToString(Options.ReferenceSetPath));
            AddColumnWV("Выполнить контроль точности", Options.DoControlAccuracy);
            AddColumnWV("Группировать компоненты", Options.DoGroupSummation);
            AddColumnWV("Коррекция по воздуху", Helper.ConvertToString(Options.AirCorrectionMode));
            FinishTable();
            
            WriteChroms("Расчётные хроматограммы", Calc.InjectionUsed);
        }


        #endregion
    }
}
