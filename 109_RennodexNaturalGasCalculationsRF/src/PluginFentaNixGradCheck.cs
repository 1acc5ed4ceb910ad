/*
 * Plugs a calibration-check calculation into the host: the constructor publishes its description,
 * SetupCalculation runs the settings dialog, and StartCalculation runs the check and builds its
 * web report. The hardware protection device is queried in both steps. Setup only warns when the
 * device is inactive. StartCalculation then skips the dictionary update, the check and the report,
 * but still returns true.
 */
using System.Windows.Forms;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.RFentaNix.Properties;
using Rennodex.NaturalGas.IO;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.UI.Forms;

namespace Rennodex.NaturalGas.Calculations.RFentaNix {

  public sealed class PluginFentaNixGradCheck : IDynamicCalculation {
    #region IDynamicCalculation Members

    public CalculationDescription Description { get; private set; }

    public bool SetupCalculation(CalculationSetupData sdta) {
      var setupForm = new CalculationSetupDialog(sdta, Description);
      if (setupForm.ShowDialog(sdta.MainForm) != DialogResult.OK) {
        return false;
      }

      if (!sdta.ProtectionDevice.IsActive()) {
        MessageShowDialog.Show(sdta.MainForm, "Ключ аппаратной защиты не обнаружен", "Без ключа защиты выполнение расчета невозможно." +
          " Сейчас будет сформирован демонстрационный отчет. Для выполнения реальных расчетов необходим перезапуск программы с установленным ключом аппаратной защиты.");
      }
      return true;
    }

    public bool StartCalculation(CalculationSetupData sdta) {
      string error;
      // The signature check of the named DLL runs first, and its error text goes to
      // AlgorithmException.Assert, before any options are read.
      AlgorithmException.Assert(SignOperations.CheckOneDll("Calculation.R-FentaNix_5_9-2010.dll", out error), error);
      var opts = (PluginFentaNixGradCheckSettings)sdta.SetupResult.Options;
      if (sdta.ProtectionDevice.IsActive()) {
        // The reference dictionary is reloaded from the chosen path before RFentaNixGradCheck is
        // built, because that constructor looks components up in it while grouping.
        RFentaNix.RFentaNixDictionary.Update(opts.ReferenceSetPath);
        var report = new WebReportBuilderRFentaNixGradCheck(new RFentaNixGradCheck(sdta.SetupResult));
        report.BuildReport(sdta);
      }
      return true;
    }

    #endregion

    public PluginFentaNixGradCheck() {
      Description = new CalculationDescription("Контроль градуировки по Р Газпром 5.9", "Контроль градуировки по Р Газпром 5.9"
        , "FentaNix_GradCheck", Resources.FentaNixGradCheck, 9, 1, null, typeof(PluginFentaNixGradCheckSettings), typeof(PluginFentaNixGradCheck_SettingsPresenter));
    }
  }
}
