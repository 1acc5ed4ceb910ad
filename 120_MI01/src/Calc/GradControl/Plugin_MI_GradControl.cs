/*
 * Registers the calibration control as a calculation. The description names it and ties it to its
 * settings and presenter types, SetupCalculation runs the setup dialog, and StartCalculation
 * computes the results and builds the web and XML reports.
 */
using Rennodex.NaturalGas.Calculations;

using System.Windows.Forms;
using Rennodex.NaturalGas.UI.Forms;

namespace MI_01.Calc.GradControl
{
    public sealed class Plugin_MI_GradControl : IDynamicCalculation
    {
        public CalculationDescription Description { get; private set; }

        public Plugin_MI_GradControl()
        {
            Description = new CalculationDescription(
                "Контроль градуировочной характеристики по МИ № Г.001-2015",
                "МИ № Г.001-2015 Контроль градуировки",
                "MI_GC",
                Properties.Resources.MI_GradControl,
                12,
                1,
                null,
                typeof(MI_GradControl_Settings),
                typeof(MI_GradControl_Settings_SettingsPresenter)
                );
        }

        public bool SetupCalculation(CalculationSetupData sdta)
        {
            CalculationSetupDialog dialog = new CalculationSetupDialog(sdta, Description);
            if (dialog.ShowDialog(sdta.MainForm) != DialogResult.OK)
                return false;

            // A missing protection key only shows a message here; setup still returns true.
            if (!sdta.ProtectionDevice.IsActive())
            {
                MessageShowDialog.Show(sdta.MainForm, "Ключ аппаратной защиты не обнаружен", "Без ключа защиты выполнение расчета невозможно. Сейчас будет сформирован демонстрационный отчет. Для выполнения реальных расчетов необходим перезапуск программы с установленным ключом аппаратной защиты.");
            };
            return true;
        }

        public bool StartCalculation(CalculationSetupData sdta)
        {
            CalculationData cdata = sdta.SetupResult;
            MI_GradControl_Settings cset = cdata.Options as MI_GradControl_Settings;

			// Without an active key, StartCalculation returns true before any calculation is run
			// or any report is made.
			if (!sdta.ProtectionDevice.IsActive())
				return true;

			// The shared dictionary must be refreshed from the chosen reference set before
			// MI_GradControl is built, because each grad-check component reads its entry from
			// MICommon.MIDic.
			MICommon.MIDic.Update(cset.ReferenceSetPath);

			var mi = new MI_GradControl(sdta);
			mi.Calc();

			var report = new MI_GradControl_WebReport() { GradControl = mi };

			report.BuildReport(sdta);

			// Both reports read the same calculated instance.
			var xmlReport = new MI_GradControl_XMLReport { GradControl = mi };
			xmlReport.BuildReport(sdta);

            return true;
        }

    }
}
