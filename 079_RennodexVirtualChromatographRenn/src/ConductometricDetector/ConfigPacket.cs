/*
 * Configuration packet with id 0x02 carrying five single-byte settings. Serialize lists them
 * through the wrapper in a fixed order, which is their byte order in the packet body in both
 * directions. Each setter goes through SetProperty, so a change can reach the device's parameter
 * list.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector
{
	class ConfigPacket : NotifyPropertyChanged, IPacket
	{
		private byte _id = 0x02;

		private byte _frequency;
		private byte _signalOffset;
		private byte _timeConst;
		private byte _inversion;
		private byte _pump;

		#region IPacket Members

		/// <summary>
		/// Reordering these calls changes the wire layout: Frequency is byte 0 and Pump is byte 4
		/// of the body.
		/// </summary>
		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte(() => Frequency, frequency => Frequency = frequency);
			wrapper.AsByte(() => SignalOffset, signalOffset => SignalOffset = signalOffset);
			wrapper.AsByte(() => TimeConst, timeConst => TimeConst = timeConst);
			wrapper.AsByte(() => Inversion, inversion => Inversion = inversion);
			wrapper.AsByte(() => Pump, b => Pump = b);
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
		/// All five are marked as configuration parameters; only Frequency is given an explicit
		/// alias.
		/// </summary>
		[ConfigParameter(Alias = "Frequency")]
		public byte Frequency
		{
			get { return _frequency; }
			set { SetProperty(ref _frequency, value, "Frequency"); }
		}

		[ConfigParameter]
		public byte SignalOffset
		{
			get { return _signalOffset; }
			set { SetProperty(ref _signalOffset, value, "SignalOffset"); }
		}

		[ConfigParameter]
		public byte TimeConst
		{
			get { return _timeConst; }
			set { SetProperty(ref _timeConst, value, "TimeConst"); }
		}

		[ConfigParameter]
		public byte Inversion
		{
			get { return _inversion; }
			set { SetProperty(ref _inversion, value, "Inversion"); }
		}

		[ConfigParameter]
		public byte Pump
		{
			get { return _pump; }
			set { SetProperty(ref _pump, value, "Pump"); }
		}
		#endregion
	}
}
