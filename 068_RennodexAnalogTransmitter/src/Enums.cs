/*
 * Defines the analog input ranges and the digital channel commands, both shown through a
 * resource-based enum converter.
 */
using System.ComponentModel;

using Rennodex.AnalogTransmitter.Helpers;

namespace Rennodex.AnalogTransmitter;

[TypeConverter(typeof(ResourceEnumConverter))]
public enum InputAnalogRange
{
    Unknown0, 
    mA420, 
    mA020,
    Unknown3,
    mA420BurnOut,
}

[TypeConverter(typeof(ResourceEnumConverter))]
public enum DigitalChannelCommandType
{
    ResetOutput,
    None,
}
