/*
 * Holds a stage byte and a uint duration that raise property-change notifications. Serialize
 * passes both through the wrapper, byte first and then uint, and raises Updated only when reading,
 * so handlers see both new values.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;
using System;

namespace Rennodex.Panel.MSD
{
    public class StatePacket : NotifyPropertyChanged, IPacket<uint>
    {
        private const int Id = 0x100;
        private const int UiId = 0x14;

        public event EventHandler Updated;

        uint IPacket<uint>.Id => UiId;

        public int UIId { get; set; } = UiId;

        public byte MaxLength => this.Length();

        private byte _stage;

        public byte Stage
        {
            get { return _stage; }
            set { SetProperty(ref _stage, value); }
        }

        private uint _duration1s;

        public uint Duration1s
        {
            get { return _duration1s; }
            set { SetProperty(ref _duration1s, value); }
        }

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Stage, d => Stage = d);
            wrapper.AsUInt32(() => Duration1s, d => Duration1s = d);
            if (wrapper is ReaderWrapper)
                Updated?.Invoke(this, EventArgs.Empty);
        }

        public bool IsEqualsWith(IPacket<uint> packet)
        {
            // Another packet matches only if it is a StatePacket with the same interface Id and
            // the same UIId, which can be changed on each instance.
            return packet is StatePacket result && packet.Id == ((IPacket<uint>)this).Id && result.UIId == UIId;
        }
    }
}
