/*
 * Holds four single identification bytes followed by an eight-byte block. Serialize reads or
 * writes them in that order, with the wrapper deciding the direction, and raises Updated after a
 * read.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
	public class IdentifyPacket : NotifyPropertyChanged, IPacket<byte>
    {
		private const byte Id = 0x53;
		public IdentifyPacket() : base()
        {
		}

		private byte _code1;
		private byte _code2;
		private byte _code3;
		private byte _code4;
		/// <summary>
		/// Eight bytes, matching the fixed count passed to AsBytes, so a default instance measures
		/// the full length.
		/// </summary>
		private byte[] _codes = new byte[8];

		public void Serialize(Wrapper wrapper)
        {
			wrapper.AsByte(() => Code1, b => Code1 = b);
			wrapper.AsByte(() => Code2, b => Code2 = b);
			wrapper.AsByte(() => Code3, b => Code3 = b);
			wrapper.AsByte(() => Code4, b => Code4 = b);
			// On a read, Codes is assigned through its setter with the bytes from the wrapper,
			// rather than having values written into the current array.
			wrapper.AsBytes(8, () => Codes, bytes => Codes = bytes);

			if(wrapper is ReaderWrapper)
            {
				PacketHelper.RaiseUpdated(Updated, this);
			}
		}
		public byte Code1 { get => _code1; set => SetProperty(ref _code1, value); }
        public byte Code2 { get => _code2; set => SetProperty(ref _code2, value); }
        public byte Code3 { get => _code3; set => SetProperty(ref _code3, value); }
        public byte Code4 { get => _code4; set => SetProperty(ref _code4, value); }
        public byte[] Codes { get => _codes; set => SetProperty(ref _codes, value); }

		public event EventHandler? Updated;

		byte IPacket<byte>.Id => Id;
		byte IPacket<byte>.MaxLength => MaxLength;

		private static readonly byte MaxLength = new Lazy<byte>(() => new IdentifyPacket().Length()).Value;
	}
}
