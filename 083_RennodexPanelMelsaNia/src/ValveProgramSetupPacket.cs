/*
 * Describes one valve program entry: serial number, valve number, one padding byte, a 32-bit Time
 * and four padding bytes. As an IExtraIdPacket it tells packets apart by valve number.
 * SelectPacket peeks at the incoming valve byte to pick the matching instance, and IsEqualsWith
 * compares two packets the same way.
 */
using Rennodex.Panel.MelsaNia.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.MelsaNia {

	class ValveProgramSetupPacket : PacketBase, IExtraIdPacket {

		protected override byte P {
			get {
				return 0x0;
			}
		}
		protected override byte C {
			get {
				return 0x22; 
			}
		}

		public override void Serialize(Wrapper wrapper) {

			wrapper.AsByte(() => this.SerialNo, b => this.SerialNo = b);

			wrapper.AsByte(() => this.ValveNo, b => this.ValveNo = b);

			wrapper.Skip(1);

			wrapper.AsUInt32(() => this.Time, u => this.Time = u);

			wrapper.Skip(4);

			if (wrapper is ReaderWrapper) {
				this.RaiseUpdated();
			}
		}

		public string SerialNoPropertyName = "SerialNo";

		byte _serialNo = default(byte);

		public byte SerialNo
		{
		get {
		return _serialNo;
		}
		set {
		SetProperty_NetCore(ref this._serialNo, value, this.SerialNoPropertyName);
		}
}


		public string ValveNoPropertyName = "ValveNo";

		byte _valveNo = default(byte);

		public byte ValveNo
		{
		get {
		return _valveNo;
		}
		set {
		SetProperty_NetCore(ref this._valveNo, value, this.ValveNoPropertyName);
		}
}


		public string ActionPropertyName = "Action";

		byte _action = default(byte);

		public byte Action
		{
		get {
		return _action;
		}
		set {
		SetProperty_NetCore(ref this._action, value, this.ActionPropertyName);
		}
}


		public string TimePropertyName = "Time";

		uint _time = default(uint);

		public uint Time
		{
		get {
		return _time;
		}
		set {
		SetProperty_NetCore(ref this._time, value, this.TimePropertyName);
		}
}


		public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper) {
			
			var valveNo = 0;

			// Steps past the serial number byte to reach the valve number.
			wrapper.Skip(1);

			wrapper.AsByte(() => valveNo, i => valveNo = i);

			// Rewinds the two bytes just consumed, so the chosen packet's Serialize starts at the
			// first byte of the body.
			wrapper.Back(2);

			// For a body starting 07 03, valveNo is 3 and the first packet with ValveNo 3 is
			// returned; with no match the result is null.
			return source.OfType<ValveProgramSetupPacket>().FirstOrDefault(p => p.ValveNo == valveNo);
		}

		public bool IsEqualsWith(IPacket packet) {
			// Only the type and the valve number count, so entries that differ in serial number or
			// Time still compare equal.
			return packet is ValveProgramSetupPacket && ((ValveProgramSetupPacket)packet).ValveNo == this.ValveNo;
		}
	}
}
