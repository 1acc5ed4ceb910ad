/*
 * Models the self-message packet with code 0x906405: a message type, an old and a new 16-bit
 * value, and an error code. Each field is placed at a fixed offset through Seek, so any gap
 * between fields is filled by skipped bytes. MaxLength comes from serializing a default instance
 * once.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    internal class SelfMsgPacket : NotifyPropertyChanged, IPacket

    {
        #region MaxLength
        /// <summary>
        /// Evaluated once per type, from a default instance.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new SelfMsgPacket().Length());
        #endregion

        #region Code

        uint IPacket.Code => 0x906405;

        long IPacket.MaxLength => MaxLength.Value;
        #endregion

        #region Id

        private readonly string _id;

        string IComposite.Id => _id;
        #endregion

        #region IComposite Members
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Seek(0) does nothing at the start. After a one-byte field, Seek(2) skips one padding
            // byte.
            wrapper.Seek(0).AsByte(() => Message, v => Message = v);
            wrapper.Seek(2).AsUInt16(() => OldValue, v => OldValue = v);
            wrapper.Seek(4).AsUInt16(() => NewValue, v => NewValue = v);
            // Offsets 4 to 8 hold NewValue and any padding, and the error code starts at 8. Seek
            // throws if an earlier field has already passed 8.
            wrapper.Seek(8).AsUInt32(() => ErrorCode, v => ErrorCode = v);
        }
        #endregion
        #region Message property

        private MessageType _message;

        public MessageType Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }
        #endregion

        #region OldValue property

        private ushort _oldValue;

        public ushort OldValue
        {
            get { return _oldValue; }
            set { SetProperty(ref _oldValue, value); }
        }
        #endregion

        #region NewValue property

        private ushort _newValue;

        public ushort NewValue
        {
            get { return _newValue; }
            set { SetProperty(ref _newValue, value); }
        }
        #endregion

        #region ErrorCode property

        private ErrorCode _errorCode;

        public ErrorCode ErrorCode
        {
            get { return _errorCode; }
            set { SetProperty(ref _errorCode, value); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Sets only the id; the wire fields keep their defaults until they are read.
        /// </summary>
        public SelfMsgPacket(string id = "SelfMsgPacket")
        {
            _id = id;
        }
        #endregion
    }
}
