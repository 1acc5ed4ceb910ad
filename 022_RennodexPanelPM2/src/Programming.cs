/*
 * Models five per-channel device packets, ids 148 to 152: an inlet temperature program, the inlet
 * state, a cabinet setpoint, the cabinet heater state, and a desorber method. Each class pairs a
 * fixed byte Id with a MaxLength measured once from a default instance. Its Serialize method walks
 * the fields in a fixed order through the given Wrapper, handing over a getter and a setter per
 * field, so one call sequence describes the byte layout. Fractional values travel as scaled
 * integers and are divided back on read. After a pass through a ReaderWrapper each packet raises
 * Updated, once every field has been assigned.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Carries a five-step temperature program for one channel. The first four IsoTherm entries
    /// hold a temperature, time and speed. The last entry holds only a final temperature.
    /// </summary>
    public class ProgrammingInletMethodPacket : NotifyPropertyChanged, IPacket<byte>
    {
        public event EventHandler Updated = default!;

        /// <summary>
        /// A value type, so edits must go through the array element itself, either IsoTherms[idx]
        /// or a ref local, not through a copied variable.
        /// </summary>
        public struct IsoTherm
        {
            public double Temperature { get; set; }
            public double Time { get; set; }
            public double Speed { get; set; }
        };

        /// <summary>
        /// Returns the live backing array, not a copy, so callers writing elements change the
        /// packet directly without any SetProperty notification.
        /// </summary>
        public IsoTherm[] IsoTherms => _isotherms;

        /// <summary>
        /// Evaluated once, when the type's static fields initialize, by measuring a
        /// default-constructed instance; its five isotherms give the full 13-value program.
        /// </summary>
        private static readonly byte MaxLength = new Lazy<byte>(() => new ProgrammingInletMethodPacket().Length()).Value;
        private const byte Id = 148;

        byte IPacket<byte>.Id => Id;
        byte IPacket<byte>.MaxLength => MaxLength;

        /// <summary>
        /// Field order is the wire layout: Channel byte, then T0, Time0, Speed0 through T3, Time3,
        /// Speed3, then T4, which is 13 UInt16 values. Temperatures and speeds are sent times 10
        /// and times are sent times 60, so 123.4 goes out as 1234 and a time of 1.5 as 90.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            for (int i = 0; i < IsoTherms.Length; i++)
            {
                // Copies the loop counter so each lambda captures its own index; the for variable
                // is shared across iterations and would hold the final value if the wrapper ran
                // the lambdas later.
                var idx = i;
                wrapper.AsUInt16(() => IsoTherms[idx].Temperature * 10.0, d => IsoTherms[idx].Temperature = d / 10.0);
                // The last isotherm stops after its temperature, so the loop exits before writing
                // a time and speed it does not have.
                if (idx == IsoTherms.Length - 1)
                    break;
                wrapper.AsUInt16(() => IsoTherms[idx].Time * 60.0, d => IsoTherms[idx].Time = d / 60.0);
                wrapper.AsUInt16(() => IsoTherms[idx].Speed * 10.0, d => IsoTherms[idx].Speed = d / 10.0);
            }

            // Raised only on the read path, after all 13 values are stored, so handlers never see
            // a half-filled program.
            if (wrapper is ReaderWrapper)
                Updated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A flat, unscaled view in the same order as the wire: T0, Time0, Speed0, and so on up to
        /// T4, 13 values in all.
        /// </summary>
        public double[] Program
        {
            get
            {
                List<double> list = new List<double>();
                for (int i = 0; i < IsoTherms.Length; i++)
                {
                    var isothem = IsoTherms[i];
                    list.Add(isothem.Temperature);
                    if (i == IsoTherms.Length - 1)
                        break;
                    list.Add(isothem.Time);
                    list.Add(isothem.Speed);
                }
                return list.ToArray();
            }
            // Expects at least 13 values in that order. A shorter array throws
            // IndexOutOfRangeException partway, leaving the earlier isotherms already overwritten.
            // Extra values are ignored. Writes bypass SetProperty and Updated.
            set
            {
                var idx = 0;
                for (int i = 0; i < IsoTherms.Length; i++)
                {
                    // A ref local, so the assignments land in the array element rather than in a
                    // struct copy.
                    ref var isothem = ref IsoTherms[i];
                    isothem.Temperature = value[idx++];
                    if (i == IsoTherms.Length - 1)
                        break;
                    isothem.Time = value[idx++];
                    isothem.Speed = value[idx++];
                }
            }
        }

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        private byte _channel;
        /// <summary>
        /// Fixed at five entries; Serialize, Program and MaxLength all take their sizes from this
        /// length.
        /// </summary>
        private readonly IsoTherm[] _isotherms = new IsoTherm[5];
    }

    /// <summary>
    /// Reports the measured and controlled inlet temperatures for one channel, each as a UInt16
    /// scaled by 10; a raw 2005 reads back as 200.5.
    /// </summary>
    public class ProgrammingInletStatePacket : NotifyPropertyChanged, IPacket<byte>
    {
        public event EventHandler Updated = default!;

        private static readonly byte MaxLength = new Lazy<byte>(() => new ProgrammingInletMethodPacket().Length()).Value;
        private const byte Id = 149;

        byte IPacket<byte>.Id => Id;
        byte IPacket<byte>.MaxLength => MaxLength;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            // Measured comes before controlled on the wire, so swapping these two lines swaps the
            // values on both read and write.
            wrapper.AsUInt16(() => MeasuredTemperature * 10.0, d => MeasuredTemperature = d / 10.0);
            wrapper.AsUInt16(() => ControlledTemperature * 10.0, d => ControlledTemperature = d / 10.0);

            if (wrapper is ReaderWrapper)
                Updated?.Invoke(this, EventArgs.Empty);
        }

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        public double MeasuredTemperature
        {
            get => _measuredTemperature;
            set => SetProperty(ref _measuredTemperature, value);
        }

        public double ControlledTemperature
        {
            get => _controlledTemperature;
            set => SetProperty(ref _controlledTemperature, value);
        }

        private byte _channel;
        private double _measuredTemperature;
        private double _controlledTemperature;
    }

    /// <summary>
    /// Sets one cabinet temperature per channel, sent after the Channel byte as a UInt16 scaled by
    /// 10, so 45.0 goes out as 450.
    /// </summary>
    public class ThermoCabinetMethodPacket : NotifyPropertyChanged, IPacket<byte>
    {
        public event EventHandler Updated = default!;

        private static readonly byte MaxLength = new Lazy<byte>(() => new ThermoCabinetMethodPacket().Length()).Value;
        private const byte Id = 150;

        byte IPacket<byte>.Id => Id;
        byte IPacket<byte>.MaxLength => MaxLength;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            wrapper.AsUInt16(() => Temperature * 10.0, d => Temperature = d / 10.0);

            if (wrapper is ReaderWrapper)
                Updated?.Invoke(this, EventArgs.Empty);
        }

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        public double Temperature
        {
            get => _temperature;
            set => SetProperty(ref _temperature, value);
        }

        private byte _channel;
        private double _temperature;
    }

    /// <summary>
    /// Reads five heater temperatures for one channel, each a UInt16 scaled by 10, following the
    /// Channel byte.
    /// </summary>
    public class ThermoCabinetStatePacket : NotifyPropertyChanged, IPacket<byte>
    {
        public event EventHandler Updated = default!;

        /// <summary>
        /// This length is measured from this packet's own layout.
        /// </summary>
        private static readonly byte MaxLength = new Lazy<byte>(() => new ThermoCabinetStatePacket().Length()).Value;
        private const byte Id = 151;

        byte IPacket<byte>.Id => Id;
        byte IPacket<byte>.MaxLength => MaxLength;

        /// <summary>
        /// The heater fields after Channel appear in wire order, so reordering these lines changes
        /// the layout.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            wrapper.AsUInt16(() => Heater1Temperature * 10.0, d => Heater1Temperature = d / 10.0);
            wrapper.AsUInt16(() => Heater2Temperature * 10.0, d => Heater2Temperature = d / 10.0);
            wrapper.AsUInt16(() => Heater3Temperature * 10.0, d => Heater3Temperature = d / 10.0);
            wrapper.AsUInt16(() => Heater4Temperature * 10.0, d => Heater4Temperature = d / 10.0);
            wrapper.AsUInt16(() => HeaterMainTemperature * 10.0, d => HeaterMainTemperature = d / 10.0);

            if (wrapper is ReaderWrapper)
                Updated?.Invoke(this, EventArgs.Empty);
        }

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        public double Heater1Temperature
        {
            get => _heater1Temperature;
            set => SetProperty(ref _heater1Temperature, value);
        }

        public double Heater2Temperature
        {
            get => _heater2Temperature;
            set => SetProperty(ref _heater2Temperature, value);
        }

        public double Heater3Temperature
        {
            get => _heater3Temperature;
            set => SetProperty(ref _heater3Temperature, value);
        }

        public double Heater4Temperature
        {
            get => _heater4Temperature;
            set => SetProperty(ref _heater4Temperature, value);
        }

        public double HeaterMainTemperature
        {
            get => _heaterMainTemperature;
            set => SetProperty(ref _heaterMainTemperature, value);
        }

        public double Support
        {
            get => _support;
            set => SetProperty(ref _support, value);
        }

        public double Ground
        {
            get => _ground;
            set => SetProperty(ref _ground, value);
        }

        public ThermoCabinetAlarms Alarms
        {
            get => _alarms;
            set => SetProperty(ref _alarms, value);
        }

        private byte _channel;
        private double _heater1Temperature;
        private double _heater2Temperature;
        private double _heater3Temperature;
        private double _heater4Temperature;
        private double _heaterMainTemperature;
        private double _support;
        private double _ground;
        private ThermoCabinetAlarms _alarms;
    }

    /// <summary>
    /// A full desorber method for one channel. It mixes single bytes, two-byte values built with
    /// BitConverter, and two three-byte times. Its field order in Serialize is the byte layout.
    /// </summary>
    public class ThermoDesorberMethodPacket : NotifyPropertyChanged, IPacket<byte>
    {
        public event EventHandler Updated = default!;

        /// <summary>
        /// Maps a panel index of 0 to 3 to the device speed codes 5, 10, 15 and 20, and back.
        /// </summary>
        private static class HeatingSpeedConverter
        {
            private static readonly List<byte> _speeds = new List<byte> { 5, 10, 15, 20 };
            /// <summary>
            /// An index at or past the list size gives 0; for example, 2 gives 15 but 7 gives 0.
            /// </summary>
            public static byte ConvertToDeviceItems(byte value)
            {
                if (value >= _speeds.Count)
                    return 0;
                return _speeds[value];
            }
            /// <summary>
            /// IndexOf returns -1 for a code not in the list, and the byte cast turns that into 255
            /// in an unchecked context; reading a code of 0 therefore yields 255.
            /// </summary>
            public static byte ConvertToPanelItems(byte value)
            {
                return (byte)_speeds.IndexOf(value);
            }
        }

        private static readonly byte MaxLength = new Lazy<byte>(() => new ThermoDesorberMethodPacket().Length()).Value;
        private const byte Id = 152;

        byte IPacket<byte>.Id => Id;
        byte IPacket<byte>.MaxLength => MaxLength;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            wrapper.AsByte(() => MethodNumber, b => MethodNumber = b);
            wrapper.AsByte(() => InjectionsCount, b => InjectionsCount = b);
            wrapper.AsByte(() => TapTemperature, b => TapTemperature = b);
            wrapper.AsByte(() => TransferLineTemperature, b => TransferLineTemperature = b);
            // Each gas selection takes one byte, the main gas before the blowing gas.
            wrapper.AsByte(() => GasType, type => GasType = type);
            wrapper.AsByte(() => BlowingGasType, type => BlowingGasType = type);
            // Booleans travel as 1 or 0; on read, any nonzero byte counts as true.
            wrapper.AsByte(() => WaitDesorbtion ? 1 : 0, i => WaitDesorbtion = i > 0);
            wrapper.AsByte(() => WaitForReady ? 1 : 0, i => WaitForReady = i > 0);
            // Packed into a single byte after scaling by 10, so 12.5 goes out as 125.
            wrapper.AsByte(() => Impermeability * 10.0, b => Impermeability = b / 10.0);
            wrapper.AsByte(() => Zummer ? 1 : 0, i => Zummer = i > 0);
            wrapper.AsByte(() => SaveConfig ? 1 : 0, i => SaveConfig = i > 0);
            // Two-byte values use BitConverter, so byte order follows the machine, low byte first
            // on little-endian. The UInt16 cast drops fractions, so 150.7 sends 150.
            wrapper.AsBytes(2, () => BitConverter.GetBytes((UInt16)TubeTempPreparing), bytes => TubeTempPreparing = BitConverter.ToUInt16(bytes, 0));
            // Carries a signed value in one byte: -5 becomes int -5, then sbyte -5, then byte 251,
            // and on read (sbyte)251 restores -5. Values outside -128 to 127 do not round-trip.
            wrapper.AsByte(() => (byte)(sbyte)(int)TrapTempLow, d => TrapTempLow = (sbyte)d);
            // Scaled by 10 before the UInt16 cast, so a pressure of 2.5 sends 25 and reads back as
            // 2.5.
            wrapper.AsBytes(2, () => BitConverter.GetBytes((UInt16)(GasPressure * 10.0)), bytes => GasPressure = BitConverter.ToUInt16(bytes, 0) / 10.0);
            wrapper.AsBytes(2, () => BitConverter.GetBytes((UInt16)StabTime), bytes => StabTime = BitConverter.ToUInt16(bytes, 0));
            wrapper.AsBytes(2, () => BitConverter.GetBytes((UInt16)TubeTempDesorbtion), bytes => TubeTempDesorbtion = BitConverter.ToUInt16(bytes, 0));
            wrapper.AsByte(() => DesorbtionFlow, d => DesorbtionFlow = d);
            wrapper.AsBytes(2, () => BitConverter.GetBytes((UInt16)DesorbtionTime), bytes => DesorbtionTime = BitConverter.ToUInt16(bytes, 0));
            wrapper.AsBytes(2, () => BitConverter.GetBytes((UInt16)TrapTempHigh), bytes => TrapTempHigh = BitConverter.ToUInt16(bytes, 0));
            // HeatingSpeed holds the panel index; the device receives the mapped code, and a read
            // maps it back to an index.
            wrapper.AsByte(() => HeatingSpeedConverter.ConvertToDeviceItems(HeatingSpeed), b => HeatingSpeed = HeatingSpeedConverter.ConvertToPanelItems(b));
            wrapper.AsBytes(2, () => BitConverter.GetBytes((UInt16)HeatingTime), bytes => HeatingTime = BitConverter.ToUInt16(bytes, 0));
            wrapper.AsBytes(2, () => BitConverter.GetBytes((UInt16)TubeTempCleaning), bytes => TubeTempCleaning = BitConverter.ToUInt16(bytes, 0));
            wrapper.AsByte(() => CleaningFlow, d => CleaningFlow = d);
            // A three-byte int: the first three bytes of GetBytes are sent, and a zero byte is
            // appended on read to rebuild four bytes. On little-endian, 100000 (0x0186A0) goes out
            // as A0 86 01. Values above 16777215 or below zero lose the top byte and do not
            // round-trip.
            wrapper.AsBytes(3, () => BitConverter.GetBytes(Cleaningtime).Take(3).ToArray(), bytes => Cleaningtime = BitConverter.ToInt32(bytes.Concat(new byte[] { 0 }).ToArray(), 0));
            // Uses the same three-byte encoding as Cleaningtime.
            wrapper.AsBytes(3, () => BitConverter.GetBytes(WaitingTime).Take(3).ToArray(), bytes => WaitingTime = BitConverter.ToInt32(bytes.Concat(new byte[] { 0 }).ToArray(), 0));

            if (wrapper is ReaderWrapper)
                Updated?.Invoke(this, EventArgs.Empty);
        }

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        public byte MethodNumber
        {
            get => _methodNumber;
            set => SetProperty(ref _methodNumber, value);
        }

        public byte InjectionsCount
        {
            get => _injectionsCount;
            set => SetProperty(ref _injectionsCount, value);
        }

        public double TapTemperature
        {
            get => _tapTemperature;
            set => SetProperty(ref _tapTemperature, value);
        }

        public double TransferLineTemperature
        {
            get => _transferLineTemperature;
            set => SetProperty(ref _transferLineTemperature, value);
        }

        public TdsGasType GasType
        {
            get => _gasType;
            set => SetProperty(ref _gasType, value);
        }

        public TdsGasType BlowingGasType
        {
            get => _blowingGasType;
            set => SetProperty(ref _blowingGasType, value);
        }

        public bool WaitDesorbtion
        {
            get => _waitDesorbtion;
            set => SetProperty(ref _waitDesorbtion, value);
        }

        public bool WaitForReady
        {
            get => _waitForReady;
            set => SetProperty(ref _waitForReady, value);
        }

        public double Impermeability
        {
            get => _impermeability;
            set => SetProperty(ref _impermeability, value);
        }

        public bool Zummer
        {
            get => _zummer;
            set => SetProperty(ref _zummer, value);
        }

        public bool SaveConfig
        {
            get => _saveConfig;
            set => SetProperty(ref _saveConfig, value);
        }

        public double TubeTempPreparing
        {
            get => _tubeTempPreparing;
            set => SetProperty(ref _tubeTempPreparing, value);
        }

        /// <summary>
        /// Kept as a double but sent as a signed byte via int, so any fraction is dropped on send.
        /// </summary>
        public double TrapTempLow
        {
            get => _trapTempLow;
            set => SetProperty(ref _trapTempLow, value);
        }

        public double GasPressure
        {
            get => _gasPressure;
            set => SetProperty(ref _gasPressure, value);
        }

        /// <summary>
        /// Sent as an unsigned two-byte value, so only 0 to 65535 can survive the UInt16 cast
        /// unchanged.
        /// </summary>
        public int StabTime
        {
            get => _stabTime;
            set => SetProperty(ref _stabTime, value);
        }

        public double TubeTempDesorbtion
        {
            get => _tubeTempDesorbtion;
            set => SetProperty(ref _tubeTempDesorbtion, value);
        }

        public double DesorbtionFlow
        {
            get => _desorbtionFlow;
            set => SetProperty(ref _desorbtionFlow, value);
        }

        public int DesorbtionTime
        {
            get => _desorbtionTime;
            set => SetProperty(ref _desorbtionTime, value);
        }

        public double TrapTempHigh
        {
            get => _trapTempHigh;
            set => SetProperty(ref _trapTempHigh, value);
        }

        /// <summary>
        /// Holds the index 0 to 3 into the converter's speed list, not the device speed code
        /// itself.
        /// </summary>
        public byte HeatingSpeed
        {
            get => _heatingSpeed;
            set => SetProperty(ref _heatingSpeed, value);
        }

        public int HeatingTime
        {
            get => _heatingTime;
            set => SetProperty(ref _heatingTime, value);
        }

        public double TubeTempCleaning
        {
            get => _tubeTempCleaning;
            set => SetProperty(ref _tubeTempCleaning, value);
        }

        public double CleaningFlow
        {
            get => _cleaningFlow;
            set => SetProperty(ref _cleaningFlow, value);
        }

        /// <summary>
        /// Serialized in three bytes, so only 0 to 16777215 comes back unchanged.
        /// </summary>
        public int Cleaningtime
        {
            get => _cleaningtime;
            set => SetProperty(ref _cleaningtime, value);
        }

        public int WaitingTime
        {
            get => _waitingTime;
            set => SetProperty(ref _waitingTime, value);
        }


        private byte _channel;
        private byte _methodNumber;
        private byte _injectionsCount;
        private double _tapTemperature;
        private double _transferLineTemperature;
        private TdsGasType _gasType;
        private TdsGasType _blowingGasType;
        private bool _waitDesorbtion;
        private bool _waitForReady;
        private double _impermeability;
        private bool _zummer;
        private bool _saveConfig;
        private double _tubeTempPreparing;
        private double _trapTempLow;
        private double _gasPressure;
        private int _stabTime;
        private double _tubeTempDesorbtion;
        private double _desorbtionFlow;
        private int _desorbtionTime;
        private double _trapTempHigh;
        private byte _heatingSpeed;
        private int _heatingTime;
        private double _tubeTempCleaning;
        private double _cleaningFlow;
        private int _cleaningtime;
        private int _waitingTime;
    }
}
