using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// Header written before each packet by PacketSerializer; the protocol's header class decides
    /// the layout in Serialize.
    /// </summary>
    public abstract class HeaderPacket<T> : NotifyPropertyChanged, IBinarySerializable
    {
        private T _id;
        private byte _length;

        /// <summary>
        /// Id of the packet that follows.
        /// </summary>
        public T Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        /// <summary>
        /// Length in bytes of the packet body that follows.
        /// </summary>
        public byte Length
        {
            get => _length;
            set => SetProperty(ref _length, value);
        }

        public abstract void Serialize(Wrapper wrapper);
    }
}
