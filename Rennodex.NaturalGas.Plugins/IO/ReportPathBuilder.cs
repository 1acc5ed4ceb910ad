using System;
using System.IO;
using Rennodex.NaturalGas.Calculations;

namespace Rennodex.NaturalGas.IO
{
    /// <summary>
    /// Where a calculation writes its HTML and XML reports: the settings' template, where "{0}" takes
    /// the calculation time; with no template, "Report_{time}" beside the project.
    /// </summary>
    public static class ReportPathBuilder
    {
        public static string BuildPathWeb(CalculationSetupData sdata, string template)
        {
            return Path.ChangeExtension(BuildPath(sdata, template), ".html");
        }

        public static string BuildPathXml(CalculationSetupData sdata, string template)
        {
            return Path.ChangeExtension(BuildPath(sdata, template), ".xml");
        }

        private static string BuildPath(CalculationSetupData sdata, string template)
        {
            string time = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            if (!string.IsNullOrEmpty(template))
                return string.Format(template, time);
            string project = sdata.ProjectAccessManager.ProjectPath;
            string dir = string.IsNullOrEmpty(project) ? Path.GetTempPath() : Path.GetDirectoryName(Path.GetFullPath(project));
            return Path.Combine(dir, "Report_" + time);
        }
    }
}
