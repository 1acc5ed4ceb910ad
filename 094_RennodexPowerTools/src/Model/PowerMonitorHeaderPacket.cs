/*
 * Header of a single byte, its Id, which Serialize reads and writes.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.PowerTools.Model
{
	public class PowerMonitorHeaderPacket : HeaderPacket<byte>
	{
		public override void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte(() => Id, b => Id = b);
		}
	}
}
