/*
 * Carries the settings of one injection sequence: a constant zero byte, the total and current
 * sequence numbers, one padding byte, the 16-bit injection count, the injection interval in
 * tenths, then four padding bytes. The same call order serves writing and reading, and a read
 * finishes with RaiseUpdated.
 */
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia {

	class ValveSequenceSetupPacket : PacketBase {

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

			// Written as 0; the received value is ignored.
			wrapper.AsByte(() => 0, i => { });

			wrapper.AsByte(() => this.TotalNumberOfSequence, b => this.TotalNumberOfSequence = b);

			wrapper.AsByte(() => this.CurrentSequenceNumber, b => this.CurrentSequenceNumber = b);

			wrapper.Skip(1);

			wrapper.AsUInt16(() => this.NumberOfInjection, obj => this.NumberOfInjection = obj);

			// The interval is scaled by ten: 1.5 goes out as 15, and a received 15 divided by 10.0
			// gives 1.5, so only tenths survive the round trip.
			wrapper.AsUInt16(() => this.InjectionInterval * 10, d => this.InjectionInterval = d / 10.0);

			wrapper.Skip(4);

			if (wrapper is ReaderWrapper) {
				this.RaiseUpdated();
			}
		}

		public string TotalNumberOfSeqiencePropertyName = "TotalNumberOfSequence";

		byte _totalNumberOfSequence = default(byte);

		public byte TotalNumberOfSequence
		{
		get {
		return _totalNumberOfSequence;
		}
		set {
		SetProperty_NetCore(ref this._totalNumberOfSequence, value, this.TotalNumberOfSeqiencePropertyName);
		}
}


		public string CurrentSequenceNumberPropertyName = "CurrentSequenceNumber";

		byte _currentSequenceNumber = default(byte);

		public byte CurrentSequenceNumber
		{
		get {
		return _currentSequenceNumber;
		}
		set {
		SetProperty_NetCore(ref this._currentSequenceNumber, value, this.CurrentSequenceNumberPropertyName);
		}
}


		/// <summary>
		/// SetProperty_NetCore reports the name held in this field, so changing its value changes
		/// the property name that listeners receive.
		/// </summary>
		public string NumberOfInjectionUsortPropertyName = "NumberOfInjection";

		ushort _numberOfInjection = default(ushort);

		public ushort NumberOfInjection
		{
		get {
		return _numberOfInjection;
		}
		set {
		SetProperty_NetCore(ref this._numberOfInjection, value, this.NumberOfInjectionUsortPropertyName);
		}
}


		public string InjectionIntervalPropertyName = "InjectionInterval";

		double _injectionInterval = default(double);

		public double InjectionInterval
		{
		get {
		return _injectionInterval;
		}
		set {
		SetProperty_NetCore(ref this._injectionInterval, value, this.InjectionIntervalPropertyName);
		}
}

	}
}
