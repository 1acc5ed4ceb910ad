/*
 * Holds the settings of detector cell 1 (frequency, signal offset, time constant and inversion)
 * and moves them to and from the wire through Serialize. Serialize raises Updated after a read so
 * listeners can react. ConfigPacket2 reuses all of this and changes only NumCell, which is also
 * returned as SubId.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class ConfigPacket1 : NotifyPropertyChanged, IUpdatablePacket, ISubIdPacket
    {
        private byte _frequency;

        private byte _signalOffset;

        private byte _timeConst;

        private byte _inversion;

        private byte _numCell;

        /// <summary>
        /// The id is TxPacketId.ConfCell1, and ConfigPacket2 inherits it, so on the wire the two
        /// packets differ only in the NumCell byte.
        /// </summary>
        private byte _id = (int)TxPacketId.ConfCell1;

        public ConfigPacket1()
        {
            NumCell = 1;
        }

        /// <summary>
        /// NumCell goes first, then the four settings at one byte each. Each call pairs a getter
        /// with a setter, so this one method serves both reading and writing.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => NumCell, b => NumCell = b);
            wrapper.AsByte(() => Frequency, frequency => Frequency = frequency);
            wrapper.AsByte(() => SignalOffset, signalOffset => SignalOffset = signalOffset);
            wrapper.AsByte(() => TimeConst, timeConst => TimeConst = timeConst);
            wrapper.AsByte(() => Inversion, inversion => Inversion = inversion);
            
            // Updated fires only after a read, never when the packet is being sent.
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        [IgnoreParameter]
        public byte Id { get => _id; set => _id = value; }

        [AssignedParameter]
        public byte Frequency { get => _frequency; set => SetProperty(ref _frequency, value); }

        [AssignedParameter]
        public byte SignalOffset { get => _signalOffset; set => SetProperty(ref _signalOffset, value); }

        [AssignedParameter]
        public byte TimeConst { get => _timeConst; set => SetProperty(ref _timeConst, value); }

        [AssignedParameter]
        public byte Inversion { get => _inversion; set => SetProperty(ref _inversion, value); }

        [IgnoreParameter]
        public byte NumCell { get => _numCell; set => SetProperty(ref _numCell, value); }

        public event Action<IUpdatablePacket> Updated;
        protected virtual void RaiseUpdated()
        {
            Updated?.Invoke(this);
        }

        public byte SubId => NumCell;
    }
}
