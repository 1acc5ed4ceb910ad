/*
 * Exchanges an equilibration time for one heater: the heater byte, three padding bytes, the 32-bit
 * EquilibrationTime and four trailing padding bytes, in that order for both directions.
 * GetNewInstance lets HeaterPacketBase obtain a fresh object of this concrete type.
 */
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia {

	class HeatingEquilibrationTimePacket : HeaterPacketBase {

		protected override byte M {
			get {
				return 0x72;
			}
		}
		protected override byte P {
			get {
				return 0x1;
			}
		}
		protected override byte C {
			get {
				return 0x23; 
			}
		}

		public override void Serialize(Wrapper wrapper) {

			wrapper.AsByte(() => (byte)this.Heater, b => this.Heater = (Heaters)b);

			// The padding keeps EquilibrationTime at a fixed offset; dropping it would misread the
			// time from the wrong bytes.
			wrapper.Skip(3);

            wrapper.AsUInt32(() => this.EquilibrationTime, u => this.EquilibrationTime = u);

			wrapper.Skip(4);

			if (wrapper is ReaderWrapper) {
				this.RaiseUpdated();
			}
		}

		public string EquilibrationTimePropertyName = "EquilibrationTime";

		uint _equilibrationTime = default(uint);

		public uint EquilibrationTime
		{
		get {
		return _equilibrationTime;
		}
		set {
		SetProperty_NetCore(ref this._equilibrationTime, value, this.EquilibrationTimePropertyName);
		}
}


		protected override HeaterPacketBase GetNewInstance() {
			return new HeatingEquilibrationTimePacket();
		}
	}
}
