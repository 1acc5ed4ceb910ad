using System;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>
    /// The parts of a chromatogram package a reader is asked to load, as a combination of flags
    /// (callers pass a stored combination such as 28687).
    /// </summary>
    [Flags]
    public enum ChromatogramPackageDepth
    {
    }
}
