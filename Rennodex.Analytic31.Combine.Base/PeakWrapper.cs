using System;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;

namespace Rennodex.Analytic31.Combine.Base
{
    /// <summary>
    /// A peak of one chromatogram as a calculation sees it: the peak's own values plus the
    /// chromatogram it comes from, its injected volume and the averaged concentration (Conc2).
    /// </summary>
    public class PeakWrapper
    {
        public PeakWrapper()
        {
        }

        public PeakWrapper(Chromatogram.Model.Chromatogram chromatogram, Channel channel, Peak peak)
        {
            Peak = peak;
            ChromId = chromatogram.Id;
            ChromNumber = chromatogram.Number;
            ChromDate = chromatogram.AnalyseDate;
            Detector = channel == null ? null : channel.Name;
            Name = peak.Name;
            NameOriginal = peak.Name;
            Area = peak.Calculation.Area;
            Height = peak.Calculation.Height;
            Volume = chromatogram.Sample.Volume.Value;
            Conc = peak.Calculation.Concentration;
            ConcStandard = peak.Concentration;
            Standard = peak.Standard;
            Group = peak.Group;
            Identification = peak.Identification;
            Function = peak.CalibrationFunc;
            Points = peak.Points;
            Extras = peak.Extras;
        }

        /// <summary>The wrapped peak; null for a wrapper made up by a calculation.</summary>
        public Peak Peak { get; private set; }
        public string ChromId { get; set; }
        public int ChromNumber { get; set; }
        public System.DateTime ChromDate { get; set; }
        /// <summary>Name of the detector (channel) the peak was found on.</summary>
        public string Detector { get; set; }
        public string Name { get; set; }
        /// <summary>The peak's name as identified, before any renaming by the calculation.</summary>
        public string NameOriginal { get; set; }
        public string Group { get; set; }
        public string Standard { get; set; }
        public double Area { get; set; }
        public double Height { get; set; }
        public CalibrationFunction Function { get; set; }
        public PeakPoints Points { get; set; }
        /// <summary>Injected volume of the peak's chromatogram.</summary>
        public double Volume { get; set; } = 1;
        public bool IsReject { get; set; }
        public PeakIdentification Identification { get; set; }
        public DeltaValue Conc { get; set; } = new DeltaValue();
        /// <summary>Concentration averaged over the chromatograms, with its uncertainty.</summary>
        public DeltaValue Conc2 { get; set; } = new DeltaValue();
        /// <summary>Concentration in the standard (calibration runs).</summary>
        public DeltaValue ConcStandard { get; set; } = new DeltaValue();
        /// <summary>Volume, molar and mass fractions of the run (…) and averaged over the runs (…2).</summary>
        public DeltaValue ConcVolume { get; set; }
        public DeltaValue ConcMolar { get; set; }
        public DeltaValue ConcMass { get; set; }
        public DeltaValue ConcVolume2 { get; set; }
        public DeltaValue ConcMolar2 { get; set; }
        public DeltaValue ConcMass2 { get; set; }
        public ChemFormulaInfo ChemFormula { get; set; }
        public Extras Extras { get; set; } = new Extras();

        /// <summary>Attaches a message or flag to the peak under key (replacing an earlier one).</summary>
        public void AddExtra(string key, object value)
        {
            Extras.AddOrSet(key, value);
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}] {2}", Name, ChromId, Conc);
        }
    }
}
