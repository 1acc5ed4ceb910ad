using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Analytic31.Combine.Base
{
    /// <summary>How the data system prepares the peaks of a combined calculation.</summary>
    public static class DataPreparation
    {
        /// <summary>Individual components (isomers) are summed into their groups (hexanes, heptanes...).</summary>
        public static bool IsSumByGroups { get; set; }

        /// <summary>The peaks of all channels of the chromatograms, each wrapped with its chromatogram and detector.</summary>
        public static List<PeakWrapper> GetAllPeaks(IEnumerable<Chromatogram.Model.Chromatogram> chromatograms, CombineSettings settings)
        {
            return chromatograms
                .SelectMany(c => c.Channels.SelectMany(ch => ch.Peaks.Select(p => new PeakWrapper(c, ch, p))))
                .ToList();
        }
    }
}
