/*
 * Plugs the GOST R 53367 sulfur-compound calculation into the host through IDynamicCalculation.
 * SetupCalculation takes an interactive dialog path or an unattended batch path, depending on
 * whether BatchOptions is present. The batch path fills SetupResult with the chosen injections,
 * options and report paths. StartCalculation then reads SetupResult, loads channel data and, with
 * an active protection device, builds the check report.
 */
using System;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.IO;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.UI.Forms;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public sealed class PluginGost_Р53367 : IDynamicCalculation
    {
        public CalculationDescription Description { get; private set; }

        public PluginGost_Р53367()
        {
            // Registers Gost_P53367_Settings and Gost_P53367_SettingsPresenter as the settings and
            // presenter types, with the icon taken from the assembly resources.
            Description = new CalculationDescription("Определение серосодержащих компонентов по ГОСТ Р 53367", "Определение серосодержащих компонентов по ГОСТ Р 53367",
                "GOSTР53367", global::GOST_P_53367_2009.Properties.Resources.g53367, 6, 1, null, typeof(Gost_P53367_Settings), typeof(Gost_P53367_SettingsPresenter));
        }
        
        /// <summary>
        /// Batch mode is recognised only by BatchOptions being non-null.
        /// </summary>
        public bool SetupCalculation(CalculationSetupData sdta)
        {
            if (ReferenceEquals(sdta.BatchOptions, null))
            {
                return SetupCalculationInteractive(sdta);
            }
            else
            {
                return SetupCalculationAutonomic(sdta);
            }
        }

        /// <summary>
        /// Unattended setup driven by BatchOptions. Each missing or unmatched input throws an
        /// Exception with a message instead of returning false. On success it fills SetupResult and
        /// returns true.
        /// </summary>
        private bool SetupCalculationAutonomic(CalculationSetupData sdata)
        {
            var presets = sdata.PresetProvider.GetPresets<Gost_P53367_Settings>(sdata);
            // Without a preset name it uses the first stored preset, or new default settings when
            // none exist. With a name, string.Equals needs an exact, case-sensitive match, and no
            // match gives null.
            Gost_P53367_Settings options = string.IsNullOrEmpty(sdata.BatchOptions.PresetName) ?
                (presets.Count > 0 ? presets[0] : new Gost_P53367_Settings(sdata)) :
                presets.Find(p => { return string.Equals(p.PresetName, sdata.BatchOptions.PresetName); });
            if (ReferenceEquals(options, null))
            {
                throw new Exception(string.Format("Требуемый набор настроек расчета '{0}' не обнаружен.", sdata.BatchOptions.PresetName));
            }
            // The project path always comes from the batch options, replacing whatever the preset
            // held.
            options.RecentProjectPath = sdata.BatchOptions.ProjectPath;
            if (ReferenceEquals(options.RecentProjectPath, null))
            {
                throw new Exception("Не задан проект с хроматографическими данными.");
            }
            sdata.ProjectAccessManager.Connect(options.RecentProjectPath);
            var injections = sdata.ProjectAccessManager.Provider.GetInjections();
            // Injections are filtered by the description filter when one is set, then sorted by
            // ascending InjectionTime so the range taken below is chronological.
            var selinj = (Description.Filter == null) ? injections : injections.Select(Description.Filter);
            selinj.Sort((Injection a, Injection b) => { return a.InjectionTime.CompareTo(b.InjectionTime); });
            if (string.IsNullOrEmpty(sdata.BatchOptions.InjectionIdentifier))
            {
                throw new Exception("Не указан идентификатор базовой хроматограммы");
            }
            var startinj = selinj.Find(sdata.BatchOptions.InjectionIdentifier);
            if (ReferenceEquals(startinj, null))
            {
                throw new Exception(string.Format("Не найдена базовая хроматограмма, идентификатор: '{0}'.", sdata.BatchOptions.InjectionIdentifier));
            }
            // The number taken from the base injection is the batch InjectionCount if positive,
            // else Description.Count if positive, else 1; InjectionCount 0 with Description.Count
            // 3 takes three injections.
            selinj = selinj.GetRange(startinj, sdata.BatchOptions.InjectionCount > 0 ? sdata.BatchOptions.InjectionCount : Description.Count > 0 ? Description.Count : 1);
            sdata.SetupResult = new CalculationData()
            {
                InjectionsFull = injections,
                InjectionsUsed = selinj,
                Options = options,
                ReportPathWeb = ReportPathBuilder.BuildPathWeb(sdata, options.ReportPathTemplate),
                ReportPathXml = ReportPathBuilder.BuildPathXml(sdata, options.ReportPathTemplate)
            };
            return true;
        }

        /// <summary>
        /// Returns false only when the dialog is not confirmed with OK. A missing protection key
        /// only triggers a warning that a demonstration report will be made, and setup still
        /// succeeds.
        /// </summary>
        private bool SetupCalculationInteractive(CalculationSetupData csdata)
        {
            var setupDialog = new CalculationSetupDialog(csdata, Description);
            if (setupDialog.ShowDialog(csdata.MainForm) != System.Windows.Forms.DialogResult.OK)
                return false;
            if (!csdata.ProtectionDevice.IsActive())
            {
                MessageShowDialog.Show(csdata.MainForm, @"Ключ аппаратной защиты не обнаружен", @"Без ключа защиты выполнение расчета невозможно. Сейчас будет сформирован демонстрационный отчет. Для выполнения реальных расчетов необходим перезапуск программы с установленным ключом аппаратной защиты.", null);
            }
            return true;
        }

        public bool StartCalculation(CalculationSetupData sdta)
        {
            string message;
            // Checks the plugin DLL signature through SignOperations.CheckOneDll before any data
            // is touched, passing its message to AlgorithmException.Assert.
            AlgorithmException.Assert(SignOperations.CheckOneDll("Calculation.GOST_P_53367_2009.dll", out message), message);
            var calculationData = sdta.SetupResult;
            var injections = new InjectionList(calculationData.InjectionsUsed);
            var options = calculationData.Options as Gost_P53367_Settings;
            // If options are not Gost_P53367_Settings, the method returns false after the
            // assertion.
            AlgorithmException.Assert(!ReferenceEquals(options, null), "Настройки не найдены");
            if (ReferenceEquals(options, null))
                return false;
            // The zero chromatogram named by ZeroChrom is looked up in the full injection list
            // and, when found, added to the injections whose channels are loaded.
            var foundInjection = calculationData.InjectionsFull.Find(options.ZeroChrom);
            if (!ReferenceEquals(foundInjection, null))
            {
                injections.Add(foundInjection);
            }
            sdta.ProjectAccessManager.Provider.LoadChannels(injections);
            // Without an active protection device no report is built here, but the method still
            // returns true. With one, the reference data are reloaded from ReferenceSetPath before
            // CheckP53367 is built over the used and full injection lists.
            if (sdta.ProtectionDevice.IsActive())
            {
                GOST_P_53367_2009.Update(options.ReferenceSetPath);
                var builder = new WebReportBuilderCheckP53367
                {
                    Check = new CheckP53367(calculationData.InjectionsUsed, calculationData.InjectionsFull, options)
                };
                builder.BuildReport(sdta);
            }
            return true;
        }
    }
}
