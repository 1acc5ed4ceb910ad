/*
 * Decodes a device self-message for packet code 0x90105: a message type, an old and a new 16-bit
 * value, and an error code. Serialize seeks to fixed offsets and reads or writes each field
 * through getter/setter lambdas. After a read it raises Updated with the packet itself. Each
 * property raises change notification through SetProperty.
 */
using System;

using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
	public class SelfMsgPacket : NotifyPropertyChanged, IPacket, IComposite, IBinarySerializable
	{
		void IBinarySerializable.Serialize(Wrapper wrapper)
		{
			// Fixed offsets: the message byte sits at 0, the two 16-bit values at 2 and 4, and the
			// error code at 8. Bytes 1, 6 and 7 are skipped.
			wrapper.Seek(0)
				.AsByte(() => Message, v => Message = v);
			wrapper.Seek(2)
				.AsUInt16(() => OldValue, v => OldValue = v);
			wrapper.Seek(4)
				.AsUInt16(() => NewValue, v => NewValue = v);
			wrapper.Seek(8)
				.AsUInt32(() => ErrorCode, v => ErrorCode = v);

			if (wrapper is ReaderWrapper)
			{
				RaiseUpdated();
			}
		}

		public event Action<IPacket> Updated;

		private void RaiseUpdated()
		{
			Updated?.Invoke(this);
		}

		private readonly String _id;
		/// <summary>
		/// Length is taken once, lazily, from a default instance and shared by all instances.
		/// </summary>
		private static readonly Lazy<Int64> MaxLength = new Lazy<Int64>(() => new SelfMsgPacket().Length());
		private MessageType _message;
		private Int16 _oldValue;
		private Int16 _newValue;
		private ErrorCode _errorCode;

		UInt32 IPacket.Code => 0x90105;
		Int64 IPacket.MaxLength => MaxLength.Value;
		String IComposite.Id => _id;

		[MeasuredParameter]
		public MessageType Message
		{
			get => _message;
			set => SetProperty(ref _message, value);
		}

		[MeasuredParameter]
		public Int16 OldValue
		{
			get => _oldValue;
			set => SetProperty(ref _oldValue, value);
		}

		[MeasuredParameter]
		public Int16 NewValue
		{
			get => _newValue;
			set => SetProperty(ref _newValue, value);
		}

		[MeasuredParameter]
		public ErrorCode ErrorCode
		{
			get => _errorCode;
			set => SetProperty(ref _errorCode, value);
		}

		public SelfMsgPacket(String id="SelfMsgPacket")
		{
			_id = id;
		}
	}
}
