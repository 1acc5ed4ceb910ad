/*
 * Maps a fixed-layout message body onto five notifying properties: three AuxHeating bytes, B3 and
 * the 32-bit D1. Serialize walks the fields in wire order with paired getter and setter lambdas,
 * so one call sequence describes the layout for both writing and reading. The M, P and C overrides
 * supply constant header values. Each property setter goes through SetProperty_NetCore with its
 * matching name field, and a read ends with RaiseUpdated once every field is filled.
 */
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia {

	class AuxHeatingPacket : PacketBase {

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
				return 0x22; 
			}
		}

		/// <summary>
		/// The call order here is the byte layout, so moving or removing any call shifts every
		/// later field in both directions.
		/// </summary>
		public override void Serialize(Wrapper wrapper) {

			wrapper.AsByte(() => this.AuxHeating1, b => this.AuxHeating1 = b);

			wrapper.AsByte(() => this.AuxHeating2, b => this.AuxHeating2 = b);

			wrapper.AsByte(() => this.AuxHeating3, b => this.AuxHeating3 = b);

			wrapper.AsByte(() => this.B3, b => this.B3 = b);

			wrapper.AsUInt32(() => this.D1, b => this.D1 = b);

			if (wrapper is ReaderWrapper) {
				this.RaiseUpdated();
			}
		}

		public string AuxHeating1PropertyName = "AuxHeating1";

		byte _auxHeating1 = default(byte);

		public byte AuxHeating1
		{
		get {
		return _auxHeating1;
		}
		set {
		SetProperty_NetCore(ref this._auxHeating1, value, this.AuxHeating1PropertyName);
		}
}


		public string AuxHeating2PropertyName = "AuxHeating2";

		byte _auxHeating2 = default(byte);

		public byte AuxHeating2
		{
		get {
		return _auxHeating2;
		}
		set {
		SetProperty_NetCore(ref this._auxHeating2, value, this.AuxHeating2PropertyName);
		}
}


		public string AuxHeating3PropertyName = "AuxHeating3";

		byte _auxHeating3 = default(byte);

		public byte AuxHeating3
		{
		get {
		return _auxHeating3;
		}
		set {
		SetProperty_NetCore(ref this._auxHeating3, value, this.AuxHeating3PropertyName);
		}
}


		public string B3PropertyName = "B3";

		byte _b3 = default(byte);

		public byte B3
		{
		get {
		return _b3;
		}
		set {
		SetProperty_NetCore(ref this._b3, value, this.B3PropertyName);
		}
}


		public string D1PropertyName = "D1";

		uint _d1 = default(uint);

		public uint D1
		{
		get {
		return _d1;
		}
		set {
		SetProperty_NetCore(ref this._d1, value, this.D1PropertyName);
		}
}

	}
}
