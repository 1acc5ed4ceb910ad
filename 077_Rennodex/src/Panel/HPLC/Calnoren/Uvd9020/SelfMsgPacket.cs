/*
 * Device message reporting that a value changed. It carries the message type, old and new values,
 * and an error code. Serialize places each field at a fixed offset through a single Wrapper used
 * for both reading and writing. After a read it raises Updated. MaxLength is measured lazily, once
 * per type, from a default instance.
 */
using System;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Uvc9020;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    /// <summary>
    ///     Пакет сообщения прибора об изменении значения
    /// </summary>
    public class SelfMsgPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;

        /// <summary>
        ///     тип сообщения
        /// </summary>
        private MessageType _message;

        /// <summary>
        ///     старое значение
        /// </summary>
        private MessageSubtype _oldValue;

        /// <summary>
        ///     новое значение
        /// </summary>
        private MessageSubtype _newValue;

        /// <summary>
        ///     код ошибки
        /// </summary>
        private ErrorCode _errorCode;

        string IComposite.Id => _id;

        uint IPacket.Code => 590341;

        long IPacket.MaxLength => MaxLength.Value;

        /// <summary>
        ///     создание нового экземпляра SelfMsgPacket
        /// </summary>
        public SelfMsgPacket(string id = nameof(SelfMsgPacket))
        {
            _id = id;
        }

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Each field is preceded by a Seek to a fixed offset: the message byte at 0, the old
            // value at 2, the new 16-bit value at 4, and the error code at 8. Bytes 1, 6 and 7 are
            // therefore never touched, and each field's offset comes from its Seek rather than
            // from the fields before it.
            wrapper.Seek(0).AsByte(() => Message, v => Message = v);
            wrapper.Seek(2).AsUInt16(() => OldValue, v => OldValue = v);
            wrapper.Seek(4).AsUInt16(() => NewValue, v => NewValue = v);
            wrapper.Seek(8).AsUInt32(() => ErrorCode, v => ErrorCode = v);
            // Updated is raised only after a read, once every field has been set.
            if(wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        /// <summary>
        ///     тип сообщения
        /// </summary>
        public MessageType Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        /// <summary>
        ///     старое значение
        /// </summary>
        public MessageSubtype OldValue
        {
            get => _oldValue;
            set => SetProperty(ref _oldValue, value);
        }

        /// <summary>
        ///     новое значение
        /// </summary>
        public MessageSubtype NewValue
        {
            get => _newValue;
            set => SetProperty(ref _newValue, value);
        }

        /// <summary>
        ///     код ошибки
        /// </summary>
        public ErrorCode ErrorCode
        {
            get => _errorCode;
            set => SetProperty(ref _errorCode, value);
        }

        /// <summary>
        /// The first access builds a throwaway default instance and measures it; later accesses
        /// reuse the cached length.
        /// </summary>
        private static readonly Lazy<long> MaxLength =
            new Lazy<long>(() => new SelfMsgPacket(nameof(SelfMsgPacket)).Length());

        public event Action<IPacket> Updated;

        private void RaiseUpdated() => Updated?.Invoke(this);
    }
}
