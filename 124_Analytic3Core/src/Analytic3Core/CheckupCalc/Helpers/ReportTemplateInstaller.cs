/*
 * Writes a report template byte array into the shared templates folder, creating the folder when
 * needed and replacing any existing file of the same name. After writing, the file's last-write
 * time is set to the last-write time of this assembly's file. Install catches any I/O error and
 * returns null whether the write succeeded or not.
 */
using System;
using System.IO;
using System.Reflection;

namespace Analytic3Core.CheckupCalc.Helpers
{
    internal static class ReportTemplateInstaller
    {
        private static readonly string TemplateFolderPath = Rennodex.Chromatogram.Model.Helpers.Analytic3DataPath.Templates;

        public static Action Install(string fileName, byte[] template)
        {
            try
            {
                if (!Directory.Exists(TemplateFolderPath))
                {
                    Directory.CreateDirectory(TemplateFolderPath);
                }

                var templatePath = Path.Combine(TemplateFolderPath, fileName);

                var oldFile = File.Exists(templatePath);

                WriteTemplate(templatePath, template);
            }
            catch
            {
                return null;
            }

            return null;
        }

        private static DateTime GetAssemblyTime()
        {
            var assembly = Assembly.GetAssembly(typeof(ReportTemplateInstaller));
            return new FileInfo(assembly.Location).LastWriteTime;
        }

        private static void WriteTemplate(string templatePath, byte[] template)
        {
            // FileMode.Create truncates an existing file, so a shorter template leaves no trailing
            // bytes from the old one.
            using (var stream = new FileStream(templatePath, FileMode.Create, FileAccess.ReadWrite))
            {
                stream.Write(template, 0, template.Length);
            }

            new FileInfo(templatePath).LastWriteTime = GetAssemblyTime();
        }
    }
}
