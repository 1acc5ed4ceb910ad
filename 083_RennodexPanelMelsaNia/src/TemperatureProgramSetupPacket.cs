/*
 * Builds or parses one temperature program step for a heater: serial number, heater, rate, target
 * temperature and hold time, with the three doubles sent as scaled integers. Serialize handles
 * both directions in one field order and logs the decoded or outgoing values when the heater is
 * the oven. It raises Updated after a read, and GetNewInstance gives HeaterPacketBase a fresh
 * object of this type.
 */
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.MelsaNia {

    class TemperatureProgramSetupPacket : HeaterPacketBase {

		protected override byte M {
			get {
				return 0x72;
			}
		}
		protected override byte P {
			get {
				return 0x0;
			}
		}
		protected override byte C {
			get {
				return 0x21; 
			}
		}

		public override void Serialize(Wrapper wrapper) {

			wrapper.AsByte(() => this.SerialNumber, b => this.SerialNumber = b);

			wrapper.AsByte(() => (byte)this.Heater, b => this.Heater = (Heaters)b);

			// The rate travels in hundredths: 2.5 is sent as 250, and a received 250 becomes 2.5.
			wrapper.AsUInt16(() => this.TemperatureRate * 100, i => this.TemperatureRate = i / 100.0);

			// The target temperature travels in thousandths: 150.5 goes out as 150500 and comes
			// back through division by 1000.0.
			wrapper.AsUInt32(() => this.TargetTemperature * 1000, d => this.TargetTemperature = d / 1000.0);

			// Hold time is multiplied by 60000 on write, so 1.5 becomes 90000, and divided by
			// 60000.0 on read, giving 1.5 again; the floating divisor keeps the fraction.
			wrapper.AsUInt32(() => this.HoldTime * 60 * 1000, d => this.HoldTime = d / (60 * 1000.0));
            // Logging comes after every field call, so on a read it reports the values just
            // parsed, and the direction label comes from the wrapper type.
            if (this.Heater == Heaters.Oven)
            {
                EventsLogger.Debug(this, "{0} Temperature = {1} HoldTime {2} Speed = {3} SerialNumber = {4}", wrapper is ReaderWrapper ? "Reading <<< " : "Writing >>> ", this.TargetTemperature, this.HoldTime, this.TemperatureRate, this.SerialNumber);
            }

            if (wrapper is ReaderWrapper) {
				this.RaiseUpdated();
			}
		}

		public string SerialNumberPropertyName = "SerialNumber";

		byte _serialNumber = default(byte);

		public byte SerialNumber
		{
		get {
		return _serialNumber;
		}
		set {
		SetProperty_NetCore(ref this._serialNumber, value, this.SerialNumberPropertyName);
		}
}


		public string TemperatureRatePropertyName = "TemperatureRate";

		double _temperatureRate = default(double);

		public double TemperatureRate
		{
		get {
		return _temperatureRate;
		}
		set {
		SetProperty_NetCore(ref this._temperatureRate, value, this.TemperatureRatePropertyName);
		}
}


		public string TargetTemperaturePropertyName = "TargetTemperature";

		double _targetTemperature = default(double);

		public double TargetTemperature
		{
		get {
		return _targetTemperature;
		}
		set {
		SetProperty_NetCore(ref this._targetTemperature, value, this.TargetTemperaturePropertyName);
		}
}


		public string HoldTimePropertyName = "HoldTime";

		double _holdTime = default(double);

		public double HoldTime
		{
		get {
		return _holdTime;
		}
		set {
		SetProperty_NetCore(ref this._holdTime, value, this.HoldTimePropertyName);
		}
}


		protected override HeaterPacketBase GetNewInstance() {
			return new TemperatureProgramSetupPacket();
		}
	}
}
