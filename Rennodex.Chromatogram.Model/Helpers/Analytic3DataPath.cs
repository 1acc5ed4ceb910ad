/*
 * Builds the paths of the data system's shared folders under the machine-wide common application
 * data folder. Templates sits inside Root, and both are recomputed on every read.
 */
using System;
using System.IO;

namespace Rennodex.Chromatogram.Model.Helpers
{
    /// <summary>Folders of the data system's common data.</summary>
    public static class Analytic3DataPath
    {
        public static string Root
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rennodex", "Analytic3"); }
        }

        /// <summary>Report templates.</summary>
        public static string Templates
        {
            get { return Path.Combine(Root, "Templates"); }
        }
    }
}
