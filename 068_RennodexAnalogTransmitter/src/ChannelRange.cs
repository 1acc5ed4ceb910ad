/*
 * Lists the signal ranges a channel can be set to, shown to users through a resource-based enum
 * converter.
 */
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.ComponentModel;

using Rennodex.AnalogTransmitter.DataProvider;

using Rennodex.AnalogTransmitter.Helpers;

namespace Rennodex.AnalogTransmitter;

[TypeConverter(typeof(ResourceEnumConverter))]
public enum ChannelRange
{
    V0_10,
    mA4_20,
    mA0_20
}
