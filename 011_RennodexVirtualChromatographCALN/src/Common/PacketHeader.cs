/*
 * Header written before every packet body. Six uint fields are serialized in declaration order,
 * and one Serialize method serves both reading and writing, so the field order is the wire layout.
 */
using System;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Common
{
	internal class PacketHeader : IPacket
	{
		public uint Length { get; set; }

		public uint DeviceId { get; set; }

		public uint Code { get; set; }

        public uint EventIndex { get; set; }

		public uint SlotOffset { get; set; }

		public uint SlotLength { get; set; }

		/// <summary>
		/// Through IPacket the header reports code 0, while the public Code holds the code of the
		/// packet it describes.
		/// </summary>
		uint IPacket.Code
		{
			get { return 0; }
		}

		long IPacket.MaxLength
		{
			get { return MaxLength.Value; }
		}

		string IComposite.Id
		{
			get { return "PacketHeader"; }
		}
		
		void IBinarySerializable.Serialize(Wrapper wrapper)
		{
			wrapper.AsUInt32(() => Length, v => Length = v);
			wrapper.AsUInt32(() => DeviceId, v => DeviceId = v);
			wrapper.AsUInt32(() => Code, v => Code = v);
		    wrapper.AsUInt32(() => EventIndex, v => EventIndex = v);
            wrapper.AsUInt32(() => SlotOffset, v => SlotOffset = v);
			wrapper.AsUInt32(() => SlotLength, v => SlotLength = v);
		}

		/// <summary>
		/// Computed once from a default header and shared by all instances.
		/// </summary>
		private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new PacketHeader().Length());
	}
}
