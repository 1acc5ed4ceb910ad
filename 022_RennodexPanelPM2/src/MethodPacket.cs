/*
 * Models the method packet (id 0x42): a 16-bit detector activity mask, two channel analysis times,
 * five thermostat temperatures and six gas values, plus an injections count when IsK7000 is set.
 * Serialize drives one fixed sequence through the wrapper in both directions, scaling decimals
 * into UInt16 values, and raises Updated after a read. Thermostats and gases are wrapped in small
 * notifying objects so each element reports its own changes.
 */
using System;
using System.Collections;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    public class MethodPacket : NotifyPropertyChanged, IPacket<byte>
    {
        private const byte Id = 0x42;

        public class Thermostat : NotifyPropertyChanged
        {
            private double _temperature;

            public double Temperature
            {
                get => _temperature;
                set => SetProperty(ref _temperature, value);
            }
        }

        public class Gas : NotifyPropertyChanged
        {
            private double _value;

            public double Value
            {
                get => _value;
                set => SetProperty(ref _value, value);
            }
        }

        private readonly Thermostat[] _thermostats;
        private readonly Gas[] _gases;
        private bool _isK7000;

        public MethodPacket()
        {
            // The five thermostats and six gases created here set how many UInt16 fields Serialize
            // sends for each.
            _thermostats = new Thermostat[5];
            for (var i = 0; i < _thermostats.Length; i++)
            {
                _thermostats[i] = new Thermostat();
            }

            _gases = new Gas[6];
            for (var i = 0; i < _gases.Length; i++)
            {
                _gases[i] = new Gas();
            }
        }

        public Gas[] Gases => _gases;
        public Thermostat[] Thermostats => _thermostats;

        public void Serialize(Wrapper wrapper)
        {
            // Two bytes hold the sixteen activity flags; on read, BitArray takes the low bit of
            // the first byte as index 0.
            wrapper.AsBytes(2, 
                () => GetBytesFromBitArray(new BitArray(DetectorsActivity)), 
                bytes => DetectorsActivity = new BitArray(bytes).Cast<bool>().ToArray());
                
            // Analysis times are stored ×60, so a raw 90 reads back as 1.5; temperatures and gases
            // use ×10.
            wrapper.AsUInt16(() => Channel1AnalysisTime * 60, d => Channel1AnalysisTime = d / 60);
            
            foreach (var thermostat in _thermostats)
            {
                wrapper.AsUInt16(() => thermostat.Temperature * 10, d => thermostat.Temperature = d / 10);
            }

            foreach (var gas in _gases)
            {
                // A NaN gas value is sent as 0.
                wrapper.AsUInt16(() => double.IsNaN(gas.Value) ? 0 : gas.Value * 10, d => gas.Value = d / 10);
            }

            wrapper.AsUInt16(() => Channel2AnalysisTime * 60, d => Channel2AnalysisTime = d / 60);

            // This UInt16 is present only when IsK7000 is true; on read its value becomes
            // InjectionsCount.
            if (IsK7000)
                wrapper.AsUInt16<ushort>(() => 1, obj => InjectionsCount = obj);

            if (wrapper is ReaderWrapper)
                PacketHelper.RaiseUpdated(Updated, this);
        }

        public bool IsK7000 => _isK7000;

        private ushort _injectionsCount;

        public string IsK7000PropertyName = nameof(IsK7000);
        public string InjectionsCountPropertyName = nameof(InjectionsCount);

        public ushort InjectionsCount
        {
            get => _injectionsCount;
            // Raises the change notification under the name held in InjectionsCountPropertyName.
            set => SetProperty(ref _injectionsCount, value, InjectionsCountPropertyName);
        }

        private static byte MaxLength = new Lazy<byte>(() => new MethodPacket().Length()).Value;

        /// <summary>
        /// BitArray.CopyTo packs eight flags per byte starting at the low bit; arrays over 32 bits
        /// are refused with ArgumentException.
        /// </summary>
        private byte[] GetBytesFromBitArray(BitArray bitArray)
        {
            if (bitArray.Length > 32)
                throw new ArgumentException("Argument length shall be at most 32 bits.");

            byte[] ret = new byte[bitArray.Length * 8];
            bitArray.CopyTo(ret, 0);

            return ret;
        }

        public event EventHandler? Updated;
        byte IPacket<byte>.Id => Id;

        private Detectors _detectors;

        public Detectors Detectors
        {
            get => _detectors;
            set => SetProperty(ref _detectors, value);
        }

        private bool[] _detectorsActivity = new bool[16];

        public bool[] DetectorsActivity
        {
            get => _detectorsActivity;
            set => SetProperty(ref _detectorsActivity, value);
        }

        private double _channel1AnalysisTime;

        public double Channel1AnalysisTime
        {
            get => _channel1AnalysisTime;
            // Passes through ToRange with bounds 0.1 and 18.2 × 60 = 1092; at the top, the ×60
            // wire value is 65520, just under the UInt16 maximum of 65535.
            set => SetProperty(ref _channel1AnalysisTime, value.ToRange(0.1d, 18.2 * 60));
        }

        private double _channel2AnalysisTime;

        public double Channel2AnalysisTime
        {
            get => _channel2AnalysisTime;
            set => SetProperty(ref _channel2AnalysisTime, value.ToRange(0.1d, 18.2 * 60));
        }

        byte IPacket<byte>.MaxLength => MaxLength;
    }
}
