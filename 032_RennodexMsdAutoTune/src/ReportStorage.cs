/*
 * Finds report templates and the YAML reports saved for each instrument serial. A template is read
 * from a ReportTemplates folder beside the assembly. If it is missing, the built-in resource is
 * written there and its text returned. Reports live in the data root's Reports/MSD/<serial>
 * folder, and their names join the report name, the serial and a timestamp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Rennodex.Msd.AutoTune
{
    public static class ReportStorage
    {
        public const string Test = "Test";
        public const string Tune = "Tune";
        public const string YamlFileExtension = ".yml";

        #region Privates

        private static string ReadTemplate(string name, string contents)
        {
            var templatePath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? throw new InvalidOperationException(),
                "ReportTemplates");
            var path = Path.Combine(templatePath, name + ".xaml");
            // A template file on disk takes the place of the built-in contents, so edited
            // templates win.
            if (File.Exists(path)) return File.ReadAllText(path);

            // Errors while writing are ignored, and the built-in text is still returned.
            try
            {
                if (!Directory.Exists(templatePath)) Directory.CreateDirectory(templatePath);
                File.WriteAllText(path, contents);
            }
            catch
            {
            }

            return contents;
        }

        #endregion

        #region Properties

        public static string TestTemplateContents =>
            ReadTemplate(Test, AutoTune.Properties.Resources.TestReportTemplate);

        public static string TuneTemplateContents =>
            ReadTemplate(Tune, AutoTune.Properties.Resources.TuneReportTemplate);

        #endregion

        #region Methods

        public static string GetReportsPath(string serialId, string name = "")
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                // A name adds a subfolder named with "s" added, so "Tune" gives ".../Tunes".
                // GenerateReportPath, GetNames and Load pass no name, so they use the serial's
                // folder itself.
                return Path.Combine(Communication.Helpers.Analytic3DataPath.Reports, "MSD", serialId, name + "s");
            }
            return Path.Combine(Communication.Helpers.Analytic3DataPath.Reports, "MSD", serialId);
        }

        public static string GenerateReportPath(string serialId, string name)
        {
            var path = GetReportsPath(serialId);
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            var stamp = DateTime.Now;
            // If a report with this timestamp already exists, the stamp moves forward one second
            // and the name is built again. This repeats until a free name is found.
            while (true)
            {
                var result = Path.Combine(path, name + " " + serialId + " " + Communication.Helpers.Timestamp.Create(stamp) + YamlFileExtension);
                if (!File.Exists(result)) return result;
                stamp = stamp.AddSeconds(1);
            }
        }

        public static IEnumerable<string> GetNames(string serialId)
        {
            // Names are ordered with the Timestamp comparer instead of alphabetically. A missing
            // folder makes EnumerateFiles throw DirectoryNotFoundException.
            return Directory.EnumerateFiles(GetReportsPath(serialId), "*" + YamlFileExtension)
                .Select(Path.GetFileNameWithoutExtension).OrderBy(v => v,
                    new Communication.Helpers.Timestamp());
        }

        public static string Load(string serialId, string name)
        {
            return File.ReadAllText(Path.Combine(GetReportsPath(serialId), name + YamlFileExtension));
        }

        #endregion
    }
}
