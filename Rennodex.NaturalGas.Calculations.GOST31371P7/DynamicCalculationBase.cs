/*
 * Runs a calculation in two calls, which the host makes in order. SetupCalculation either shows
 * the dialog or, in batch mode, fills sdta.SetupResult. StartCalculation reads that result, so a
 * successful setup must come first. Batch setup picks a preset, connects to the project, filters
 * the injections and sorts them by time, then takes a run that begins at the given injection.
 * StartCalculation initializes the reference data, converts the injections to analyses,
 * calculates, and writes the HTML and XML reports.
 */
using System;
using System.Windows.Forms;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7.IO.Reporting;
using Rennodex.NaturalGas.IO;
using Rennodex.NaturalGas.UI.Forms;

namespace Rennodex.NaturalGas.Calculations.GOST31371P7
{
    /// <summary>
    /// A GOST 31371.7-family calculation as the host runs it: set up in the dialog, or in batch
    /// mode from a stored preset of the description's options type; then the GOST 31369
    /// calculation over the used injections and its HTML and XML reports.
    /// </summary>
    public abstract class DynamicCalculationBase : IDynamicCalculation
    {
        public CalculationDescription Description { get; protected set; }

        public virtual bool SetupCalculation(CalculationSetupData sdta)
        {
            if (sdta.BatchOptions == null)
            {
                var dialog = new CalculationSetupDialog(sdta, Description);
                // Returns true only when the user confirms with OK.
                return dialog.ShowDialog(sdta.MainForm) == DialogResult.OK;
            }

            // Only presets whose exact runtime type is the description's options type count.
            // Subclasses of that type are left out.
            var presets = sdta.PresetProvider.GetPresets<CalculationPreset71P7>(sdta)
                .FindAll(p => p.GetType() == Description.OptionsType);
            // With no preset name, the first matching preset is used, or a new default when none
            // is stored. With a name, the match is exact and case-sensitive, and no match gives
            // null.
            CalculationPreset71P7 options = string.IsNullOrEmpty(sdta.BatchOptions.PresetName)
                ? (presets.Count > 0 ? presets[0] : (CalculationPreset71P7)Activator.CreateInstance(Description.OptionsType, sdta))
                : presets.Find(p => string.Equals(p.PresetName, sdta.BatchOptions.PresetName));
            if (options == null)
                throw new Exception(string.Format("Требуемый набор настроек расчета '{0}' не обнаружен.", sdta.BatchOptions.PresetName));
            // The batch project path overrides the path stored in the preset. A null path is
            // rejected just below.
            options.RecentProjectPath = sdta.BatchOptions.ProjectPath;
            if (options.RecentProjectPath == null)
                throw new Exception("Не задан проект с хроматографическими данными.");
            sdta.ProjectAccessManager.Connect(options.RecentProjectPath);
            InjectionList injections = sdta.ProjectAccessManager.Provider.GetInjections();
            // Only the selected list is filtered. The unfiltered list is kept as InjectionsFull.
            InjectionList selected = Description.Filter == null ? new InjectionList(injections) : injections.Select(Description.Filter);
            selected.Sort((a, b) => a.InjectionTime.CompareTo(b.InjectionTime));
            // The start injection is looked up in the filtered list, so an injection the filter
            // rejects is reported as not found.
            Injection start = selected.Find(sdta.BatchOptions.InjectionIdentifier);
            if (start == null)
                throw new Exception(string.Format("Не найдена базовая хроматограмма, идентификатор: '{0}'.", sdta.BatchOptions.InjectionIdentifier));
            // A positive batch count wins; otherwise the description's Count is used, with at
            // least 1. For example, a count of 5 starting at the third of 6 selected injections
            // gives 4, because GetRange stops at the end of the list.
            int count = sdta.BatchOptions.InjectionCount > 0 ? sdta.BatchOptions.InjectionCount : Math.Max(Description.Count, 1);
            sdta.SetupResult = new CalculationData
            {
                InjectionsFull = injections,
                InjectionsUsed = selected.GetRange(start, count),
                Options = options,
                ReportPathWeb = ReportPathBuilder.BuildPathWeb(sdta, null),
                ReportPathXml = ReportPathBuilder.BuildPathXml(sdta, null),
            };
            return true;
        }

        public virtual bool StartCalculation(CalculationSetupData sdta)
        {
            var options = (CalculationPreset71P7)sdta.SetupResult.Options;
            // Reference is set from this preset before calculating. The web report later prints
            // Reference's temperatures and pressure.
            Reference.Initialize(options);
            var calculation = new Calculation31369(true, options, AnalyseConverter.ToAnalyseList(sdta.SetupResult.InjectionsUsed));
            calculation.Calculate();
            // Both reports use the same calculation. The HTML report is written first, so an
            // exception there stops the XML report.
            new WebReportBuilderCalc31369 { Calc31369 = calculation }.BuildReport(sdta);
            new XmlReportBuilderCalc31369 { Calc31369 = calculation }.BuildReport(sdta);
            return true;
        }
    }
}
