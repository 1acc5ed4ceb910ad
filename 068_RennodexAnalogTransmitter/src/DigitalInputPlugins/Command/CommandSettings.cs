/*
 * Holds the single command option for the command processor and reports edits through its
 * property-change base class.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter.DigitalInputPlugins.Command;

/// <summary>
/// Команда встроенная по умолчанию в контроллер
/// </summary>
public class CommandSettings : DataProvider.Helpers.NotifyPropertyChanged
{
    public DigitalChannelCommandType CommandType
    {
        get => _commandType;
        set => SetProperty(ref _commandType, value, CommandTypePropertyName);
    }

    /// <summary>
    /// The None default makes a processor with fresh or unreadable settings ignore its input.
    /// </summary>
    private DigitalChannelCommandType _commandType = DigitalChannelCommandType.None;

    public const string CommandTypePropertyName = "CommandType";
}
