/*
 * Sets or reports a heater's working pattern: a command byte, the heater, two skipped bytes, then
 * Temperature and ExtremeTemperature as 32-bit counts of thousandths. Serialize uses one field
 * order for both directions and raises Updated after a read. GetNewInstance supplies
 * HeaterPacketBase with a fresh instance of this type.
 */
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia {
	class WorkingPatternPacket : HeaterPacketBase {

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
				return 0x20; 
			}
		}

		public override void Serialize(Wrapper wrapper) {

			// Command comes first and Heater second, so the heater sits in the second byte here.
			wrapper.AsByte(() => this.Command, b => this.Command = b);

			wrapper.AsByte(() => (byte)this.Heater, heaters => this.Heater = (Heaters)heaters);

			// The two skipped bytes put both temperatures at fixed offsets after the command and
			// heater bytes.
			wrapper.Skip(2);

			// A Temperature of 180.25 is sent as 180250, and a received 180250 divided by 1000.0
			// gives 180.25 again; unlike HeatingStatusNotificationPacket, no Math.Round is applied
			// before the conversion.
			wrapper.AsUInt32(() => this.Temperature * 1000, d => this.Temperature = d / 1000.0);

			// Uses the same thousandths scaling as Temperature.
			wrapper.AsUInt32(() => this.ExtremeTemperature * 1000, d => this.ExtremeTemperature = d / 1000.0);

			if (wrapper is ReaderWrapper) {
				this.RaiseUpdated();
			}
		}

		public string CommandPropertyName = "Command";

		byte _command = default(byte);

		public byte Command
		{
		get {
		return _command;
		}
		set {
		SetProperty_NetCore(ref this._command, value, this.CommandPropertyName);
		}
}


		public string B2PropertyName = "B2";

		byte _b2 = default(byte);

		public byte B2
		{
		get {
		return _b2;
		}
		set {
		SetProperty_NetCore(ref this._b2, value, this.B2PropertyName);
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


		public string TemperaturePropertyName = "Temperature";

		double _temperature = default(double);

		public double Temperature
		{
		get {
		return _temperature;
		}
		set {
		SetProperty_NetCore(ref this._temperature, value, this.TemperaturePropertyName);
		}
}


		public string ExtremeTemperaturePropertyName = "ExtremeTemperature";

		double _extremeTemperature = default(double);

		public double ExtremeTemperature
		{
		get {
		return _extremeTemperature;
		}
		set {
		SetProperty_NetCore(ref this._extremeTemperature, value, this.ExtremeTemperaturePropertyName);
		}
}


		protected override HeaterPacketBase GetNewInstance() {
			return new WorkingPatternPacket();
		}
	}
}
