/*
 * Reads three texts by key on every access, using Properties.Resources.Culture, so each text
 * follows any culture change made before the read.
 */
namespace Analytic3Core
{
    /// <summary>Texts the settings and the sensitivity calculation read from the assembly's resources (Properties/Resources).</summary>
    internal static class Resources
    {
        /// <summary>
        /// The key equals the property name; keep the two in step when renaming.
        /// </summary>
        public static string SensitivityCalculation_Error_No_Noise_Chromatogram
        {
            get { return Properties.Resources.ResourceManager.GetString("SensitivityCalculation_Error_No_Noise_Chromatogram", Properties.Resources.Culture); }
        }

        public static string SensitivityCalculation_Error_Peak_Out_Of_Noise_Chromatogram
        {
            get { return Properties.Resources.ResourceManager.GetString("SensitivityCalculation_Error_Peak_Out_Of_Noise_Chromatogram", Properties.Resources.Culture); }
        }

        public static string CalcCalibrationChromatograms
        {
            get { return Properties.Resources.ResourceManager.GetString("CalcCalibrationChromatograms", Properties.Resources.Culture); }
        }
    }
}
