/*
 * Reports valve state: one byte of eight on/off flags unpacked through ByteToBoolArrayHelper, a
 * ValveStatus byte, two padding bytes, 16-bit CycleIndex and ResidueDigree values and four padding
 * bytes. Every field goes through its notifying setter, and a read ends with RaiseUpdated once
 * every property holds the new values.
 */
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia {

	public class ValveStatusPacket : PacketBase {

		protected override byte P {
			get {
				return 0x2;
			}
		}
		protected override byte C {
			get {
				return 0x80; 
			}
		}

		public override void Serialize(Wrapper wrapper) {

			// The unpacked flags go through the property setter, unlike ValveOutputPacket, which
			// writes its backing field directly.
			wrapper.AsByte(() => ByteToBoolArrayHelper.ToByte(this.ValvesIsOn), b => this.ValvesIsOn = ByteToBoolArrayHelper.ToBoolArray(b));

			wrapper.AsByte(() => (byte)this.ValveStatus, b => this.ValveStatus = (ValveStatus)b);

			// The padding keeps CycleIndex and ResidueDigree at fixed offsets after the two
			// leading bytes.
			wrapper.Skip(2);

			wrapper.AsUInt16(() => this.CycleIndex, obj => this.CycleIndex = obj);

			wrapper.AsUInt16(() => this.ResidueDigree, obj => this.ResidueDigree = obj);

			wrapper.Skip(4);

			if (wrapper is ReaderWrapper) {
				this.RaiseUpdated();
			}
		}

		public string ValvesIsOnPropertyName = "ValvesIsOn";

		private bool[] _valvesIsOn = new bool[8];

		public bool[] ValvesIsOn
		{
		get {
		return _valvesIsOn;
		}
		set {
		SetProperty_NetCore(ref this._valvesIsOn, value, this.ValvesIsOnPropertyName);
		}
}


		public string ValveStatusPropertyName = "ValveStatus";

		ValveStatus _valveStatus = default(ValveStatus);

		public ValveStatus ValveStatus
		{
		get {
		return _valveStatus;
		}
		set {
		SetProperty_NetCore(ref this._valveStatus, value, this.ValveStatusPropertyName);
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


		public string ResidueDigreePropertyName = "ResidueDigree";

		ushort _residueDigree = default(ushort);

		public ushort ResidueDigree
		{
		get {
		return _residueDigree;
		}
		set {
		SetProperty_NetCore(ref this._residueDigree, value, this.ResidueDigreePropertyName);
		}
}

	}
}
