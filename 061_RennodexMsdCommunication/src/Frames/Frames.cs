/*
 * Defines the payloads of the detector's frames and the flag and code types they carry. Each body
 * reads and writes its fields in one fixed order with BinaryReader and BinaryWriter. Flag enums
 * travel as uint32 and code enums as one byte. Measured values mostly travel as 4-byte floats and
 * are widened to double when read. DiagnosticReadable builds its layout by reflection over the
 * double properties of its four parts, while the other bodies list their fields by hand.
 * VacuumCounters and FlagsState convert between wire values and the types the panel uses.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Rennodex.Msd.Communication.Frames
{
    /// <summary>
    /// Capabilities the detector reports in its identify frame; they combine as bits.
    /// </summary>
    [Flags]
    public enum IdentifyFlags : uint
    {
        None = 0,
        ElectDataInt32 = 1,
        OldElectronics = 2,
    }

    /// <summary>
    /// The identify answer: two length-prefixed strings, then a uint32 of flags.
    /// </summary>
    public class IdentifyReadable : IFrameBody
    {
        public string SerialId { get; set; } = string.Empty;
        public string SoftVersion { get; set; } = string.Empty;
        public IdentifyFlags Flags { get; set; }

        public void Read(BinaryReader reader)
        {
            SerialId = reader.ReadString();
            SoftVersion = reader.ReadString();
            Flags = (IdentifyFlags)reader.ReadUInt32();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(SerialId ?? string.Empty);
            writer.Write(SoftVersion ?? string.Empty);
            writer.Write((uint)Flags);
        }
    }

    /// <summary>
    /// Sent as one byte. Values count from 0 in declaration order, so Undefined is 0 and
    /// ShuttingDown is 8, and inserting a member renumbers the rest.
    /// </summary>
    public enum Stage : byte
    {
        Undefined,
        Disconnected,
        None,
        Initializing,
        Vacuuming,
        Method,
        Scanning,
        Stopped,
        ShuttingDown,
    }

    /// <summary>
    /// Each member is one bit of a uint32, so any combination travels as one value.
    /// </summary>
    [Flags]
    public enum DiagnosticReadableVacuumConfig : uint
    {
        None = 0,
        TurboPump = 1 << 0,
        ChemiIonisationModule = 1 << 1,
        InterlockValve = 1 << 2,
        SoftStart = 1 << 3,
        Config2 = 1 << 4,
    }

    [Flags]
    public enum DiagnosticReadableVacuumState : uint
    {
        None = 0,
        TcaHighSensorIsPresent = 1 << 0,
        DifforPumpIsPresent = 1 << 1,
        DifforPumpIsOn = 1 << 2,
        CommonCathodeCompensationValuesRead = 1 << 3,
    }

    /// <summary>
    /// Valves as bits; FlagsExtension.Set turns one or more on or off without touching the rest.
    /// </summary>
    [Flags]
    public enum VacuumValves : uint
    {
        None = 0,
        Roughing = 1 << 0,
        Cal1 = 1 << 1,
        Cal2 = 1 << 2,
        InletAValve = 1 << 3,
        InletBValve = 1 << 4,
    }

    /// <summary>
    /// Digital lines as bits of a uint32; DigitalBody and the diagnostic frame both carry them.
    /// </summary>
    [Flags]
    public enum DigitalState : uint
    {
        None = 0,
        FilaOn = 1 << 0,
        MultOn = 1 << 1,
        DynOn = 1 << 2,
        OscillatorOn = 1 << 3,
        PumpOn = 1 << 4,
        GasOff = 1 << 5,
        External = 1 << 6,
        FL = 1 << 7,
        VO = 1 << 8,
        TwoCathodesEnabled = 1 << 9,
        RasberryCoolingError = 1 << 10,
        VO_MagCurrent = 1 << 11,
        FL_101 = 1 << 12,
        FL_201 = 1 << 13,
    }

    public static class FlagsExtension
    {
        /// <summary>
        /// With on true the bits are ORed in, otherwise they are masked out: Roughing|Cal1 with
        /// Cal1 and false gives Roughing.
        /// </summary>
        public static VacuumValves Set(this VacuumValves value, VacuumValves flags, bool on)
        {
            return on ? value | flags : value & ~flags;
        }

        public static ConfigurationParams Set(this ConfigurationParams value, ConfigurationParams flags, bool on)
        {
            return on ? value | flags : value & ~flags;
        }
    }

    /// <summary>
    /// Each double here is one float in the diagnostic frame, in the order reflection lists the
    /// properties.
    /// </summary>
    public class DiagnosticTemperatures
    {
        public double SrcTemp { get; set; }
        public double LinTemp { get; set; }
        public double PsP5Va { get; set; }
        public double VcbTemp { get; set; }
        public double McbTemp { get; set; }
        public double DetTemp { get; set; }
        public double GenTemp { get; set; }
    }

    /// <summary>
    /// The turbo pump's own readings.
    /// </summary>
    public class DiagnosticTmp
    {
        public double ControllerTemperature { get; set; }
        public double MotorTemperature { get; set; }
    }

    /// <summary>
    /// 22 doubles, the largest part of the diagnostic float block.
    /// </summary>
    public class DiagnosticVoltages
    {
        public double VCore { get; set; }
        public double VCc { get; set; }
        public double VFlash { get; set; }
        public double VOtp { get; set; }
        public double PsP5VRb { get; set; }
        public double PsP15VRb { get; set; }
        public double PsN15VRb { get; set; }
        public double PsP19VRb { get; set; }
        public double PsN19VRb { get; set; }
        public double PsP24VRb { get; set; }
        public double PsN24VRb { get; set; }
        public double PsP28VRb { get; set; }
        public double PsP28CurRb { get; set; }
        public double PsP36VRb { get; set; }
        public double PsP150VRb { get; set; }
        public double PsN150VRb { get; set; }
        public double PsP550VRb { get; set; }
        public double PsN550VRb { get; set; }
        public double IgOutFb { get; set; }
        public double CgOutFb { get; set; }
        public double CiFlowFb { get; set; }
        public double BenderRb { get; set; }
    }

    /// <summary>
    /// Config, State and Valves come from the frame's header; the three doubles below come from the
    /// float block.
    /// </summary>
    public class DiagnosticVacuum
    {
        public DiagnosticReadableVacuumConfig Config { get; set; }
        public DiagnosticReadableVacuumState State { get; set; }
        public VacuumValves Valves { get; set; }
        public double PsP12VRb { get; set; }
        /// <summary>
        /// Turbo pump rotation, percent of its maximum.
        /// </summary>
        public double PumpRotation { get; set; }
        /// <summary>
        /// High vacuum gauge, Pa.
        /// </summary>
        public double Pressure { get; set; }
    }

    /// <summary>
    /// The periodic block (frame 3): stage, temperatures, voltages, vacuum and digital lines.
    /// </summary>
    public class DiagnosticReadable : IFrameBody
    {
        public Stage Stage { get; set; }
        public DigitalState DigitalInOuts { get; set; }
        public DiagnosticTemperatures Temperatures { get; set; } = new DiagnosticTemperatures();
        public DiagnosticVoltages Voltages { get; set; } = new DiagnosticVoltages();
        public DiagnosticVacuum Vacuum { get; set; } = new DiagnosticVacuum();
        public DiagnosticTmp Tmp { get; set; } = new DiagnosticTmp();

        /// <summary>
        /// Only properties of exact type double are picked, so the enum properties of
        /// DiagnosticVacuum are skipped here; Read handles them in the header.
        /// </summary>
        private static IEnumerable<System.Reflection.PropertyInfo> Doubles(object item)
        {
            foreach (var property in item.GetType().GetProperties())
            {
                if (property.PropertyType == typeof(double)) yield return property;
            }
        }

        /// <summary>
        /// Layout: the stage byte, then four uint32 values (digital lines, vacuum config, vacuum
        /// state, valves), 17 bytes in all. Then comes one float per double property: 7
        /// temperatures, 22 voltages, 3 vacuum readings and 2 pump readings. That is 34 floats, or
        /// 136 bytes, for 153 bytes in all.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            Stage = (Stage)reader.ReadByte();
            DigitalInOuts = (DigitalState)reader.ReadUInt32();
            Vacuum.Config = (DiagnosticReadableVacuumConfig)reader.ReadUInt32();
            Vacuum.State = (DiagnosticReadableVacuumState)reader.ReadUInt32();
            Vacuum.Valves = (VacuumValves)reader.ReadUInt32();
            // Read and Write walk the same parts in the same order, so they stay symmetrical;
            // adding, removing or moving a double property in any of these classes changes the
            // frame layout.
            foreach (var part in new object[] { Temperatures, Voltages, Vacuum, Tmp })
            {
                foreach (var property in Doubles(part))
                {
                    // Each float is widened to double, so values keep single precision.
                    property.SetValue(part, (double)reader.ReadSingle());
                }
            }
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write((byte)Stage);
            writer.Write((uint)DigitalInOuts);
            writer.Write((uint)Vacuum.Config);
            writer.Write((uint)Vacuum.State);
            writer.Write((uint)Vacuum.Valves);
            foreach (var part in new object[] { Temperatures, Voltages, Vacuum, Tmp })
            {
                foreach (var property in Doubles(part))
                {
                    writer.Write((float)(double)property.GetValue(part));
                }
            }
        }
    }

    /// <summary>
    /// One piece of a scan (frame 6). Readings are 16-bit, or 32-bit with IdentifyFlags.ElectDataInt32.
    /// Time counts 10 µs units (30 µs on old electronics).
    /// </summary>
    public class ElectDataReadable : IFrameBody
    {
        public uint AnalyseFrameCounter { get; set; }
        public uint ScanFrameCounter { get; set; }
        public bool IsLastScanFrame { get; set; }
        public uint Time { get; set; }
        public int SegmentIndex { get; set; }
        public int ScanIndex { get; set; }
        public int[] Values { get; set; } = new int[0];

        /// <summary>
        /// Layout: two uint32 counters, a bool byte, a uint32 time, two ushort indexes and a ushort
        /// count, 19 bytes of header, then that many int32 values.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            AnalyseFrameCounter = reader.ReadUInt32();
            ScanFrameCounter = reader.ReadUInt32();
            IsLastScanFrame = reader.ReadBoolean();
            Time = reader.ReadUInt32();
            // The indexes are 16-bit on the wire and widened to int; Write casts them back, so
            // only values from 0 to 65535 survive a round trip.
            SegmentIndex = reader.ReadUInt16();
            ScanIndex = reader.ReadUInt16();
            var count = reader.ReadUInt16();
            Values = new int[count];
            for (var i = 0; i < count; i++)
            {
                Values[i] = reader.ReadInt32();
            }
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(AnalyseFrameCounter);
            writer.Write(ScanFrameCounter);
            writer.Write(IsLastScanFrame);
            writer.Write(Time);
            writer.Write((ushort)SegmentIndex);
            writer.Write((ushort)ScanIndex);
            writer.Write((ushort)Values.Length);
            foreach (var value in Values)
            {
                writer.Write(value);
            }
        }
    }

    /// <summary>
    /// Alarm bits as a uint32; ClearAlarms sends the set to clear.
    /// </summary>
    [Flags]
    public enum AlarmsState : uint
    {
        None = 0,
        Vacuum = 1 << 0,
        Filament = 1 << 1,
        SourceTemperature = 1 << 2,
        LineTemperature = 1 << 3,
        Power = 1 << 4,
        Pump = 1 << 5,
    }

    /// <summary>
    /// A set of flags whose HasFlag takes its own flag type (so it serves as a filter).
    /// </summary>
    public struct FlagsState<T> where T : struct, Enum
    {
        public T Value { get; set; }

        public FlagsState(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Enum.HasFlag is true when every bit of flag is set. With Vacuum|Pump, HasFlag(Pump) is
        /// true and HasFlag(Pump|Power) is false, and HasFlag(None) is always true.
        /// </summary>
        public bool HasFlag(T flag)
        {
            return Value.HasFlag(flag);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public class AlarmsReadable : IFrameBody
    {
        /// <summary>
        /// A default FlagsState holds None.
        /// </summary>
        public FlagsState<AlarmsState> State { get; set; }

        public void Read(BinaryReader reader)
        {
            State = new FlagsState<AlarmsState>((AlarmsState)reader.ReadUInt32());
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write((uint)State.Value);
        }
    }

    [Flags]
    public enum Alerts : uint
    {
        None = 0,
        MultiplierOverheating = 1 << 0,
        DynodeOvercurrent = 1 << 1,
    }

    public class AlertsReadable : IFrameBody
    {
        public Alerts State { get; set; }

        public void Read(BinaryReader reader)
        {
            State = (Alerts)reader.ReadUInt32();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write((uint)State);
        }
    }

    public enum DirectInputHeater : byte
    {
        None,
        Probe,
        Crucible,
    }

    public enum DirectInputError : byte
    {
        None,
        Warmup,
        SurgeCurrent,
        Sensor,
    }

    public class DirectInputState
    {
        public DirectInputHeater Heater { get; set; }
        public DirectInputError Error { get; set; }
        public double ActualValue { get; set; }
        public double TargetValue { get; set; }
    }

    /// <summary>
    /// The direct input probe's state (frame 16).
    /// </summary>
    public class DirectInputReadable : IFrameBody
    {
        public DirectInputState State { get; set; } = new DirectInputState();

        /// <summary>
        /// Heater and error are one byte each and the two values are 4-byte floats. Every read
        /// replaces State with a new object, so a reference a handler kept stays unchanged.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            State = new DirectInputState
            {
                Heater = (DirectInputHeater)reader.ReadByte(),
                Error = (DirectInputError)reader.ReadByte(),
                ActualValue = reader.ReadSingle(),
                TargetValue = reader.ReadSingle(),
            };
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write((byte)State.Heater);
            writer.Write((byte)State.Error);
            writer.Write((float)State.ActualValue);
            writer.Write((float)State.TargetValue);
        }
    }

    /// <summary>
    /// Bytes of the pass-through channel (frame 5): the turbo pump's answers, or the text the panel left there.
    /// </summary>
    public class ProxyReadable : IFrameBody
    {
        public byte[] Bytes { get; set; } = new byte[0];

        public void Read(BinaryReader reader)
        {
            // An int32 length prefix, then that many bytes; ReadBytes returns fewer if the frame
            // ends early.
            Bytes = reader.ReadBytes(reader.ReadInt32());
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Bytes.Length);
            writer.Write(Bytes);
        }
    }

    /// <summary>
    /// Working time counters of the vacuum board, whole minutes on the wire. In a reset request a counter set to
    /// TimeSpan.MaxValue is the one to reset.
    /// </summary>
    public class VacuumCounters : IFrameBody
    {
        public double Power { get; set; }
        public TimeSpan All { get; set; }
        public TimeSpan Pump { get; set; }
        public TimeSpan Oil { get; set; }
        public TimeSpan Ion { get; set; }
        public TimeSpan Fil1 { get; set; }
        public TimeSpan Fil2 { get; set; }
        public TimeSpan Mult { get; set; }

        /// <summary>
        /// TimeSpan.MaxValue maps to uint.MaxValue, the reset marker. Negative spans become 0 and
        /// part minutes are truncated: 2 hours 30 minutes 40 seconds gives 150.
        /// </summary>
        private static uint ToMinutes(TimeSpan value)
        {
            return value == TimeSpan.MaxValue ? uint.MaxValue : (uint)Math.Max(0, value.TotalMinutes);
        }

        private static TimeSpan FromMinutes(uint value)
        {
            // The reverse mapping: uint.MaxValue gives TimeSpan.MaxValue, so the reset marker
            // survives a round trip.
            return value == uint.MaxValue ? TimeSpan.MaxValue : TimeSpan.FromMinutes(value);
        }

        public void Read(BinaryReader reader)
        {
            // Power is a whole number on the wire; Write truncates any fraction.
            Power = reader.ReadUInt32();
            All = FromMinutes(reader.ReadUInt32());
            Pump = FromMinutes(reader.ReadUInt32());
            Oil = FromMinutes(reader.ReadUInt32());
            Ion = FromMinutes(reader.ReadUInt32());
            Fil1 = FromMinutes(reader.ReadUInt32());
            Fil2 = FromMinutes(reader.ReadUInt32());
            Mult = FromMinutes(reader.ReadUInt32());
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write((uint)Power);
            writer.Write(ToMinutes(All));
            writer.Write(ToMinutes(Pump));
            writer.Write(ToMinutes(Oil));
            writer.Write(ToMinutes(Ion));
            writer.Write(ToMinutes(Fil1));
            writer.Write(ToMinutes(Fil2));
            writer.Write(ToMinutes(Mult));
        }
    }

    /// <summary>
    /// Two length-prefixed strings, name then version.
    /// </summary>
    public class VacuumHardware : IFrameBody
    {
        public string Name { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;

        public void Read(BinaryReader reader)
        {
            Name = reader.ReadString();
            Version = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Name ?? string.Empty);
            writer.Write(Version ?? string.Empty);
        }
    }

    /// <summary>
    /// A version text (vacuum board program, its loader).
    /// </summary>
    public class VersionReadable : IFrameBody
    {
        public string Version { get; set; } = string.Empty;

        public void Read(BinaryReader reader)
        {
            Version = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Version ?? string.Empty);
        }
    }

    /// <summary>
    /// Detector options as bits; FlagsExtension.Set switches them on and off like the valves.
    /// </summary>
    [Flags]
    public enum ConfigurationParams : uint
    {
        None = 0,
        SmartFilament = 1 << 0,
        VacuumGauge = 1 << 1,
        RodsMinus = 1 << 2,
        EthaneMethaneInput = 1 << 3,
        Filament2 = 1 << 4,
        NegativeIonizationType = 1 << 5,
        ShutdownFilament = 1 << 6,
    }

    /// <summary>
    /// Settings kept by the detector: generator frequency, bender voltage, DC/RF ratio (old electronics) and flags.
    /// </summary>
    public class ConfigurationReadable : IFrameBody
    {
        public double Frequency { get; set; }
        public double Bender { get; set; }
        public double DcRfRatio { get; set; }
        public ConfigurationParams Params { get; set; }

        /// <summary>
        /// Three 8-byte doubles and a uint32, 28 bytes.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            Frequency = reader.ReadDouble();
            Bender = reader.ReadDouble();
            DcRfRatio = reader.ReadDouble();
            Params = (ConfigurationParams)reader.ReadUInt32();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Frequency);
            writer.Write(Bender);
            writer.Write(DcRfRatio);
            writer.Write((uint)Params);
        }
    }

    /// <summary>
    /// The body SendConfiguration sends, which it keeps as Configuration once the detector
    /// acknowledged it.
    /// </summary>
    public class ConfigurationWritable : ConfigurationReadable
    {
        /// <summary>
        /// A null source leaves every value at its default; returning this lets the call be chained
        /// after new.
        /// </summary>
        public ConfigurationWritable CopyFrom(ConfigurationReadable configuration)
        {
            if (configuration != null)
            {
                Frequency = configuration.Frequency;
                Bender = configuration.Bender;
                DcRfRatio = configuration.DcRfRatio;
                Params = configuration.Params;
            }
            return this;
        }
    }

    /// <summary>
    /// Sent as one byte in DacBody. Values are numbered from 0 in declaration order, so
    /// ElectronEnergy is 0 and IonOffset is 8.
    /// </summary>
    public enum DacChannel : byte
    {
        ElectronEnergy,
        ElectronLens,
        EIonFoc,
        Lens1,
        Lens2,
        Bend,
        ReagentFlow,
        Prefilter,
        IonOffset,
    }
}
