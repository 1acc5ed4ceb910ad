/*
 * Holds one channel's taps settings: valve, methanizer and MSD temperatures, sampling and analysis
 * times, an injection count, a prelaunch value and three tap programs of four times each.
 * Serialize both reads and writes in one fixed field order and raises Updated after a read.
 * SelectPacket and IsEqualsWith identify an instance by its channel byte, which is why Channel is
 * the first field.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.PM2
{
    public class TapsPacket : NotifyPropertyChanged, IExtraIdPacket<byte>
    {
        private double _samplingValveTemperature;
        private double _samplingTime;
        private double _analysisTime;
        private ushort _injectionsCount;
        private double _switchingValveTemperature;

        /// <summary>
        /// Three programs of four times each; Serialize splits them so that the third comes after
        /// MsdTemperature.
        /// </summary>
        private readonly double[][] _tapsPrograms = new double[][]
        {
            new double[4],
            new double[4],
            new double[4]
        };

        private double _methanizerTemperature;
        private TapsPrelaunch _tapsPrelaunch;
        private double _msdTemperature;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            // Temperatures travel as tenths (85.5 becomes 855) and times as multiples of 60 (2.5
            // becomes 150).
            wrapper.AsUInt16(() => SamplingValveTemperature * 10, d => SamplingValveTemperature = d / 10);
            wrapper.AsUInt16(() => SamplingTime * 60, d => SamplingTime = d / 60);
            wrapper.AsUInt16(() => AnalysisTime * 60, d => AnalysisTime = d / 60);
            wrapper.AsUInt16(() => InjectionsCount, i => InjectionsCount = i);
            wrapper.AsUInt16(() => SwitchingValveTemperature * 10, d => SwitchingValveTemperature = d / 10);

            // Stops before the last program: only programs 0 and 1 go here, and program 2 is sent
            // after MsdTemperature at the end.
            for (var i = 0; i < _tapsPrograms.Length - 1; i++)
            {
                for (var c = 0; c < _tapsPrograms[i].Length; c++)
                {
                    // Copies of the loop indices, so each lambda captures this iteration's values
                    // rather than the shared loop variables.
                    var fi = i;
                    var fj = c;

                    wrapper.AsUInt16(() => _tapsPrograms[fi][fj] * 60, d => _tapsPrograms[fi][fj] = d / 60);
                }
            }

            wrapper.AsUInt16(() => MethanizerTemperature * 10, d => MethanizerTemperature = d / 10);
            wrapper.AsByte(() => TapsPrelaunch, state => TapsPrelaunch = state);
            wrapper.AsUInt16(() => MsdTemperature * 10, d => MsdTemperature = d / 10);

            // The third program closes the frame; moving this loop changes the wire layout.
            for (var c = 0; c < _tapsPrograms[2].Length; c++)
            {
                var fj = c;

                wrapper.AsUInt16(() => _tapsPrograms[2][fj] * 60, d => _tapsPrograms[2][fj] = d / 60);
            }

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

        public double SamplingTime
        {
            get => _samplingTime;
            set => SetProperty(ref _samplingTime, value);
        }

        public double AnalysisTime
        {
            get => _analysisTime;
            set => SetProperty(ref _analysisTime, value);
        }

        public ushort InjectionsCount
        {
            get => _injectionsCount;
            set => SetProperty(ref _injectionsCount, value);
        }

        public double SwitchingValveTemperature
        {
            get => _switchingValveTemperature;
            set => SetProperty(ref _switchingValveTemperature, value);
        }

        /// <summary>
        /// Returns the live array, so callers edit programs in place, and such edits raise no
        /// property change.
        /// </summary>
        public double[][] TapsPrograms => _tapsPrograms;

        public double MethanizerTemperature
        {
            get => _methanizerTemperature;
            set => SetProperty(ref _methanizerTemperature, value);
        }

        public TapsPrelaunch TapsPrelaunch
        {
            get => _tapsPrelaunch;
            set => SetProperty(ref _tapsPrelaunch, value);
        }

        public double MsdTemperature
        {
            get => _msdTemperature;
            set => SetProperty(ref _msdTemperature, value);
        }

        byte IPacket<byte>.Id => Id;

        byte IPacket<byte>.MaxLength => MaxLength;

        public event EventHandler Updated;

        public IPacket<byte> SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
        {
            var channel = (byte)0;

            wrapper.AsByte(() => channel, b => channel = b);
            // Rewinds the peeked channel byte so the matched packet's Serialize reads it again; a
            // missing match yields null.
            wrapper.Back(1);

            return source.OfType<TapsPacket>().FirstOrDefault(p => p.Channel == channel);
        }

        bool IExtraIdPacket<byte>.IsEqualsWith(IPacket<byte> packet)
        {
            // Two packets count as the same only when both are TapsPacket and share a channel.
            return packet is TapsPacket actual && actual.Channel == Channel;
        }

        private const byte Id = 0x8C;

        /// <summary>
        /// Computed once for the type from a default instance.
        /// </summary>
        private static readonly byte MaxLength = new Lazy<byte>(() => new TapsPacket().Length()).Value;
        private byte _channel;
    }
}
