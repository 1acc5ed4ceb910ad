/*
 * Identification packet with id 0x01: a one-byte device id followed by a 16-bit serial, both
 * marked as measured parameters and set through SetProperty.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector
{
	class InformPacket : NotifyPropertyChanged, IPacket
	{
		private byte _id = 0x01;

		private byte _deviceId;
		private short _serial;

		#region IPacket Members

		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte(() => DeviceId, deviceId => DeviceId = deviceId);
			// Serial takes two bytes via AsInt16, so the body is three bytes long; byte order is
			// left to the wrapper.
			wrapper.AsInt16(() => Serial, serial => Serial = serial);
		}
		#endregion

		#region IPacket properties

		[IgnoreParameter]
		public byte Id
		{
			get { return _id; }
			set { _id = value; }
		}


		[MeasuredParameter]
		public byte DeviceId
		{
			get { return _deviceId; }
			set { SetProperty(ref _deviceId, value, "DeviceId"); }
		}

		[MeasuredParameter]
		public short Serial
		{
			get { return _serial; }
			set { SetProperty(ref _serial, value, "Serial"); }
		}
		#endregion
	}
}
