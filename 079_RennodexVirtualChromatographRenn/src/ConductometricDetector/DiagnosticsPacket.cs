/*
 * Diagnostics packet with id 0x06 holding five single-byte readings. Serialize maps them in
 * declaration order, which fixes their position in the packet body, and each setter goes through
 * SetProperty. Its first four fields match StartDiagnosticsPacket, followed by a trailing Common
 * byte.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector
{
	class DiagnosticsPacket : NotifyPropertyChanged, IPacket
	{
		private byte _id = 0x06;

		private byte _uPlusV;
		private byte _uPlusXv;
		private byte _uMinusXv;
		private byte _heater;
		private byte _common;

		#region IPacket Members

		/// <summary>
		/// Wire order: U_Plus_V is byte 0 and Common is byte 4; inserting a field shifts every
		/// later one.
		/// </summary>
		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte(() => U_Plus_V, val => U_Plus_V = val);
			wrapper.AsByte(() => U_Plus_XV, val => U_Plus_XV = val);
			wrapper.AsByte(() => U_MinusXV, val => U_MinusXV = val);
			wrapper.AsByte(() => Heater, val => Heater = val);
			wrapper.AsByte(() => Common, val => Common = val);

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

		public byte Common
		{
			get { return _common; }
			set { SetProperty(ref _common, value, "Common"); }
		}
		#endregion
	}
}
