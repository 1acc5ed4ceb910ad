/*
 * Plain result containers: Res holds two lists of peak records, one with per-peak values and mass
 * and volume figures, the other with a name, an id string and an oxygen part. Every list stays
 * null until assigned.
 */
using System.Collections.Generic;
using Rennodex.Analytic31.Combine.Base;

namespace Rennodex.Analytic31.Combine.Calculations
{
    public class Res
    {
        public List<PeakWr> PeaksWr { get; set; }
        public List<PeakOxy> PeaksOxy { get; set; }
    }

    public class PeakWr
    {
        public string Name { get; set; }
        public List<PeakWrapper> PeaksValues { get; set; }
        public double AverageMass { get; set; }
        public double AverageVolume { get; set; }
        public double RangeMass { get; set; }
        public double RangeVolume { get; set; }
        public double NormMass { get; set; }
        public double NormVolume { get; set; }
        /// <summary>
        /// Acceptability is free text, kept separately for mass and for volume.
        /// </summary>
        public string AcceptabilityMass { get; set; }
        public string AcceptabilityVolume { get; set; }
        public bool Show { get; set; }
    }

    public class PeakOxy
    {
        public string Name { get; set; }
        public string ChromId { get; set; }
        public double OxygenPart { get; set; }
    }
}
