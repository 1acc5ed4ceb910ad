using System;
using System.Collections.Generic;
using System.IO;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;
using Rennodex.Converter.CommonTypes;

namespace Rennodex.Converter.ChromatogramOpener
{
    public static class ChromatogramOpener
    {
        /// <summary>
        /// The packages of the chromatograms (paths in the project's folder, or full paths), in their order. A
        /// chromatogram that can't be read is left out, or stops the reading with its exception when throwOnError;
        /// with mainOnly each package keeps only its main chromatogram. progress is told after each chromatogram.
        /// </summary>
        public static List<T> GetChromatograms<T>(string projectPath, List<string> chromatograms, bool throwOnError, bool mainOnly, ProgressEventHandler progress) where T : ChromatogramPackage
        {
            var packages = new List<T>();
            var position = 0;
            foreach (var chromatogram in chromatograms)
            {
                try
                {
                    var package = ChromatogramPackageSerializer.Deserialize(Path.Combine(projectPath ?? "", chromatogram), (ChromatogramPackageDepth)28687);
                    if (mainOnly) package.Chromatograms.Clear();
                    packages.Add((T)package);
                }
                catch (Exception)
                {
                    if (throwOnError) throw;
                }
                position++;
                if (progress != null) progress(position);
            }
            return packages;
        }
    }
}
