using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>What a chromatogram was recorded for.</summary>
    public enum ChromatogramPurpose
    {
        Analysis,
        Sample,
        Single,
        Multi,
        Calibration,
        Noise,
        Target,
        SampleForMethodTuning
    }

    /// <summary>Passport of the injected sample.</summary>
    [Serializable]
    public class ChromatogramSample
    {
        /// <summary>Injected volume; 1 when the method does not set one.</summary>
        public DeltaValue Volume { get; set; } = new DeltaValue(1);
        public string Name { get; set; }
        public double Dilution { get; set; } = 1;
        public DateTime SamplingDate { get; set; }
        public string SamplingPlace { get; set; }
        public string Vial { get; set; }
    }

    /// <summary>Passport fields that the user enters for the program's calculations.</summary>
    [Serializable]
    public class UserInfo
    {
    }

    /// <summary>One run of the chromatograph: sample passport, detector channels and processing settings.</summary>
    [Serializable]
    public class Chromatogram : IIdItem
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public int Number { get; set; }
        public string Name { get; set; }
        public DateTime AnalyseDate { get; set; }
        public string Comment { get; set; }
        public string User { get; set; }
        public int Revision { get; set; }
        /// <summary>Id of the chromatogram this one was made from.</summary>
        public string Parent { get; set; }
        public bool IsMethod { get; set; }
        public bool IsReject { get; set; }
        public double AmbientPressure { get; set; }
        public double AmbientTemperature { get; set; }
        public string Instrument { get; set; }
        /// <summary>Instrument settings (regime) as XML.</summary>
        public string InstrumentXml { get; set; }
        public ChromatogramPurpose Purpose { get; set; }
        public ChromatogramSample Sample { get; set; } = new ChromatogramSample();
        public Channels Channels { get; set; } = new Channels();
        public Extras Extras { get; set; } = new Extras();
        public ProcessIntegration ProcessIntegration { get; set; } = new ProcessIntegration();
        public ProcessIdentification ProcessIdentification { get; set; } = new ProcessIdentification();
        public ProcessCalibration ProcessCalibration { get; set; } = new ProcessCalibration();
        public ProcessQuantitation ProcessQuantitation { get; set; } = new ProcessQuantitation();
        public Processes Processes { get; set; } = new Processes();
        /// <summary>The user's own passport fields, kept with the program's process settings.</summary>
        public UserInfo UserInfo { get; set; } = new UserInfo();
        /// <summary>A value the program keeps with the chromatogram (e.g. the type of the project it was read from).</summary>
        public object Tag { get; set; }

        public string GetId()
        {
            return Id;
        }

        public Chromatogram DeepClone()
        {
            return Helpers.Serializer.DeepClone(this);
        }
    }

    [Serializable]
    public class Chromatograms : List<Chromatogram>
    {
    }

    /// <summary>A chromatogram with the chromatograms added to it (calibrations, repeats, method samples).</summary>
    [Serializable]
    public class ChromatogramPackage
    {
        public Chromatogram Chromatogram { get; set; } = new Chromatogram();

        /// <summary>The added chromatograms.</summary>
        public Chromatograms Chromatograms { get; set; } = new Chromatograms();

        /// <summary>The main chromatogram first, then the added ones.</summary>
        public List<Chromatogram> AllChromatograms
        {
            get
            {
                var all = new List<Chromatogram>();
                if (Chromatogram != null) all.Add(Chromatogram);
                all.AddRange(Chromatograms);
                return all;
            }
        }

        /// <summary>The chromatograms of the package recorded for purpose; rejected ones only with includeRejected.</summary>
        public IEnumerable<Chromatogram> GetChromatograms(ChromatogramPurpose purpose, bool includeRejected)
        {
            return AllChromatograms.Where(c => c.Purpose == purpose && (includeRejected || !c.IsReject));
        }

        public void AddChromatogram(Chromatogram chromatogram)
        {
            Chromatograms.Add(chromatogram);
        }

        public ChromatogramPackage DeepClone()
        {
            return Helpers.Serializer.DeepClone(this);
        }
    }
}
