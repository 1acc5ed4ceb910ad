/*
 * Carries one CAN payload for packet id 21 and moves it through a shared Wrapper that either reads
 * or writes, depending on its concrete type. Serialize handles the fields in a fixed order: type,
 * capacity, then exactly Capacity data bytes. Capacity must therefore be known before Data is
 * processed. After a read, it raises Updated so listeners can pick up the new values.
 */
using System;
using System.ComponentModel;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;

namespace Rennodex.Panel.MSD
{
    class CanPacket : NotifyPropertyChanged, IPacket<uint>
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public const uint Id = 21;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsUInt32(() => CanType, u => CanType = u);
            wrapper.AsUInt32(() => Capacity, u => Capacity = u);
            // The byte count comes from the Capacity handled just above; for example, Capacity 8
            // means exactly 8 data bytes.
            wrapper.AsBytes((int)Capacity, () => Data, bytes => Data = bytes);
            if (wrapper is WriterWrapper)
            {
                // Four zero bytes are appended after the payload only when writing.
                wrapper.AsBytes(4, () => new byte[4], bytes => {});
            }

            if (wrapper is ReaderWrapper)
            {
                // Raised only after a read, once every field already holds the incoming values.
                Updated?.Invoke(this, EventArgs.Empty);
            }
        }

        uint IPacket<uint>.Id => Id;

        public byte MaxLength => this.Length();
        public event EventHandler Updated;

        private uint _canType;
        public static string CanTypePropertyName = "CanType";
        public uint CanType
        {
            get => _canType;
            set => SetProperty(ref _canType, value, CanTypePropertyName);
        }

        private byte[] _data;
        public static string DataPropertyName = "Data";
        public byte[] Data
        {
            get => _data;
            set => SetProperty(ref _data, value, DataPropertyName);
        }

        private uint _capacity;
        public static string CapacityPropertyName = "Capacity";
        public uint Capacity
        {
            get => _capacity;
            set => SetProperty(ref _capacity, value, CapacityPropertyName);
        }
    }
}
