/*
 * Mode packet with id 0x03 carrying range, temperature and two auto-zero bytes. Serialize sets
 * their body order, and Device also reads Range to scale incoming signal counts.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector
{
	class ModePacket : NotifyPropertyChanged, IPacket
	{
		private byte _id = 0x03;

		private byte _range;
		private byte _thermostat;
		private byte _temperature;
		private byte _autoZero;
		private byte _autozeroAtStart;

		#region IPacket Members

		/// <summary>
		/// Body order is Range, Temperature, AutoZero, AutozeroAtStart, one byte each, four bytes
		/// in total.
		/// </summary>
		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte(() => Range, val => Range = val);
			wrapper.AsByte(() => Temperature, val => Temperature = val);
			wrapper.AsByte(() => AutoZero, val => AutoZero = val);
			wrapper.AsByte(() => AutozeroAtStart, val => AutozeroAtStart = val);
		}
		#endregion

		#region IPacket properties
		[IgnoreParameter]
		public byte Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// Used as an index into SignalCalculator's range table; values past its last index, 16,
		/// are clamped to it.
		/// </summary>
		[ModeParameter]
		public byte Range
		{
			get { return _range; }
			set { SetProperty(ref _range, value, "Range"); }
		}

		[ModeParameter]
		public byte Temperature
		{
			get { return _temperature; }
			set { SetProperty(ref _temperature, value, "Temperature"); }
		}

		[ModeParameter]
		public byte AutoZero
		{
			get { return _autoZero; }
			set { SetProperty(ref _autoZero, value, "AutoZero"); }
		}

		[ModeParameter]
		public byte AutozeroAtStart
		{
			get { return _autozeroAtStart; }
			set { SetProperty(ref _autozeroAtStart, value, "AutozeroAtStart"); }
		}
		#endregion
	}
}
