/*
 * Single-byte command packet with id 0x07. Serialize maps only the Command byte. Setting Command
 * raises a change notification directly, without going through SetProperty, so every assignment
 * notifies.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector
{
	class CommandPacket : NotifyPropertyChanged, IPacket
	{
		private byte _id = 0x07;
		private byte _command;

		#region IPacket Members
		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte(() => Command, anlTime => Command = anlTime);
		}
		#endregion

		#region IPacket properties

		[IgnoreParameter]
		public byte Id
		{
			get { return _id; }
			set { _id = value; }
		}


		public byte Command
		{
			get { return _command; }
			set
			{
				_command = value;
				RaisePropertyChanged("Command");
			}
		}
		#endregion
	}
}
