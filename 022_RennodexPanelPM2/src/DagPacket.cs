/*
 * Maps message 0x83 for one channel: an injection number, a temperature and two times, all
 * two-byte fields after the one-byte channel. Serialize runs in both directions through
 * getter/setter pairs. SelectPacket picks the matching channel's instance by peeking at the first
 * byte, and after a read Updated is raised through the overridable RaiseUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    public class DagPacket : NotifyPropertyChanged, IExtraIdPacket<byte>
    {
        #region IPacket

        private const byte Id = 0x83;

        byte IPacket<byte>.Id => Id;

        private byte _channel;

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        private ushort _injectionsNumber;

        public ushort InjectionsNumber
        {
            get => _injectionsNumber;
            set => SetProperty(ref _injectionsNumber, value);
        }

        private double _temperature;

        public double Temperature
        {
            get => _temperature;
            set => SetProperty(ref _temperature, value);
        }

        private double _samplingTime;

        public double SamplingTime
        {
            get => _samplingTime;
            set => SetProperty(ref _samplingTime, value);
        }

        private double _analysisTime;

        public double AnalysisTime
        {
            get => _analysisTime;
            set => SetProperty(ref _analysisTime, value);
        }

        byte IPacket<byte>.MaxLength
        {
            get => MaxLength;
        }

        private static readonly byte MaxLength = new Lazy<byte>(() => new DagPacket().Length()).Value;

        public event EventHandler Updated;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            wrapper.AsUInt16(() => InjectionsNumber, obj => InjectionsNumber = obj);
            // Temperature goes in tenths: 36.6 is sent as 366, and 6553.5 is the largest value two
            // bytes can hold.
            wrapper.AsUInt16(() => Temperature * 10, d => Temperature = d/10);
            // The two times are sent unscaled, unlike Temperature, so any fraction in these
            // doubles has no place on the wire.
            wrapper.AsUInt16(() => SamplingTime, d => SamplingTime = d);
            wrapper.AsUInt16(() => AnalysisTime, d => AnalysisTime = d);

            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        public IPacket<byte> SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
        {
            var channel = (byte)0;
            wrapper.AsByte(() => channel, b => channel = b);
            wrapper.Back(1);
            return source.OfType<DagPacket>().FirstOrDefault(p => p.Channel == channel);
        }

        public bool IsEqualsWith(IPacket<byte> packet)
        {
            var other = packet as DagPacket;
            return other != null && other.Channel == Channel;
        }

        #endregion

        /// <summary>
        /// Virtual so a subclass can change or extend the notification; Serialize calls it only
        /// after reading.
        /// </summary>
        protected virtual void RaiseUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }
}
