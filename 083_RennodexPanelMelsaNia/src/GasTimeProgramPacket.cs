/*
 * Carries a gas channel selection in a body made of a constant zero byte, one channel byte and ten
 * skipped bytes, and raises Updated after a read.
 */
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia {

	class GasTimeProgramPacket : PacketBase {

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

			// Writes a constant 0 and discards whatever value arrives on read.
			wrapper.AsByte(() => 0, i => { });

			// The cast to GasChannel3 does not validate, so an undefined byte value is stored as
			// it is.
			wrapper.AsByte(() => (byte)this.GasChannel, b => this.GasChannel = (GasChannel3)b);

			wrapper.Skip(10);

			if (wrapper is ReaderWrapper) {
				this.RaiseUpdated();
			}
		}

		public string GasChannelPropertyName = "GasChannel";

		GasChannel3 _gasChannel = default(GasChannel3);

		public GasChannel3 GasChannel
		{
		get {
		return _gasChannel;
		}
		set {
		SetProperty_NetCore(ref this._gasChannel, value, this.GasChannelPropertyName);
		}
}

	}
}
