/*
 * Carries one channel byte plus a block of raw data, 64 bytes by default, and lets a packet list
 * route incoming data to the instance whose Channel matches. SelectPacket peeks at the channel,
 * and IsEqualsWith treats two packets with the same channel as the same packet. Length lets the
 * block size follow the received size.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.PM2
{
	public class DataPacket : NotifyPropertyChanged, IExtraIdPacket<byte>, IVariableLengthPacket
	{
		private const byte Id = 0x55;
		public const int DataBlockLength = 64;
		private byte _channel;
		private byte[] _data = new byte[DataBlockLength];

		public DataPacket() : base() {}

		public byte Channel { get => _channel; set => SetProperty(ref _channel, value); }
		public byte[] Data { get => _data; set => SetProperty(ref _data, value); }

		public void Serialize(Wrapper wrapper)
        {
			wrapper.AsByte(() => Channel, b => Channel = b);
			wrapper.AsBytes(Data.Length, () => Data, bytes => Data = bytes);
			if(wrapper is ReaderWrapper)
            {
				PacketHelper.RaiseUpdated(Updated, this);
            }
        }

		public event EventHandler? Updated;

		byte IPacket<byte>.Id => Id;
		byte IPacket<byte>.MaxLength => MaxLength;

		/// <summary>
		/// Reads the channel byte, then steps back one byte so the chosen packet's Serialize reads
		/// it again. Returns null when no DataPacket in source has that channel.
		/// </summary>
		public IPacket<byte>? SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
        {
            byte channel = 0;
			wrapper.AsByte(() => channel, b => channel = b);
			wrapper.Back(1);
            return source.OfType<DataPacket>().FirstOrDefault(p => p.Channel == channel);
        }

        bool IExtraIdPacket<byte>.IsEqualsWith(IPacket<byte> packet)
        {
            if(packet is not DataPacket other)
            {
                return false;
            }
            return other.Channel == Channel;
        }

        /// <summary>
        /// Reports two bytes more than Data. Setting 66 resizes Data to 64, keeping existing bytes
        /// and zero-filling any growth, and a value below 2 makes Array.Resize throw. The field is
        /// assigned directly, so Data's setter does not run.
        /// </summary>
        public int Length
        {
			get { return Data.Length + 2; }
			set { Array.Resize(ref _data, value - 2); }
        }

		/// <summary>
		/// Called in static form because the instance Length property hides the extension method's
		/// call syntax. It is measured with the default 64-byte block.
		/// </summary>
		private static readonly byte MaxLength = new Lazy<byte>(() => BinarySerializableExtension.Length(new DataPacket())).Value;
	}
}
