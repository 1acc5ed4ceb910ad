using System.Collections.Generic;
using System.Linq;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>What the "_1" calculation keeps beside the data of Gost31371_7_2020ext.</summary>
    public partial class Gost31371DataProvider
    {
        /// <summary>Which calibration component each analysed component is quantified by, and the group standards.</summary>
        public Gost31371AnalysedPeakIndividualParameters AnalysedPeakIndividualParameters { get; set; } = new Gost31371AnalysedPeakIndividualParameters();

        /// <summary>Linearity (R²) checks made by CheckLinearity, one per component.</summary>
        public List<Gost31371R2AcceptabilityData> R2AcceptabilityData { get; set; } = new List<Gost31371R2AcceptabilityData>();
    }

    public partial class Gost31371CalibrationMethodV
    {
        /// <summary>Concentration range the equation serves, and its text for the report.</summary>
        public double Min { get; set; }
        public double Max { get; set; }
        public string Range { get; set; }
        public bool IsO2N2Co2 { get; set; }
        /// <summary>Too few calibration levels: the equation is reported but not used.</summary>
        public bool NotEnoughData { get; set; }
    }

    public partial class Gost31371R2AcceptabilityData
    {
        public string Name { get; set; }
        /// <summary>The calibration function has a free term (methane).</summary>
        public bool IsFunctionWithB { get; set; }
        public bool IsLevelsLess5 { get; set; }
        public bool IsLevelsNotEnoughForSeparate { get; set; }
    }

    public partial class Gost31371R2AcceptabilityValuesAndNormativ
    {
        public double UncertStandard { get; set; }
    }

    public class Gost31371AnalysedPeakIndividualParameters
    {
        /// <summary>Analysed component name → name of the calibration component it is quantified by.</summary>
        public Dictionary<string, string> AnalysedToCalibration { get; set; } = new Dictionary<string, string>();

        public List<Gost31371IndividualParametersInGroup> IndividualParametersInGroups { get; set; } = new List<Gost31371IndividualParametersInGroup>();
    }

    /// <summary>A group of individual components (e.g. hexanes) with the standard of the group and of each member.</summary>
    public class Gost31371IndividualParametersInGroup
    {
        public string GroupName { get; set; }
        public DeltaValue GroupStandard { get; set; } = new DeltaValue();
        public Dictionary<string, DeltaValue> IndividualStandards { get; set; } = new Dictionary<string, DeltaValue>();

        /// <summary>
        /// The standard (certified concentration and its uncertainty) a component's uncertainty is
        /// taken from: the group's when components are summed by groups and name is the group or
        /// one of its members, else the individual one; an empty value when none is known.
        /// </summary>
        public static DeltaValue GetIndividualOrGroupStandard(List<Gost31371IndividualParametersInGroup> groups, bool isSumByGroups, string name, double conc)
        {
            if (groups == null) return new DeltaValue();
            var group = groups.FirstOrDefault(g => g.GroupName == name || g.IndividualStandards.ContainsKey(name));
            if (group == null) return new DeltaValue();
            if (isSumByGroups || group.GroupName == name) return group.GroupStandard;
            DeltaValue standard;
            return group.IndividualStandards.TryGetValue(name, out standard) ? standard : new DeltaValue();
        }
    }
}
