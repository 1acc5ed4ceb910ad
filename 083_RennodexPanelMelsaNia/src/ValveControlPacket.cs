/*
 * Carries a valve control command and a cycle index in a fixed layout: the command byte, three
 * padding bytes, a 16-bit CycleIndex and six padding bytes. Both directions use this order, and a
 * read ends with RaiseUpdated.
 */
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia {

	class ValveControlPacket : PacketBase {

		protected override byte P {
			get {
				return 0x2;
			}
		}
		protected override byte C {
			get {
				return 0x22; 
			}
		}

		public override void Serialize(Wrapper wrapper) {

			// The byte is cast straight to ValveControl, so unknown values are kept without any
			// check.
			wrapper.AsByte(() => (byte)this.ValveControl, b => this.ValveControl = (ValveControl)b);

			wrapper.Skip(3);

			wrapper.AsUInt16(() => this.CycleIndex, obj => this.CycleIndex = obj);

			wrapper.Skip(6);

			if (wrapper is ReaderWrapper) {
				this.RaiseUpdated();
			}
		}

		public string ValveControlPropertyName = "ValveControl";

		ValveControl _valveControl = default(ValveControl);

		public ValveControl ValveControl
		{
		get {
		return _valveControl;
		}
		set {
		SetProperty_NetCore(ref this._valveControl, value, this.ValveControlPropertyName);
		}
}


		public string CycleIndexPropertyName = "CycleIndex";

		ushort _cycleIndex = default(ushort);

		public ushort CycleIndex
		{
		get {
		return _cycleIndex;
		}
		set {
		SetProperty_NetCore(ref this._cycleIndex, value, this.CycleIndexPropertyName);
		}
}

	}
}
