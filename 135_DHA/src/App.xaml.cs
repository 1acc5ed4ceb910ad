/*
 * Starts the application by setting the registry language, building a one-entry model,
 * initialising the common engine with two process names and a help file, and installing a
 * package-preparation hook. It then shows the main window modally. During setup the app is kept
 * alive under explicit shutdown, and it switches to last-window-close just before the window
 * opens.
 */
using System.Windows;
using Rennodex.Chromatogram.Model;

namespace DHA
{
    public partial class App : Application
    {
        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            Rennodex.Analytic31.CommonClasses.Language.SetupRegLanguage();
            CommonEngineEx.Classes.Common.InitModel(1);
            CommonEngineEx.Classes.Common.Model.Titles = new[] { "" };
            CommonEngineEx.Classes.Common.Model.Ids = new[] { "0" };
            CommonEngineEx.Classes.Common.Model.IdEx = new[] { "DHA" };
            // Under this mode WPF will not end the process when windows close; it is changed below
            // before the main window appears.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            CommonEngineEx.Classes.Common.Init(
                CommonEngine.Properties.Resources.MainWindow_MainWindow_Детальный_углеводородный_анализ_2,
                new[]
                    {
                        "Rennodex.Chromatogram.DHA.Process", 
                        "Rennodex.Chromatogram.SmartReport.Process"
                    }, true, "DHA", "", "");
            CommonEngineEx.Classes.Common.InitHelp("rus_dha.pdf", "DHA");
            CommonEngineEx.Classes.Calc.PreparePackage =
                (ChromatogramPackage pack) =>
                    {
                        // Only chromatograms with the analysis purpose are rewritten, across every
                        // channel and peak.
                        foreach (Chromatogram c in pack.GetChromatograms(ChromatogramPurpose.Analysis, false))
                        {
                            foreach (Channel c2 in c.Channels)
                            {
                                foreach (Peak p in c2.Peaks)
                                {
                                    // Polynomial calibrations with at least two coefficients
                                    // become tabular ones that keep only K[1], so K = {a, b, c}
                                    // gives tabular K = b. Other function types and shorter lists
                                    // are left unchanged.
                                    PolynomialCalibrationFunction f = p.CalibrationFunc as PolynomialCalibrationFunction;
                                    if ((f != null) && (f.K != null) && (f.K.Count > 1))
                                        p.CalibrationFunc = new TabularCalibrationFunction() { K = f.K[1] };
                                }
                            }
                        }
                    };

            try
            {
                // From here on, closing the main window ends the application.
                ShutdownMode = ShutdownMode.OnLastWindowClose;
                var oInstance = new CommonEngineEx.MainWindow();
                oInstance.ShowDialog();
            }
            catch
            {
                System.Threading.Thread.Sleep(0);
            }
        }
    }
}
