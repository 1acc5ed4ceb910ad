/*
 * Connects the graduation check to the calculation host: it describes the calculation, prepares a
 * CalculationData through a dialog or from batch options, and then runs GradCheck_P53367 and a web
 * report. In batch mode, setup resolves a settings preset, opens the project, orders injections by
 * time and picks the used injections starting at a base injection. StartCalculation expects
 * exactly one used injection and passes the full list alongside it. Setup must run first, since
 * StartCalculation reads only sdta.SetupResult.
 */
using System;
using System.Linq;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.IO;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.UI.Forms;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public sealed class PluginGost_Р53367_GradCheck : IDynamicCalculation
    {
        public CalculationDescription Description { get; private set; }

        /// <summary> Конструктор.
        /// </summary>
        public PluginGost_Р53367_GradCheck()
        {
            // The settings type given here is the type StartCalculation later casts Options back
            // to.
            Description = new CalculationDescription("Контроль градуировки по ГОСТ Р 53367",
                "Контроль градуировки по ГОСТ Р 53367",
                 "Р53367",
                 global::GOST_P_53367_2009.Properties.Resources.gr53367,
                 7, 1, null, typeof(Gost_P53367_GradCheck_Settings), typeof(Gost_P53367_GradCheck_SettingsPresenter));
        }
        #region Реализация интерфейса ICalculation

        /// <summary> Задание настроек расчета данных испытаний
        /// </summary>
        /// <param name="sdta">Исходные данные для задания настроек</param>
        /// <returns></returns>
        public bool SetupCalculation(CalculationSetupData sdta)
        {
            // Missing batch options mean an interactive run through a setup dialog; otherwise
            // setup runs without user input.
            if (sdta.BatchOptions == null)
                return SetupCalculationInteractive(sdta);
            return SetupCalculationAutonomic(sdta);
        }

        private bool SetupCalculationAutonomic(CalculationSetupData sdata)
        {
            var settingsList = sdata.PresetProvider.GetPresets<Gost_P53367_GradCheck_Settings>
                (new object[] { sdata });
            // With no preset name, the first stored preset is used, or new default settings when
            // there are none. A named preset must exist, or the method throws.
            var settings = string.IsNullOrEmpty(sdata.BatchOptions.PresetName)
                ? (settingsList.Count > 0 ? settingsList[0] : new Gost_P53367_GradCheck_Settings(sdata))
                : settingsList.Find(p => string.Equals(p.PresetName, sdata.BatchOptions.PresetName));
            if (settings == null)
            {
                throw new Exception(
                    string.Format("Требуемый набор настроек расчета '{0}' не обнаружен.", sdata.BatchOptions.PresetName));
            }

            // The assignment stores the batch project path in the settings before the null check,
            // so a null path throws after RecentProjectPath has been overwritten.
            if ((settings.RecentProjectPath = sdata.BatchOptions.ProjectPath) == null)
                throw new Exception("Не задан проект с хроматографическими данными.");

            var pam = sdata.ProjectAccessManager;
            pam.Connect(settings.RecentProjectPath);

            // здесь указываем LC, которые вошли в расчёт
            var injectionsFull = pam.Provider.GetInjections();
            // The description's filter, when set, narrows the injections. Sorting by InjectionTime
            // happens before the range is taken, so the range follows time order.
            InjectionList injectionsUsed = (Description.Filter == null
                                                ? injectionsFull
                                                : injectionsFull.Select(Description.Filter));
            injectionsUsed.Sort((a, b) => a.InjectionTime.CompareTo(b.InjectionTime));

            if (string.IsNullOrEmpty(sdata.BatchOptions.InjectionIdentifier))
                throw new Exception("Не указан идентификатор базовой хроматограммы");
            Injection baseInjection = injectionsUsed.Find(sdata.BatchOptions.InjectionIdentifier);
            if (baseInjection == null)
                throw new Exception(
                    string.Format("Не найдена базовая хроматограмма, идентификатор: '{0}'.",
                        sdata.BatchOptions.InjectionIdentifier));
            // The count passed to GetRange with the base injection is the batch InjectionCount
            // when positive, else Description.Count when positive, else 1.
            injectionsUsed = injectionsUsed.GetRange(baseInjection,
                                                     sdata.BatchOptions.InjectionCount > 0
                                                         ? sdata.BatchOptions.InjectionCount
                                                         : (Description.Count > 0 ? Description.Count : 1));

            sdata.SetupResult = new CalculationData() // результаты выполнения считаем заданными успешно
            {
                InjectionsFull = injectionsFull,
                InjectionsUsed = injectionsUsed,
                Options = settings,
                ReportPathWeb = ReportPathBuilder.BuildPathWeb(sdata, settings.ReportPathTemplate),
                ReportPathXml = ReportPathBuilder.BuildPathXml(sdata, settings.ReportPathTemplate)
            };

            return true;
        }

        private bool SetupCalculationInteractive(CalculationSetupData csdata)
        {
            var form = new CalculationSetupDialog(csdata, Description);
            if (form.ShowDialog(csdata.MainForm) != System.Windows.Forms.DialogResult.OK)
                return false; // отказ пользопвателя - прерывание задачи расчета

            // Without an active protection device, setup still succeeds after a notice;
            // StartCalculation then skips the check and the report and returns true.
            if (!csdata.ProtectionDevice.IsActive())
                MessageShowDialog.Show(csdata.MainForm, "Ключ аппаратной защиты не обнаружен",
                        "Без ключа защиты выполнение расчета невозможно. Сейчас будет сформирован демонстрационный отчет. Для выполнения реальных расчетов необходим перезапуск программы с установленным ключом аппаратной защиты.");
            return true;
        }

        /// <summary> Запуск расчета Р 53367 для контроля градуировки
        /// </summary>
        /// <param name="sdta">Исходные данные для выполнения</param>
        /// <returns></returns>
        public bool StartCalculation(CalculationSetupData sdta)
        {
            string msgErr;
            // проверка на подлинность загруженных DLL
            AlgorithmException.Assert(SignOperations.CheckOneDll("Calculation.GOST_P_53367_2009.dll", out msgErr), msgErr);

            CalculationData gc = sdta.SetupResult;

            // A missing or different settings type makes the as-cast yield null.
            var opt = gc.Options as Gost_P53367_GradCheck_Settings;

            // каждая ошибка в параметрах этой ошибкой и обозначается
            AlgorithmException.Assert(!object.ReferenceEquals(opt, null), "Настройки не найдены");

            if (object.ReferenceEquals(opt, null))
                return false;


            if (sdta.ProtectionDevice.IsActive())
            {
                // обновляем данные для расчета ГОСТ Р
                GOST_P_53367_2009.Update(opt.ReferenceSetPath);

                // Exactly one used injection is required: it is the reference injection, and
                // InjectionsFull supplies the graduation injections it refers to.
                if (gc.InjectionsUsed.Count != 1)
                    throw new AlgorithmException("В проверке градуировки должна участвовать ровно одна инжекция");

                var injection = gc.InjectionsUsed[0];

                // The constructor performs the whole check, so the report builder receives
                // finished results.
                var checker = new GradCheck_P53367(injection, gc.InjectionsFull, opt);

                //создаем отчет
                var rb = new WebReportBuilder_GradCheckP53367 {GradCheck = checker};
                rb.BuildReport(sdta);
            }
            return true;
        }
        #endregion
    }
}
