/*
 * Registers the calibration acceptability check as a dynamic calculation. SetupCalculation runs
 * the settings dialog and shows a warning when the protection device is inactive. StartCalculation
 * then, with an active device only, updates MIDic from the chosen reference set, runs MI_GradCheck
 * and builds both the web and the XML report from the same result object.
 */
using System.Windows.Forms;

using Rennodex.NaturalGas.Calculations;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.UI.Forms;

using MI_01.Properties;

namespace MI_01.Calc.GradCheck
{
    public sealed class Plugin_MIGradCheck : IDynamicCalculation
    {
        public CalculationDescription Description { get; private set; }

        public bool SetupCalculation(CalculationSetupData sdta)
        {
            var dlg = new CalculationSetupDialog(sdta, Description);

            if (dlg.ShowDialog(sdta.MainForm) != DialogResult.OK)
            {
                return false;
            }

            // An inactive device only triggers a warning; setup still succeeds.
            if (!sdta.ProtectionDevice.IsActive())
            {
                MessageShowDialog.Show(sdta.MainForm,
                                       "Ключ аппаратной защиты не обнаружен",
                                       "Без ключа защиты выполнение расчета невозможно. Сейчас будет сформирован демонстрационный отчет. Для выполнения реальных расчетов необходим перезапуск программы с установленным ключом аппаратной защиты." );
            }
            return true;
        }

        public bool StartCalculation(CalculationSetupData sdta)
        {
            var data = sdta.SetupResult;

            // options must be an MI_GradCheck_Settings, since its ReferenceSetPath is read without
            // a null check.
            MI_GradCheck_Settings options = data.Options as MI_GradCheck_Settings;
            if (sdta.ProtectionDevice.IsActive())
            {
                MICommon.MIDic.Update(options.ReferenceSetPath);
                var gc = new MI_GradCheck(sdta);
                gc.Calc();

                new MI_GradCheck_WebReport { GradCheck = gc }.BuildReport(sdta);
                new MI_GradCheck_XMLReport { GradCheck = gc }.BuildReport(sdta);
            }
            // Returns true in both branches, so the host sees success even when nothing was
            // calculated here.
            return true;
        }

        public Plugin_MIGradCheck()
        {
            Description = new CalculationDescription(
                "МИ № Г.001-2015 Приемлемость градуировки",
                "МИ № Г.001-2015 Приемлемость градуировки",
                "MIGradCheck",
                Resources.MI_GradCheck,
                11,
                1,
                null,
                typeof(MI_GradCheck_Settings),
                typeof(MI_GradCheck_Settings_Presenter));
        }
    }
}
