/*
 * Instrument plugin: creates the IInstrument and gives icon data, connection types, device type
 * and instrument category.
 */
using System.Collections.Generic;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Common
{
    public interface IPlugin : IDevicePlugin
    {
        IInstrument GetInstrument();
  
        string PluginIcon { get; }
        string PluginSvg { get; }

        /// <summary>
        /// Redeclares the IDevicePlugin property; one public property in a class implements both
        /// declarations.
        /// </summary>
        string DefaultConnectionParameters { get; }
        IEnumerable<ConnectionType> SupportedConnectionTypes { get; }

        DeviceType DeviceType { get; }
        InstrumentCategory InstrumentCategory { get; }
        
    }
}
