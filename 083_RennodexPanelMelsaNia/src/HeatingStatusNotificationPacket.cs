/*
 * Decodes and encodes a heater status report: status, heater, current step and fan status as
 * single bytes, then target and current temperatures as 32-bit counts of thousandths. Serialize
 * keeps that order for both directions, and the temperature properties hold the scaled-back
 * doubles. RaiseUpdated fires only after a read has filled every field, and GetNewInstance hands
 * HeaterPacketBase a fresh instance of this type.
 */
using System;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia {

	class HeatingStatusNotificationPacket : HeaterPacketBase {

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
				return 0x80; 
			}
		}

		public override void Serialize(Wrapper wrapper) {

			// Enum casts take any byte without a range check, so unknown status values pass
			// through unchanged.
			wrapper.AsByte(() => (byte)this.Status, b => this.Status = (HeaterStatus)b);

			wrapper.AsByte(() => (byte)this.Heater, b => this.Heater = (Heaters)b);

			wrapper.AsByte(() => this.CurrentStep, b => this.CurrentStep = b);

			wrapper.AsByte(() => (byte)this.FanStatus, b => this.FanStatus = (FanStatus)b);

            // Math.Round before the cast turns 25.4996 into 25500 instead of truncating it to
            // 25499; reading 25500 divides by 1000.0, giving 25.5, where integer division would
            // drop the fraction.
            wrapper.AsUInt32(() => (uint)Math.Round(this.TargetTemperature * 1000), d => this.TargetTemperature = d / 1000.0);

            // Uses the same thousandths scaling as the target temperature, so both values keep
            // three decimal places.
            wrapper.AsUInt32(() => (uint)Math.Round(this.CurrentTemperature * 1000), d => this.CurrentTemperature = d / 1000.0);

			if (wrapper is ReaderWrapper) {
				this.RaiseUpdated();
			}
		}

		public string StatusPropertyName = "Status";

		HeaterStatus _status = default(HeaterStatus);

		public HeaterStatus Status
		{
		get {
		return _status;
		}
		set {
		SetProperty_NetCore(ref this._status, value, this.StatusPropertyName);
		}
}


		public string CurrentStepPropertyName = "CurrentStep";

		byte _currentStep = default(byte);

		public byte CurrentStep
		{
		get {
		return _currentStep;
		}
		set {
		SetProperty_NetCore(ref this._currentStep, value, this.CurrentStepPropertyName);
		}
}


		public string FanStatusPropertyName = "FanStatus";

		FanStatus _fanStatus = default(FanStatus);

		public FanStatus FanStatus
		{
		get {
		return _fanStatus;
		}
		set {
		SetProperty_NetCore(ref this._fanStatus, value, this.FanStatusPropertyName);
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


		public string CurrentTemperaturePropertyName = "CurrentTemperature";

		double _currentTemperature = default(double);

		public double CurrentTemperature
		{
		get {
		return _currentTemperature;
		}
		set {
		SetProperty_NetCore(ref this._currentTemperature, value, this.CurrentTemperaturePropertyName);
		}
}


		protected override HeaterPacketBase GetNewInstance() {
			return new HeatingStatusNotificationPacket();
		}
	}
}
