/*
 * Diagnostics start packet with id 0x05 carrying four single-byte values in the same order as the
 * first four fields of DiagnosticsPacket. Setters go through SetProperty, but Device keeps its
 * instance out of the packet set it serializes and watches, so changes here are not queued.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector
{
	class StartDiagnosticsPacket : NotifyPropertyChanged, IPacket
	{
		private byte _id = 0x05;

		private byte _uPlusV;
		private byte _uPlusXv;
		private byte _uMinusXv;
		private byte _heater;

		#region IPacket Members

		/// <summary>
		/// Order is U_Plus_V, U_Plus_XV, U_MinusXV, Heater, bytes 0 to 3 of the body.
		/// </summary>
		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte(() => U_Plus_V, val => U_Plus_V = val);
			wrapper.AsByte(() => U_Plus_XV, val => U_Plus_XV = val);
			wrapper.AsByte(() => U_MinusXV, val => U_MinusXV = val);
			wrapper.AsByte(() => Heater, val => Heater = val);

		}
		#endregion

		#region IPacket properties
		[IgnoreParameter]
		public byte Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public byte U_Plus_V
		{
			get { return _uPlusV; }
			set { SetProperty(ref _uPlusV, value, "U_Plus_V"); }
		}

		public byte U_Plus_XV
		{
			get { return _uPlusXv; }
			set { SetProperty(ref _uPlusXv, value, "U_Plus_XV"); }
		}

		public byte U_MinusXV
		{
			get { return _uMinusXv; }
			set { SetProperty(ref _uMinusXv, value, "U_MinusXV"); }
		}

		public byte Heater
		{
			get { return _heater; }
			set { SetProperty(ref _heater, value, "Heater"); }
		}
		#endregion
	}
}
