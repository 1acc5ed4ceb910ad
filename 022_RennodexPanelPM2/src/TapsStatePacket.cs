/*
 * Holds one channel's taps state readings: temperatures, an injection count, a configuration word,
 * and a rotation time and a level for each of two taps. Serialize uses one fixed field order for
 * both reading and writing and raises Updated after a read. SelectPacket peeks the leading channel
 * byte to find the matching instance. IsEqualsWith treats packets of this type as equal when their
 * channels match.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.PM2
{
    public class TapsStatePacket : NotifyPropertyChanged, IPacket<byte>
    {
        private double _samplingValveTemperature;
        private int _injectionsCount;
        private double _switchingValveTemperature;
        private double _methanizerTemperature;
        private TapsConfig _tapsConfig;
        private double _msdTemperature;
        /// <summary>
        /// Rotation times and levels for the two taps; these four fields close the frame, tap 1
        /// before tap 2.
        /// </summary>
        private double _tap1RotationTime;
        private double _tap1Level;
        private double _tap2RotationTime;
        private double _tap2Level;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            // Temperatures travel as tenths: 21.5 is sent as 215.
            wrapper.AsUInt16(() => SamplingValveTemperature * 10, d => SamplingValveTemperature = d / 10);
            wrapper.AsUInt16(() => InjectionsCount, i => InjectionsCount = i);
            wrapper.AsUInt16(() => SwitchingValveTemperature * 10, d => SwitchingValveTemperature = d / 10);
            wrapper.AsUInt16(() => MethanizerTemperature * 10, d => MethanizerTemperature = d / 10);
            // Sent unscaled as a 16-bit word.
            wrapper.AsUInt16(() => TapsConfig, config => TapsConfig = config);
            wrapper.AsUInt16(() => MsdTemperature * 10, d => MsdTemperature = d / 10);
            // Rotation times are multiplied by 20 on the wire, so 2.5 becomes 50.
            wrapper.AsUInt16(() => Tap1RotationTime * 20, d => Tap1RotationTime = d / 20);
            // Levels are scaled by 1024/2560, that is 0.4: a level of 100 is sent as 40, and
            // reading 40 gives 40 × 2560 / 1024 = 100.
            wrapper.AsUInt16(() => Tap1Level * 1024 / 2560, d => Tap1Level = (d * 2560) / 1024);
            wrapper.AsUInt16(() => Tap2RotationTime * 20, d => Tap2RotationTime = d / 20);
            wrapper.AsUInt16(() => Tap2Level * 1024 / 2560, d => Tap2Level = (d * 2560) / 1024);

            // Listeners are told only after a read, once all eleven fields hold new values.
            if (wrapper is ReaderWrapper)
            {
                Updated?.Invoke(this, EventArgs.Empty);
            }
        }

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        public double SamplingValveTemperature
        {
            get => _samplingValveTemperature;
            set => SetProperty(ref _samplingValveTemperature, value);
        }

        public int InjectionsCount
        {
            get => _injectionsCount;
            set => SetProperty(ref _injectionsCount, value);
        }

        public double SwitchingValveTemperature
        {
            get => _switchingValveTemperature;
            set => SetProperty(ref _switchingValveTemperature, value);
        }

        public double MethanizerTemperature
        {
            get => _methanizerTemperature;
            set => SetProperty(ref _methanizerTemperature, value);
        }

        public TapsConfig TapsConfig
        {
            get => _tapsConfig;
            set => SetProperty(ref _tapsConfig, value);
        }

        public double MsdTemperature
        {
            get => _msdTemperature;
            set => SetProperty(ref _msdTemperature, value);
        }

        public double Tap1RotationTime
        {
            get => _tap1RotationTime;
            set => SetProperty(ref _tap1RotationTime, value);
        }

        public double Tap1Level
        {
            get => _tap1Level;
            set => SetProperty(ref _tap1Level, value);
        }

        public double Tap2RotationTime
        {
            get => _tap2RotationTime;
            set => SetProperty(ref _tap2RotationTime, value);
        }

        public double Tap2Level
        {
            get => _tap2Level;
            set => SetProperty(ref _tap2Level, value);
        }

        byte IPacket<byte>.Id => Id;

        byte IPacket<byte>.MaxLength => MaxLength;

        public event EventHandler Updated;

        public IPacket<byte> SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
        {
            var channel = (byte)0;

            wrapper.AsByte(() => channel, b => channel = b);
            // Steps back over the channel byte so the selected packet's Serialize reads the frame
            // from its start; the result is null when no instance has that channel.
            wrapper.Back(1);

            return source.OfType<TapsStatePacket>().FirstOrDefault(p => p.Channel == channel);
        }

        public bool IsEqualsWith(IPacket<byte> packet)
        {
            return packet is TapsStatePacket actual && actual.Channel == Channel;
        }

        private const byte Id = 0x8D;

        /// <summary>
        /// Serialized length of a default instance, computed once for the type.
        /// </summary>
        private static readonly byte MaxLength = new Lazy<byte>(() => new TapsStatePacket().Length()).Value;
        private byte _channel;
    }
}
