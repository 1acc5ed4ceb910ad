/*
 * Declares an observable list of LASMode and two small holders that each keep one string Value,
 * used by LASMode for its speed and reagent vial option lists.
 */
using System.Collections.ObjectModel;

namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager.LASData
{
    public class LASModes : ObservableCollection<LASMode>
    {
    }

    public class ModeSpeed
    {
        public ModeSpeed(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }

    public class ReagentVialIndexes
    {
        public ReagentVialIndexes(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }
}
