using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Msd.Communication.Scanning
{
    public interface IMethodMode
    {
        bool IsFastSim { get; }
        bool IsElectrometer { get; }
    }

    /// <summary>
    /// Calibration gas valves: off, low flow (Cal1), high flow (Cal2), or the GC's own gas.
    /// </summary>
    public enum CalibrationGas
    {
        None,
        Low,
        High,
        GcGasOn,
    }

    /// <summary>
    /// Reagent gas of chemical ionization, numbered as the method settings number it.
    /// </summary>
    public enum GasReagent
    {
        None,
        Methane,
        Isobutane,
        Ammonia,
    }

    public enum GasReagentChannel
    {
        None,
        A,
        B,
    }

    public static class GasReagentExtension
    {
        /// <summary>
        /// Flow controller: 0..10 V for 0..MaxFlow ml/min of the gas (ammonia and isobutane read through the
        /// methane calibration with their conversion factors).
        /// </summary>
        private const double MaxFlow = 5;

        private static double Factor(GasReagent gas)
        {
            switch (gas)
            {
                case GasReagent.Isobutane: return 0.36;
                case GasReagent.Ammonia: return 0.73;
                default: return 1;
            }
        }

        public static double GasFlow2Voltage(this GasReagent gas, double flow)
        {
            return flow / Factor(gas) / MaxFlow * 10;
        }

        public static double Voltage2GasFlow(this GasReagent gas, double voltage)
        {
            return voltage / 10 * MaxFlow * Factor(gas);
        }
    }

    public class ChemicalIonization
    {
        public GasReagent GasReagent { get; set; }
        public int GasReagentInlet { get; set; }
        public double GasReagentFlow { get; set; }
    }

    /// <summary>
    /// One step of the direct input probe: Rate (degrees per minute) up to Value, then held for Time.
    /// </summary>
    public class DirectInputIsotherm
    {
        public byte Rate { get; set; }
        public ushort Value { get; set; }
        public TimeSpan Time { get; set; }
    }

    public class MethodScan
    {
        public double MinMass { get; set; }
        public double MaxMass { get; set; }
        /// <summary>
        /// Seconds.
        /// </summary>
        public double Duration { get; set; }
        public bool IsSim { get; set; }
        public bool IsNegativeIons { get; set; }
        public string TuneKey { get; set; }
        /// <summary>
        /// The tune the scan runs with; set when the method is sent.
        /// </summary>
        public Tune Tune { get; set; }

        /// <summary>
        /// Voltages the scan runs with in place of its tune's; null keeps the tune's.
        /// </summary>
        public double? ElEnergy { get; set; }
        public double? ElecLens { get; set; }
        public double? Lens1 { get; set; }
        public double? Lens2 { get; set; }
        public double? Lens3 { get; set; }

        /// <summary>
        /// Masses per second.
        /// </summary>
        public double Rate
        {
            get { return Duration > 0 ? (MaxMass - MinMass) / Duration : 0; }
        }

        /// <summary>
        /// Fast scans and fast SIM take 10 samples per mass, slow ones 20.
        /// </summary>
        public double GetSamplesPerMass(IMethodMode mode)
        {
            return IsSim && !mode.IsFastSim ? 20 : 10;
        }

        public MethodScan Clone()
        {
            return (MethodScan)MemberwiseClone();
        }
    }

    public class MethodSegment
    {
        public TimeSpan BeginTime { get; set; }
        public bool IsCatodeOn { get; set; } = true;
        public double? EmissionCurrent { get; set; }
        public double? Gain { get; set; }
        public double? EmissCurrent { get => EmissionCurrent; set => EmissionCurrent = value; }
        /// <summary>
        /// How many times the segment's scans run; 0 runs them until the segment ends.
        /// </summary>
        public uint NumRepeats { get; set; }
        public List<MethodScan> Scans { get; set; } = new List<MethodScan>();
    }

    public class Method : IMethodMode
    {
        public bool IsFastSim { get; set; }
        public bool IsElectrometer { get; set; }
        public TimeSpan AnalyseTime { get; set; }
        public double IonSourceTemperature { get; set; } = double.NaN;
        public double TransitionLineTemperature { get; set; } = double.NaN;
        public CalibrationGas CalibrationGas { get; set; }
        public ChemicalIonization ChemicalIonization { get; set; }
        public List<DirectInputIsotherm> DirectInputIsotherms { get; set; } = new List<DirectInputIsotherm>();
        public List<MethodSegment> Segments { get; set; } = new List<MethodSegment>();

        public static Method Create(IEnumerable<MethodScan> scans)
        {
            return Create(scans.ToArray());
        }

        public static Method Create(params MethodScan[] scans)
        {
            var segment = new MethodSegment();
            segment.Scans.AddRange(scans);
            var method = new Method();
            method.Segments.Add(segment);
            return method;
        }

        /// <summary>
        /// End of the segment: the next segment's begin, the analysis time for the last one; index -1 is the
        /// time before the first segment.
        /// </summary>
        public TimeSpan GetSegmentEndTime(int index)
        {
            if (index + 1 < Segments.Count)
            {
                return index + 1 >= 0 ? Segments[index + 1].BeginTime : TimeSpan.Zero;
            }
            return AnalyseTime;
        }

        public IEnumerable<MethodScan> Scans
        {
            get { return Segments.SelectMany(segment => segment.Scans); }
        }
    }
}
