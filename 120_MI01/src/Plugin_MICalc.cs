/*
 * Registers the MI Г.001-2015 quantitative analysis as a dynamic calculation and drives it in two
 * stages. First a setup dialog runs and the presence of the protection key is checked. Then the
 * start stage reads the settings from the setup result and runs MI_Calc over the used injections.
 * It can also recompute properties through ExecuteISO6976, once from a combined calculation and
 * once with each injection calculated alone. Both stages' results are handed to a web report and
 * an XML report.
 */
namespace MI_01 {
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using CommonPlugin;

    using MI_01.Calc;
    using MI_01.Calc.Calculation;
    using MI_01.Calc.GradCheck;

    using Rennodex.Auxiliary.Mathematic;
    using Rennodex.IO.ProjectAccess;
    using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
    using Rennodex.NaturalGas.Calculations;
    using Rennodex.NaturalGas.UI.Forms;

    /// <summary>
    ///     Класс плагина - расчёта МИ
    /// </summary>
    public sealed class Plugin_MICalc : IDynamicCalculation {
        #region Constructor

        public Plugin_MICalc() {
            // The description carries the settings type and its presenter type, which tie
            // MI_Settings to this plugin.
            Description =
                new CalculationDescription(
                    "МИ № Г.001-2015 Количественный анализ",
                    "МИ № Г.001-2015 Количественный анализ",
                    "MI",
                    Properties.Resources.MI,
                    13, 1,
                    null,
                    typeof(MI_Settings),
                    typeof(MI_Settings_SettingsPresenter));
        }

        #endregion

        #region Implementation of IDynamicCalculation

        public CalculationDescription Description { get; private set; }

        /// Настройка расчета результатов хроматографического анализа в соответствии с настроенными методом, 
        /// методикой и параметрами оборудования, заданными в диалоговом окне, 
        /// которое показывается из этого метода 
        public bool SetupCalculation(CalculationSetupData sdta) {
            CalculationSetupDialog cSetup = new CalculationSetupDialog(sdta, Description);
            // Cancelling the dialog returns false before the protection key is checked.
            if (cSetup.ShowDialog(sdta.MainForm) != DialogResult.OK) {
                return false;
            }
            // A missing key only produces a warning and still returns true, so StartCalculation is
            // reached. That method then skips all calculation and reporting while the key is
            // inactive.
            if (!sdta.ProtectionDevice.IsActive()) {
                MessageShowDialog.Show(
                    sdta.MainForm,
                    "Ключ аппаратной защиты не обнаружен",
                    "Без ключа защиты выполнение расчета невозможно. Сейчас будет сформирован демонстрационный отчет. Для выполнения реальных расчетов необходим перезапуск программы с установленным ключом аппаратной защиты.",
                    null);
            }
            return true;
        }

