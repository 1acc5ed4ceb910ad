/*
 * Sends a fixed body of a zero byte, the constant 33 and ten skipped bytes; it reads nothing back
 * and raises no Updated event.
 */
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia {

	class ValveClearTimeProgramPacket : PacketBase {

		protected override byte P {
			get {
				return 0x0;
			}
		}
		protected override byte C {
			get {
				return 0x20; 
			}
		}

		public override void Serialize(Wrapper wrapper) {

			wrapper.AsByte(() => 0, i => { });

			wrapper.AsByte(() => 33, i => { });

			wrapper.Skip(10);
		}
	}
}
