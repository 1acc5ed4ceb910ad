/*
 * Maps a temperature, a start channel and a sign byte to and from a packet. The temperature is
 * stored as a ushort in tenths.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
	public class MsdPacket : NotifyPropertyChanged, IPacket<byte>
    {
		/// <summary>
		/// Declared as int, but the value fits in a byte, so the constant converts implicitly for
		/// IPacket&lt;byte&gt;.Id.
		/// </summary>
		private const int Id = 0x56;
		private double _temperature;
		private byte _startChannel;
		private byte _sign;

		public MsdPacket() : base() {}
		public double Temperature { get => _temperature; set => SetProperty(ref _temperature, value); }
		public byte StartChannel { get => _startChannel; set => SetProperty(ref _startChannel, value); }
        public byte Sign { get => _sign; set => SetProperty(ref _sign, value); }

		public void Serialize(Wrapper wrapper)
        {
			// Tenths are used on the wire: 23.5 is sent as 235 and read back as 235 / 10 = 23.5.
			wrapper.AsUInt16(() => Temperature * 10, d => Temperature = d / 10);
			wrapper.AsByte(() => StartChannel, b => StartChannel = b);
			wrapper.AsByte(() => Sign, b => Sign = b);
			if(wrapper is ReaderWrapper)
            {
				PacketHelper.RaiseUpdated(Updated, this);
			}
		}

		public event EventHandler? Updated;

		byte IPacket<byte>.Id => Id;
		byte IPacket<byte>.MaxLength => MaxLength;

		private static readonly byte MaxLength = new Lazy<byte>(() => new MsdPacket().Length()).Value;
	}
}
