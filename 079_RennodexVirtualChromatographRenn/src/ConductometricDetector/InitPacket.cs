/*
 * Empty packet with id 0x00; Serialize maps no fields, so only the id identifies it.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector
{
	class InitPacket : IPacket
	{
		#region IPacket Members

		public InitPacket()
		{
			Id = 0x00;
		}

		public void Serialize(Wrapper wrapper)
		{
		}

		public byte Id { get; set; }
		#endregion
	}
}
