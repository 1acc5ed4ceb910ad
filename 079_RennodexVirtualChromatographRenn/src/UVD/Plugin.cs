/*
 * Describes the UVD device class to the plugin host, exposing fixed identifier and display-name
 * constants and creating devices on request.
 */
#region

using System.Collections.Generic;
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    public class Plugin : ILcDevicePlugin, IPluginMetadata
    {
        public const string ID = "UVD";

        public string Id { get { return Plugin.ID; } }

        public LcDeviceClass DeviceClass { get { return LcDeviceClass.UVD; } }

        public string Name { get { return Plugin.NAME; } }
        public const string NAME = "Спектрофотометрический детектор 2.840.088";

        /// <summary>
        /// Builds a fresh Device on each call, so a caller that needs one shared instance must keep
        /// the first one it gets.
        /// </summary>
        public ILcRemoteDevice GetDevice()
        {
            return new Device();
        }

        public IEnumerable<ILcConnection> AvailableConnections
        {
            get { return null; }
        }
    }
}
