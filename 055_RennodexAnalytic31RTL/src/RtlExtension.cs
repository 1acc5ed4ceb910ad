/*
 * Loads the chromatograms picked by the settings' groups and bundles them into one package, which
 * becomes both the calculation result and the report result. The constructor creates the settings
 * and registers this assembly's resources with Enums before any calculation runs.
 */
using System.Collections.Generic;
using Rennodex.Analytic31.Calculation;
using Rennodex.Analytic31.Calculation.Classes;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Analytic31.DataProcess;
using Rennodex.Analytic31.RTL.Properties;
using Rennodex.Chromatogram.Model;
using Rennodex.Controls;
using Rennodex.Controls.Common;

namespace Rennodex.Analytic31.RTL
{
    public class RtlExtension : DefaultCalculation
    {
        public const string RtlExtensionId = "Rennodex.Analytic31.RTL";

        public RtlExtension()
        {
            Settings = new RtlSettings();
            Enums.AddResourceManager(Resources.ResourceManager);
        }

        public RtlSettings Settings { get; private set; }

        public override string Id => RtlExtensionId;

        public override string Name => Resources.RtlExtensionName;

        public override string Icon
        {
            get { return Resources.ExtensionIcon; }
        }

        public override BaseSettings GetSettings()
        {
            return Settings;
        }

        public override void Calculate(CalculationObject param)
        {
            // The report result is cleared first, so a load that throws leaves no stale report
            // from an earlier run.
            ReportResult = null;
            var chromatogramInfo = LoadChromatograms(param, Settings.GroupsInfo, LoadOptions.None);
            var chromatogramPackage = AddChromatogramToPackage(chromatogramInfo.Chromatograms);

            Result = chromatogramPackage;
            ReportResult = chromatogramPackage;
        }

        /// <summary>
        /// The first chromatogram becomes the package's main Chromatogram and every later one is
        /// added to it; for A, B, C, A is main and B, C are added. Empty input yields a package
        /// with no chromatogram set.
        /// </summary>
        private static ChromatogramPackage AddChromatogramToPackage(IEnumerable<Chromatogram.Model.Chromatogram> chromatograms)
        {
            var result = new ChromatogramPackage();
            var isFirst = true;
            foreach (var chromatogram in chromatograms)
            {
                if (isFirst)
                {
                    result.Chromatogram = chromatogram;
                    isFirst = false;
                }
                else
                {
                    result.AddChromatogram(chromatogram);
                }
            }
            return result;
        }
    }
}
