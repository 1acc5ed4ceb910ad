using System.Collections.Generic;

namespace Rennodex.Analytic31.Calculation.Classes
{
    /// <summary>A group of chromatograms the user picks for a calculation (e.g. calibration, analysis).</summary>
    public class GroupInfo
    {
        /// <summary>The value of the calculation's group enum.</summary>
        public object Key { get; set; }
        public string Name { get; set; }
        public List<string> ChromatogramIds { get; set; } = new List<string>();
    }

    /// <summary>The chromatogram groups of a calculation.</summary>
    public class SelectionInfo
    {
        public List<GroupInfo> GroupsInfo { get; set; } = new List<GroupInfo>();
    }
}

namespace Rennodex.Analytic31.DataProcess
{
    /// <summary>What to load with the chromatograms.</summary>
    [System.Flags]
    public enum LoadOptions
    {
        None = 0
    }

    /// <summary>The chromatograms a calculation loaded.</summary>
    public class ChromatogramsInfo
    {
        public List<Chromatogram.Model.Chromatogram> Chromatograms { get; } = new List<Chromatogram.Model.Chromatogram>();
    }
}
