using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
	/// <summary>
	/// A one-byte command followed by every remaining byte of the message as its payload.
	/// </summary>
	public class ChromatographCommandPacket : NotifyPropertyChanged, IPacket<byte>
    {
		private const byte Id = 0x54;
		private byte[] _data;
		private ChromatographCommands _command;
		public string DataPropertyName = "Data";

		public ChromatographCommandPacket() : base() {}
		public byte[] Data { get => _data; set => SetProperty(ref _data, value, DataPropertyName); }
		public event EventHandler? Updated;

		public ChromatographCommands Command { get => _command; set => SetProperty(ref _command, value); }

		public void Serialize(Wrapper wrapper)
        {
			wrapper.AsByte(() => Command, command => Command = command);
			// The payload takes up whatever is left after the command byte, so it must stay last
			// and is recreated when reading, or when no payload has been set yet.
			if (wrapper is ReaderWrapper || Data == null)
				Data = new byte[wrapper.Size - wrapper.Position];
			for (int i = 0; i < Data.Length; i++)
            {
				int idx = i;
				wrapper.AsByte(() => Data[idx], b => Data[idx] = b);
			}

			if(wrapper is ReaderWrapper)
            {
				PacketHelper.RaiseUpdated(Updated, this);
			}
		}

		byte IPacket<byte>.Id => Id;
		byte IPacket<byte>.MaxLength => MaxLength;

		/// <summary>
		/// Measured from a default instance, whose payload length depends on the wrapper that the
		/// measurement uses.
		/// </summary>
		private static readonly byte MaxLength = new Lazy<byte>(() => new ChromatographCommandPacket().Length()).Value;
	}
}
