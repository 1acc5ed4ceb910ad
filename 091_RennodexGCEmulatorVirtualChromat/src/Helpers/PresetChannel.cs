/*
 * Signal presets for detectors. An abstract base carries a default list of five Gaussian peaks, a
 * baseline level (YZero), a noise amplitude and a detector identifier. Subclasses fix those last
 * three values per detector. UniversalPresetChannel starts with no peaks and default values for
 * callers to fill in. SignalSimulator reads Peaks, Noise and YZero from a preset to build a
 * synthetic signal.
 */
using System.Collections.Generic;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public abstract class PresetChannel
    {
        /// <summary>
        /// Each instance gets its own new list from the initializer, so editing one preset's peaks
        /// leaves the others unchanged. Retention uses the time unit that SignalSimulator derives
        /// as index / frequency / 60. Width goes to GaussPeak, which divides it by 360, so Width 5
        /// gives a standard deviation of about 0.0139.
        /// </summary>
        public virtual List<GaussPeak> Peaks { get; set; } = new List<GaussPeak>
        {
            new GaussPeak
            {
                Retention = 0.7,
                Height = 400,
                Width = 5
            },
            new GaussPeak
            {
                Retention = 0.8,
                Height = 200,
                Width = 5
            },
            new GaussPeak
            {
                Retention = 1,
                Height = 40,
                Width = 6
            },
            new GaussPeak
            {
                Retention = 1.5,
                Height = 20,
                Width = 6
            },
            new GaussPeak
            {
                Retention = 2.0,
                Height = 10,
                Width = 6
            }
        };

        /// <summary>
        /// YZero is the constant baseline added under the peaks. Noise is the GaussNoise range, so
        /// noise added per sample lies within ±Noise.
        /// </summary>
        public abstract double YZero { get; set; }
        public abstract double Noise { get; set; }
        public abstract string DetectorId { get; set; }
    }
    /// <summary>
    /// Leaves YZero at zero and DetectorId null, setting only a noise level.
    /// </summary>
    class PresetDummy : PresetChannel
    {
        public override double YZero { get; set; }
        public override string DetectorId { get; set; }

        public override double Noise { get; set; } = 0.35;
    }

    public class AadPreset : PresetChannel
    {

        public override double YZero { get; set; } = 15;

        public override double Noise { get; set; } = 0.035;

        public override string DetectorId { get; set; } = "AAD";
    }

    public class FidPreset : PresetChannel
    {
        public override double YZero { get; set; } = 15;

        public override double Noise { get; set; } = 0.07;

        public override string DetectorId { get; set; } = "FID";
    }

    class NpdPreset : PresetChannel
    {
        public override double YZero { get; set; } = 50;

        public override double Noise { get; set; } = 0.7;

        public override string DetectorId { get; set; } = "NPD";
    }

    class EcdPreset : PresetChannel
    {
        public override double YZero { get; set; } = 300;

        public override double Noise { get; set; } = .2;

        public override string DetectorId { get; set; } = "ECD";
    }

    /// <summary>
    /// Has the highest baseline and the smallest noise of these presets.
    /// </summary>
    class TcdPreset : PresetChannel
    {
        public override double YZero { get; set; } = 1000;

        public override double Noise { get; set; } = 0.0001;

        public override string DetectorId { get; set; } = "TCD";
    }

    class CcdPreset : PresetChannel
    {
        public override double YZero { get; set; } = 500;

        public override double Noise { get; set; } = 0.008;

        public override string DetectorId { get; set; } = "CCD";
    }

    class FpdPreset : PresetChannel
    {
        public override double YZero { get; set; } = 5;

        public override double Noise { get; set; } = 0.1;

        public override string DetectorId { get; set; } = "FPD";
    }

    class PddPreset : PresetChannel
    {
        public override double YZero { get; set; } = 50;

        public override double Noise { get; set; } = .1;

        public override string DetectorId { get; set; } = "PDD";
    }

    /// <summary>
    /// Overrides Peaks with an empty list and leaves YZero, Noise and DetectorId at 0, 0 and null.
    /// A signal simulated from it is flat zero until these are set.
    /// </summary>
    public class UniversalPresetChannel : PresetChannel
    {
        public override double YZero { get; set; }

        public override double Noise { get; set; }

        public override string DetectorId { get; set; }

        public override List<GaussPeak> Peaks { get; set; } = new List<GaussPeak>();
    }

    class HidPreset : PresetChannel
    {
        public override double YZero { get; set; } = 50;

        public override double Noise { get; set; } = 0.05;

        public override string DetectorId { get; set; } = "HID";
    }
}
