/*
 * Models a self-message packet with code 590597. One Serialize method binds a message type, old
 * and new values and an error code to a binary Wrapper, through getter/setter pairs for both
 * directions. Each field sits at a fixed offset reached with Seek rather than packed in sequence.
 * A read then raises Updated so subscribers see the whole packet at once.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Oven9030;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{

  public class SelfMsgPacket : NotifyPropertyChanged, IPacket
  {
    private readonly string _id;

    uint IPacket.Code => 590597;
    long IPacket.MaxLength => MaxLength.Value;

    string IComposite.Id => _id;

    void IBinarySerializable.Serialize(Wrapper wrapper)
    {
      // Layout: message type byte at offset 0, OldValue at 2, NewValue at 4, 32-bit ErrorCode at
      // 8; the seeks skip bytes 1, 6 and 7.
      wrapper.Seek(0).AsByte<MessageType>(() => Message, v => Message = v);
      wrapper.Seek(2).AsUInt16(() => OldValue, v => OldValue = v);
      wrapper.Seek(4).AsUInt16(() => NewValue, v => NewValue = v);
      wrapper.Seek(8).AsUInt32<ErrorCode>(() => ErrorCode, v => ErrorCode = v);
      // Fires only on reads, once all four fields are set.
      if (wrapper is ReaderWrapper)
        RaiseUpdated();
    }

    public event Action<IPacket> Updated;

    private void RaiseUpdated() => Updated?.Invoke(this);

    [MeasuredParameter] public MessageType Message { get => _message; set => SetProperty(ref _message, value); }
    [MeasuredParameter] public ushort OldValue { get => _oldValue; set => SetProperty(ref _oldValue, value); }
    [MeasuredParameter] public ushort NewValue { get => _newValue; set => SetProperty(ref _newValue, value); }
    [MeasuredParameter] public ErrorCode ErrorCode { get => _errorCode; set => SetProperty(ref _errorCode, value); }

    private MessageType _message;
    private ushort _oldValue;
    private ushort _newValue;
    private ErrorCode _errorCode;

    public SelfMsgPacket(string id = "SelfMsgPacket")
    {
      _id = id;
    }

    /// <summary>
    /// Lazy, so the length is measured once from a default instance when IPacket.MaxLength is first
    /// read.
    /// </summary>
    private static readonly Lazy<long> MaxLength = new (() => new SelfMsgPacket("SelfMsgPacket").Length());
  }
}
