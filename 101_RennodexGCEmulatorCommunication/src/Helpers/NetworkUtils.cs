/*
 * Reports whether no active TCP or UDP listener on this machine already uses a given port number.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace Rennodex.GCEmulator.Communication.Helpers
{
    public static class NetworkUtils
    {
        public static bool CheckAvailableTcpServerPort(int port)
        {
            // Only the port number is compared, so a listener on any local address makes the port
            // count as taken. The result holds only at the moment of the call.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().All(endpoint => endpoint.Port != port);
        }

        public static bool CheckAvailableUdpServerPort(int port)
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().All(endpoint => endpoint.Port != port);
        }
    }
}
