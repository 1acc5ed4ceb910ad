/*
 * Builds and parses the command frame: one command byte followed by a body that GetCommandData
 * chooses from the current Command. Before serializing, callers set Command and whatever input
 * that command uses (StartChannel, PeripheryStartChannel, Valves or CommandData). On read the
 * command byte is stored first, so the body length follows the received command. The body bytes
 * are then discarded and Updated is raised.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.PM2.Helpers;
using System;
using System.Linq;

namespace Rennodex.Panel.PM2;

internal class CommandPacket : NotifyPropertyChanged, IPacket<byte>
{
    private const byte Id = 64;

    void IBinarySerializable.Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => Command, command => Command = command)
            ;
        // This runs after the command byte is handled, so on read the length comes from the
        // command just received. An unsupported command throws here and aborts the whole
        // serialization.
        var data = GetCommandData();

        wrapper.AsBytes(data.Length, () => data, bytes => { });

        if (wrapper is ReaderWrapper)
        {
            Updated?.RaiseUpdated(this);
        }
    }

    byte IPacket<byte>.Id => Id;

    /// <summary>
    /// Evaluated on every access through Length() on this instance, so it can change whenever
    /// Command or the chosen body changes.
    /// </summary>
    byte IPacket<byte>.MaxLength => this.Length();
    public event EventHandler? Updated;
    public Command Command { get => _command; set => SetProperty(ref _command, value); }

    public int StartChannel { get; set; }
    public byte PeripheryStartChannel { get; set; }
    public byte[] Valves { get => _valves; set => SetProperty(ref _valves, value); }
    /// <summary>
    /// Defaults to three 0xFF bytes and is sent whole as the ValveSwitch body, so its length sets
    /// that body's length.
    /// </summary>
    private byte[] _valves = { 0xFF, 0xFF, 0xFF };
    private byte[] GetCommandData()
    {
        byte[] result = new byte[] { };

        switch (Command)
        {
            case Command.None:
                return result;

            case Command.StopAnalysis:
                // Lowers the channel number by one, so StartChannel 3 sends byte 2. StartChannel 0
                // wraps to 255 in an unchecked context.
                return new byte[] { (byte)(StartChannel - 1) };

            case Command.StopSequence:
                return new[] { PeripheryStartChannel };

            case Command.Ignition:
                return new byte[] { 1 };

            case Command.SetTime:
                // The bytes from GetDateBytes for the current local time, followed by one extra
                // zero byte.
                return DateTime.Now.GetDateBytes().Concat(new byte[]{0}).ToArray();

            case Command.StartAnalysis:
                return new[] { (byte)(StartChannel - 1) };

            case Command.ValveSwitch:
                return Valves;

            case Command.GetData:
            case Command.Activation:
            case Command.StartStop:
            case Command.PacketRequest:
                // These commands send CommandData unchanged. It has no initial value, and if it is
                // still null, data.Length in Serialize throws.
                return CommandData;
            case Command.ResetChannels:
            case Command.DefaultIgnition:
            case Command.EraseFlash:
            case Command.SaveConfig:
            case Command.EraseEerom:
            case Command.ReadFlash:
            case Command.WriteCoeffs:
            case Command.FlashDeleteFile:
            case Command.FindGasCoeff:
            case Command.MatchParameters:
            case Command.Disconnect:
            case Command.SaveTemperatures:
            case Command.FormatFlash:
            case Command.Reboot:
            case Command.StopFlashReading:
                return result;
            case Command.ResetAmplifiers:
                // No body is defined for ResetAmplifiers, so it throws just as an unlisted code
                // does.
                throw new ArgumentOutOfRangeException();
            default:
                var code = (int)Command;
                // Codes 205 and 206 have no named case but still carry CommandData; any other
                // unlisted code throws.
                if (code == 205 || code == 206)
                {
                    return CommandData;
                }
                throw new ArgumentOutOfRangeException();
        }
    }

    public byte[] CommandData { get => _commandData; set => SetProperty(ref _commandData, value); }
    private byte[] _commandData;
    private Command _command;
}
