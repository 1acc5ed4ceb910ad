/*
 * Defines the device work modes, shown through ResourceEnumConverter as resource text.
 */
using System.ComponentModel;
using Rennodex.Periphery.Autostart.Helpers;
using Rennodex.Periphery.Autostart.Properties;

namespace Rennodex.Periphery.Autostart
{
    [TypeConverter(typeof (ResourceEnumConverter))]
    public enum WorkMode
    {
        Autostart,
        StartWaiting,
    }
}
