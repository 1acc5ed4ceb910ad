/*
 * A digital-input plugin whose processor runs a configured command each time an input value
 * arrives. GetProcessor builds a new CommandProcessor on every call. The processor keeps its
 * options in a CommandSettings object and exposes them as a serialized string through Settings. It
 * forwards any change in that object to its own SettingsChanged event. On input, ResetOutput sets
 * the channel's digital output back to its normal state, and None does nothing.
 */
using System;
using System.ComponentModel;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter.DigitalInputPlugins.Command;

public class CommandPlugin : IDigitalInputPlugin
{
    public string Id { get; } = "CommandPlugin";

    public string Name { get; } = "Выполнить команду";

    public IDigitalInputProcessor GetProcessor()
    {
        return new CommandProcessor();
    }
}

internal class CommandProcessor : DataProvider.Helpers.NotifyPropertyChanged, IDigitalInputProcessor
{
    private const string Message = "WM_TRANSMITTER";

    private CommandSettings _commandSettings = new();

    public CommandProcessor()
    {
        // Hooks the default settings object so that edits made before any replacement still raise
        // SettingsChanged.
        _commandSettings.PropertyChanged += CommandSettingsChanged;
    }

    #region IDigitalInputProcessor members

    public void Init(DigitalDeviceChannel channel)
    {
    }

    public void SetInputValue(bool value, DigitalDeviceChannel channel)
    {
        // The input value is not used; only the configured command decides the action, and it runs
        // on every call.
        switch (CommandSettings.CommandType)
        {
            case DigitalChannelCommandType.ResetOutput:
                channel.DigOut = channel.NormalState;
                break;
            case DigitalChannelCommandType.None:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public string Settings
    {
        get
        {
            {
                return Serializer.SerializeToStrig(CommandSettings);
            }
        }
        set
        {
            try
            {
                // Malformed text falls back to default settings, with command None, instead of
                // throwing.
                CommandSettings = Serializer.DeserializeFromString<CommandSettings>(value);
            }
            catch (Exception)
            {
                CommandSettings = new CommandSettings();
            }
        }
    }

    #endregion

    #region Build-in settings update

    private void CommandSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        SettingsChanged?.Invoke(this);
    }

    #endregion

    #region Properties

    public event Action<IDigitalInputProcessor>? SettingsChanged;

    public CommandSettings CommandSettings
    {
        get => _commandSettings;
        set
        {
            // Unhooks the old object before replacing it, so a discarded settings instance no
            // longer raises SettingsChanged, and hooks the new one afterwards.
            if (_commandSettings != null)
            {
                _commandSettings.PropertyChanged -= CommandSettingsChanged;
            }
            SetProperty(ref _commandSettings, value, CommandSettingsPropertyName);
            if (_commandSettings != null)
            {
                _commandSettings.PropertyChanged += CommandSettingsChanged;
            }
        }
    }

    #endregion

    public const string CommandSettingsPropertyName = "CommandSettings";
}
