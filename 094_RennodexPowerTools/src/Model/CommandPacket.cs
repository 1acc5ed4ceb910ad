/*
 * Packet with id 2 that carries a one-byte command code and a fixed 500-byte data block.
 * PowerMonitorClient treats command code 100 as a shutdown request. Serialize handles the command
 * byte first and then exactly 500 data bytes.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.PowerTools.Model
{
	public class CommandPacket : NotifyPropertyChanged, IPacket<byte>
	{
		public byte Id { get; } = 2;

		public const string CommandPropertyName = "Command";
		private byte _command;
		public const string CommandDataPropertyName = "CommandData";
		/// <summary>
		/// Starts as 500 zero bytes.
		/// </summary>
		private byte[] _commandData = new byte[500];

		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte(() => Command, b => Command = b);
			wrapper.AsBytes(500, () => CommandData, bytes => CommandData = bytes);
		}
		
		public byte MaxLength => this.Length();
		
		public event EventHandler Updated;

		public byte Command
		{
			get => _command;
			set => SetProperty(ref _command, value, CommandPropertyName);
		}

		public byte[] CommandData
		{
			get => _commandData;
			set => SetProperty(ref _commandData, value, CommandDataPropertyName);
		}
	}
}