        /// Начало выполнения расчета результатов хроматографического анализа 
        /// в соответствии с настроенными методом, методикой и параметрами оборудования
        public bool StartCalculation(CalculationSetupData sdta) {
            // The flag set here is cleared only at the end of the protected branch, after both
            // reports are built.
            AuxMath.IsPoint = true;
            CalculationData calcData = sdta.SetupResult;
            MI_Settings settings = calcData.Options as MI_Settings;


            //  Ведем расчет, только если есть защита
            if (sdta.ProtectionDevice.IsActive()) {
                // Перечитываем справочники
                MICommon.MIDic.Update(settings.ReferenceSetPath);

                // Рассчитать
                MI_Calc calc = new MI_Calc(sdta);
                // Only the used injections are averaged, and the full list is passed alongside.
                calc.Calc(calcData.InjectionsUsed, calcData.InjectionsFull);

                //  Для параметров в соответствии с ИСО - пересчитываем

                // Вычисление Iso взависимости от настроек - совместно или по одному
                MI_Calc forceCalcBySpecial = calc;
                // These stay null when the recalculation is disabled or throws, and the reports
                // receive them as they are.
                Calculation31369 iso6976 = null;
                Calculation31369 iso6976BySingle = null;
                Exception calcIsoEx = null;
                if (settings.DoCalcIso6976) {
                    try {
                        // The copy with group summation turned off feeds both recalculations, so
                        // the original settings are left unchanged.
                        MI_Settings localSettingsIso = new MI_Settings(settings);
                        localSettingsIso.DoGroupSummation = false;


                        // Если групповая сумма Gi3 - то пересчитываем без учета Gi3
                        if (settings.DoGroupSummation) {
                            // When group summation is on, the main result is computed again
                            // without it. Otherwise the main calc itself is reused.
                            forceCalcBySpecial = new MI_Calc(localSettingsIso);
                            forceCalcBySpecial.Calc(calcData.InjectionsUsed, calcData.InjectionsFull);
                        }

                        // Пересчет совместно
                        iso6976 = this.DoCalcIso6976(forceCalcBySpecial);

                        // Пересчет по одному
                        List<MI_Calc> calcsBySingle = new List<MI_Calc>();
                        // Each used injection gets its own MI_Calc. For example, three injections
                        // yield three calcs, later named ISO69761, ISO69762 and ISO69763.
                        foreach (Injection injection in calcData.InjectionsUsed) {
                            MI_Calc localCalc = new MI_Calc(localSettingsIso);
                            localCalc.Calc(new InjectionList { injection }, calcData.InjectionsFull);
                            calcsBySingle.Add(localCalc);
                        }
                        // The original group-summation flag is passed here, while the combined
                        // call above uses the default false.
                        iso6976BySingle = this.DoCalcIso6976(calcsBySingle, settings.DoGroupSummation);
                    }
                    catch (Exception ex) {
                        // Any failure is kept for the web report. If it happens after the combined
                        // result is set, iso6976 stays filled and iso6976BySingle stays null.
                        calcIsoEx = ex;
                    }
                }

                // Отчет
                MI_WebReport report = new MI_WebReport {
                    Calc = calc,
                    Calculation31369 = iso6976,
                    Calculation31369_BySingle = iso6976BySingle,
                    ExceptionCalculation31369 = calcIsoEx
                };
                report.BuildReport(sdta);

                // The XML report gets the same results but not the caught exception.
                MI_XMLReport reportLIDXml = new MI_XMLReport {
                    Calc = calc,
                    Calculation31369 = iso6976,
                    Calculation31369_BySingle = iso6976BySingle
                };
                reportLIDXml.BuildReport(sdta);
                AuxMath.IsPoint = false;
            }
            // Returns true whether or not the key was present.
            return true;
        }

        /// <summary>
        /// Выполнить вычисления по ISO 6976
        /// </summary>
        private Calculation31369 DoCalcIso6976(MI_Calc calc, bool groupComponents = false) {
            MI_Settings settings = calc.Settings;

            // The whole calculation is wrapped as one injection named ISO6976, so the combined
            // result is processed as a single measurement.
            InjectionList iso6976Input =
                new InjectionList {
                        new Injection(new Iso6976InjectionConverter(calc), "ISO6976", false)
                    };
            return MICommon.ExecuteISO6976(settings, iso6976Input, groupComponents);
        }

        /// <summary>
        /// Выполнить вычисления по ISO 6976
        /// </summary>
        private Calculation31369 DoCalcIso6976(IEnumerable<MI_Calc> calcs, bool groupComponents = false) {
            InjectionList iso6976Input = new InjectionList();
            int i = 1;
            MI_Settings settings = null;
            // Settings are copied from the first calc only. An empty sequence leaves them null
            // when passed to ExecuteISO6976.
            foreach (MI_Calc calc in calcs) {
                if (ReferenceEquals(settings, null)) {
                    settings = new MI_Settings(calc.Settings);
                }
                // The post-increment numbers the injections from 1, for example ISO69761 then
                // ISO69762.
                iso6976Input.Add(new Injection(new Iso6976InjectionConverter(calc), "ISO6976" + i++, false));
            }
            return MICommon.ExecuteISO6976(settings, iso6976Input, groupComponents);
        }

        #endregion
    }
}
