/*
 * Network snapshot returned and broadcast by RaspberryChannel; Interfaces starts as an empty
 * array, and Pending may be null.
 */
using Rennodex.Panel.ParamExtensions.RaspberryPiPlugin.Helpers;

namespace Rennodex.Panel3.Communication
{
    public class RaspberryNetworkStateProxy
    {
        public bool Supported { get; set; }

        public NetworkInterfaceInfo[] Interfaces { get; set; } = Array.Empty<NetworkInterfaceInfo>();

        public NetworkPendingInfo? Pending { get; set; }
    }
}
