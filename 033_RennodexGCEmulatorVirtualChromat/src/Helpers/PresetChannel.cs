/*
 * Describes one simulated detector channel by baseline points, a noise level, a detector id and a
 * list of Gauss peaks. The base class supplies five default peaks. Each detector class overrides
 * the rest with two baseline points at one Y from X 0 to double.MaxValue, a fixed noise value and
 * its detector id. UniversalPresetChannel starts with a zero baseline, no peaks, zero noise and no
 * detector, and is the type that preset json files are read into.
 */
using System.Collections.Generic;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public abstract class PresetChannel
    {
        public abstract List<BaseLinePoint> BaseLinePoints { get; set; }

        public abstract double Noise { get; set; }

        public abstract string DetectorId { get; set; }

        /// <summary>
        /// The initializer runs once per instance, so every channel gets its own list and editing
        /// one does not affect another. Heights fall from 400 to 10 as retention grows from 0.7 to
        /// 2.
        /// </summary>
        public virtual List<GaussPeak> Peaks { get; set; } = new List<GaussPeak>
        {
            new GaussPeak {Retention = .7, Height = 400, WidthLeft = 2.5},
            new GaussPeak {Retention = .8, Height = 200, WidthLeft = 2.5},
            new GaussPeak {Retention = 1, Height = 40, WidthLeft = 3},
            new GaussPeak {Retention = 1.5, Height = 20, WidthLeft = 3},
            new GaussPeak {Retention = 2, Height = 10, WidthLeft = 3},
        };
    }

    class PresetDummy : PresetChannel
    {
        public override string DetectorId { get; set; }

        /// <summary>
        /// The second point leaves Y at its default of 0, so both points lie at 0; DetectorId stays
        /// null.
        /// </summary>
        public override List<BaseLinePoint> BaseLinePoints { get; set; } =
            new List<BaseLinePoint> {new BaseLinePoint {X = 0, Y = 0}, new BaseLinePoint {X = double.MaxValue}};

        public override double Noise { get; set; } = 0.35;
    }

    public class AadPreset : PresetChannel
    {
        public override double Noise { get; set; } = 0.035;

        public override string DetectorId { get; set; } = "AAD";

        /// <summary>
        /// Both points share Y = 15, from X 0 up to double.MaxValue.
        /// </summary>
        public override List<BaseLinePoint> BaseLinePoints { get; set; } =
            new List<BaseLinePoint> {new BaseLinePoint {X = 0, Y = 15}, new BaseLinePoint {X = double.MaxValue, Y = 15}};
    }

    public class FidPreset : PresetChannel
    {
        public override List<BaseLinePoint> BaseLinePoints { get; set; } =
            new List<BaseLinePoint> {new BaseLinePoint {X = 0, Y = 15}, new BaseLinePoint {X = double.MaxValue, Y = 15}};

        public override double Noise { get; set; } = 0.07;

        public override string DetectorId { get; set; } = "FID";
    }

    class NpdPreset : PresetChannel
    {
        public override List<BaseLinePoint> BaseLinePoints { get; set; } =
            new List<BaseLinePoint> {new BaseLinePoint {X = 0, Y = 50}, new BaseLinePoint {X = double.MaxValue, Y = 50}};

        /// <summary>
        /// At 0.7 this is the highest noise among the presets here.
        /// </summary>
        public override double Noise { get; set; } = 0.7;

        public override string DetectorId { get; set; } = "NPD";
    }

    class EcdPreset : PresetChannel
    {
        public override List<BaseLinePoint> BaseLinePoints { get; set; } =
            new List<BaseLinePoint> {new BaseLinePoint {X = 0, Y = 300}, new BaseLinePoint {X = double.MaxValue, Y = 300}};

        public override double Noise { get; set; } = 0.2;

        public override string DetectorId { get; set; } = "ECD";
    }

    class TcdPreset : PresetChannel
    {
        public override List<BaseLinePoint> BaseLinePoints { get; set; } =
            new List<BaseLinePoint> {new BaseLinePoint {X = 0, Y = 1000}, new BaseLinePoint {X = double.MaxValue, Y = 1000}};

        /// <summary>
        /// At 0.0001 this is the lowest non-zero noise among the presets here.
        /// </summary>
        public override double Noise { get; set; } = 0.0001;

        public override string DetectorId { get; set; } = "TCD";
    }

    class CcdPreset : PresetChannel
    {
        public override List<BaseLinePoint> BaseLinePoints { get; set; } =
            new List<BaseLinePoint> {new BaseLinePoint {X = 0, Y = 500}, new BaseLinePoint {X = double.MaxValue, Y = 500}};

        public override double Noise { get; set; } = 0.008;

        public override string DetectorId { get; set; } = "CCD";
    }

    class FpdPreset : PresetChannel
    {
        public override List<BaseLinePoint> BaseLinePoints { get; set; } =
            new List<BaseLinePoint> {new BaseLinePoint {X = 0, Y = 5}, new BaseLinePoint {X = double.MaxValue, Y = 5}};

        public override double Noise { get; set; } = 0.1;

        public override string DetectorId { get; set; } = "FPD";
    }

    class PddPreset : PresetChannel
    {
        public override List<BaseLinePoint> BaseLinePoints { get; set; } =
            new List<BaseLinePoint> {new BaseLinePoint {X = 0, Y = 50}, new BaseLinePoint {X = double.MaxValue, Y = 50}};

        public override double Noise { get; set; } = 0.1;

        public override string DetectorId { get; set; } = "PDD";
    }

    /// <summary>Универсальный пресет канала, детектор задаётся в DetectorId</summary>
    public class UniversalPresetChannel : PresetChannel
    {
        public override List<BaseLinePoint> BaseLinePoints { get; set; } = new List<BaseLinePoint>
                {new BaseLinePoint {X = 0, Y = 0}, new BaseLinePoint {X = double.MaxValue, Y = 0}};

        /// <summary>
        /// An empty default replaces the base class's five peaks, so a universal channel starts
        /// with no peaks at all.
        /// </summary>
        public override List<GaussPeak> Peaks { get; set; } = new List<GaussPeak>();

        /// <summary>
        /// Noise defaults to 0 and DetectorId to null until they are set.
        /// </summary>
        public override double Noise { get; set; }

        public override string DetectorId { get; set; }
    }

    class HidPreset : PresetChannel
    {
        public override List<BaseLinePoint> BaseLinePoints { get; set; } =
            new List<BaseLinePoint> {new BaseLinePoint {X = 0, Y = 50}, new BaseLinePoint {X = double.MaxValue, Y = 50}};

        public override double Noise { get; set; } = 0.05;

        public override string DetectorId { get; set; } = "HID";
    }
}
