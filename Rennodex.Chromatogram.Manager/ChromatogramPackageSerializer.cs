using System.IO;
using Rennodex.Analytic3;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Chromatogram.Manager
{
    /// <summary>
    /// Reads a chromatogram package from a chromatogram file. The package is stored in the data
    /// system's binary package format (BinPackage: the ".fhrx" file beside the chromatogram file),
    /// which holds the whole package, so every depth reads all of it.
    /// </summary>
    public static class ChromatogramPackageSerializer
    {
        public static ChromatogramPackage Deserialize(string fileName, ChromatogramPackageDepth depth)
        {
            var packageFile = BinPackage.GetFastFileName(fileName);
            if (!File.Exists(packageFile))
            {
                throw new FileNotFoundException("Chromatogram package not found", packageFile);
            }

            var package = BinPackage.LoadPackageEx(fileName);
            if (package == null)
            {
                throw new InvalidDataException("Chromatogram package can't be read: " + packageFile);
            }

            return package;
        }
    }
}
