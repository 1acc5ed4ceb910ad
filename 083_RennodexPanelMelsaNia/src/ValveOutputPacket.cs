/*
 * Packs eight valve on/off flags into one byte through ByteToBoolArrayHelper and skips the other
 * eleven bytes of the body.
 */
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia {

	class ValveOutputPacket : PacketBase {

		protected override byte P {
			get {
				return 0x2;
			}
		}
		protected override byte C {
			get {
				return 0x20; 
			}
		}

		public override void Serialize(Wrapper wrapper) {

			// Assigns the backing field directly, so a read changes ValvesIsOn without a property
			// notification or a RaiseUpdated call.
			wrapper.AsByte(() => ByteToBoolArrayHelper.ToByte(_valvesIsOn), b => _valvesIsOn = ByteToBoolArrayHelper.ToBoolArray(b));

			wrapper.Skip(11);
		}

		public string ValvesIsOnPropertyName = "ValvesIsOn";

		private bool[] _valvesIsOn = new bool[8];

		public bool[] ValvesIsOn
		{
		get {
		return _valvesIsOn;
		}
}

	}
}
