/*
 * Models one configuration packet (id 0x44) and moves it to and from bytes in one fixed order. The
 * packet covers sixteen detectors, two column pairs, eight start entries and a pressure sensor
 * offset. Serialize runs the same sequence of wrapper calls for reading and for writing: each call
 * gets a getter for output and a setter for input. Most small enum settings travel as 4-bit
 * nibbles, two per byte, with the lower index in the high nibble. After a read, even one that
 * fails partway, Updated fires so listeners can refresh from the new values.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Per-detector settings; ConfigPacket packs each of these three values into a nibble it shares
    /// with the neighbouring detector.
    /// </summary>
    public class DetectorConfig : NotifyPropertyChanged
    {
        private Frequency _frequency;
        private DetectorStart _start;
        private DetectorThermostat _thermostat;
        public Frequency Frequency
        {
            get => _frequency;
            set => SetProperty(ref _frequency, value, "frequency");
        }

        public DetectorStart Start
        {
            get => _start;
            set => SetProperty(ref _start, value);
        }

        public DetectorThermostat Thermostat
        {
            get => _thermostat;
            set => SetProperty(ref _thermostat, value);
        }
    }

    public class ConfigPacket : NotifyPropertyChanged, IPacket<byte>
    {
        private const byte Id = 0x44;
        private const int DetectorsCount = 16;
        /// <summary>
        /// The constructor fills this with sixteen instances, so Serialize can index any detector
        /// without null checks; the pairwise loops step by two through this count.
        /// </summary>
        private readonly DetectorConfig[] _detectors;
        /// <summary>
        /// Eight start entries, split across two places in the packet.
        /// </summary>
        private readonly Start[] _starts = new Start[8];
        private ConfigSign _sign;
        private double _columnLength;
        private double _columnDiameter;
        private double _column2Length;
        private double _column2Diameter;
        private ConfigSign2 _sign2;
        private double _pressureSensorOffset;
        private ConfigSign3 _sign3;

        public ConfigPacket()
        {
            _detectors = new DetectorConfig[DetectorsCount];
            for (var i = 0; i < DetectorsCount; i++)
            {
                _detectors[i] = new DetectorConfig();
            }
        }

        public Start[] Starts => _starts;

        public void Serialize(Wrapper wrapper)
        {
            try
            {
                wrapper.AsByte(() => Sign, sign => Sign = sign);

                // Eight bytes, one per detector pair: for frequencies 3 and 5 on detectors 0 and 1
                // the byte is 0x35, and reading 0x35 gives 0x35 >> 4 = 3 and 0x35 & 0xf = 5.
                for (int i = 0; i < DetectorsCount; i += 2)
                {
                    // Each iteration gets its own copy of the index, because lambdas capture the
                    // for-loop variable, which is shared across iterations.
                    int i1 = i;
                    wrapper.AsByte(() => ((byte) Detectors[i1].Frequency << 4) | (byte) Detectors[i1 + 1].Frequency, f =>
                    {
                        Detectors[i1].Frequency = (Frequency) (f >> 4);
                        Detectors[i1 + 1].Frequency = (Frequency) (f & 0xf);
                    });
                }

                for (int i = 0; i < DetectorsCount; i += 2)
                {
                    int i1 = i;
                    wrapper.AsByte(() => ((byte) Detectors[i1].Start << 4) | (byte) Detectors[i1 + 1].Start, f =>
                    {
                        Detectors[i1].Start = (DetectorStart) (f >> 4);
                        Detectors[i1 + 1].Start = (DetectorStart) (f & 0xf);
                    });
                }
            
                // Column sizes travel multiplied by 100, so a raw 250 reads back as 2.5.
                wrapper.AsUInt16(() => ColumnLength * 100, d => ColumnLength = d / 100);
                wrapper.AsUInt16(() => ColumnDiameter * 100, d => ColumnDiameter = d / 100);
                wrapper.AsUInt16(() => Column2Length * 100, d => Column2Length = d / 100);
                wrapper.AsUInt16(() => Column2Diameter * 100, d => Column2Diameter = d / 100);

                wrapper.AsByte(() => ((byte)Starts[0] << 4) | (byte) Starts[1], f =>
                {
                    Starts[0] = (Start) (f >> 4);
                    Starts[1] = (Start) (f & 0xf);
                });

                for (int i = 0; i < DetectorsCount; i += 2)
                {
                    int i1 = i;
                    wrapper.AsByte(() => ((byte) Detectors[i1].Thermostat << 4) | (byte) Detectors[i1 + 1].Thermostat, f =>
                    {
                        Detectors[i1].Thermostat = (DetectorThermostat) (f >> 4);
                        Detectors[i1 + 1].Thermostat = (DetectorThermostat) (f & 0xf);
                    });
                }

                wrapper.AsByte(() => Sign2, sign2 => Sign2 = sign2);

                // Starts at index 2 because entries 0 and 1 were already packed ahead of the
                // thermostats; pairs (2,3), (4,5) and (6,7) take three bytes.
                for (int i = 2; i < _starts.Length; i += 2)
                {
                    int i1 = i;
                    wrapper.AsByte(() => ((byte) Starts[i1] << 4) | (byte) Starts[i1 + 1], f =>
                    {
                        Starts[i1] = (Start) (f >> 4);
                        Starts[i1 + 1] = (Start) (f & 0xf);
                    });
                }

                // The pressure offset is the only field sent as a single-precision float.
                wrapper.AsSingle(() => PressureSensorOffset, f => PressureSensorOffset = f);

                wrapper.AsByte(() => Sign3, sign => Sign3 = sign);

                // A negative Sign3 left after the read or write is replaced with Valve4Off.
                if (Sign3 < 0)
                    Sign3 = ConfigSign3.Valve4Off;
            }
            finally
            {
                // This sits in finally, so a read that throws partway still raises Updated with
                // whatever fields were already set.
                if (wrapper is ReaderWrapper)
                    PacketHelper.RaiseUpdated(Updated, this);
            }
        }

        public event EventHandler? Updated;

        /// <summary>
        /// Raises StartChannelUpdated on demand, independent of any serialization.
        /// </summary>
        internal void KickUpdated()
        {
            PacketHelper.RaiseUpdated(StartChannelUpdated, this);
        }

        public event EventHandler? StartChannelUpdated;

        public ConfigSign Sign
        {
            get => _sign;
            set => SetProperty(ref _sign, value);
        }

        public DetectorConfig[] Detectors => _detectors;

        public double ColumnLength
        {
            get => _columnLength;
            set => SetProperty(ref _columnLength, value);
        }

        public double ColumnDiameter
        {
            get => _columnDiameter;
            set => SetProperty(ref _columnDiameter, value);
        }

        public double Column2Length
        {
            get => _column2Length;
            set => SetProperty(ref _column2Length, value);
        }

        public double Column2Diameter
        {
            get => _column2Diameter;
            set => SetProperty(ref _column2Diameter, value);
        }

        public ConfigSign2 Sign2
        {
            get => _sign2;
            set => SetProperty(ref _sign2, value);
        }

        public double PressureSensorOffset
        {
            get => _pressureSensorOffset;
            set => SetProperty(ref _pressureSensorOffset, value);
        }

        public ConfigSign3 Sign3
        {
            get => _sign3;
            set => SetProperty(ref _sign3, value);
        }

        byte IPacket<byte>.Id => Id;
        /// <summary>
        /// Measured once, when the type is initialized, by running Length() on a default instance.
        /// </summary>
        private static readonly byte MaxLength = new Lazy<byte>(() => new ConfigPacket().Length()).Value;
        byte IPacket<byte>.MaxLength => MaxLength;
    }
}
