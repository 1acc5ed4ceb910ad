/*
 * Wraps one packet as a device: Packets yields exactly that packet, and FlatParams is built from
 * it with a filter that accepts every property.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model
{
	class PacketDevice : NotifyPropertyChanged, IDevice<byte>
	{
		private readonly IPacket<byte> _packet;
		private readonly FlatParams<byte> _flatParams;

		public PacketDevice(IPacket<byte> packet, IInstrument instrument)
		{
			_packet = packet;
			_flatParams = new(_packet, instrument, info => true);
		}

		public IEnumerable<IPacket<byte>> Packets => new[] {_packet};

		public FlatParams<byte> FlatParams => _flatParams;

		public void Dispose()
		{
		}
	}
}
