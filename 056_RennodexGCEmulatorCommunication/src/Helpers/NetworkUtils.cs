using System.Net;
using System.Net.NetworkInformation;
using System.Linq;

namespace Rennodex.GCEmulator.Communication.Helpers
{
    /// <summary>
    /// Работа с сетью.
    /// </summary>
    public static class NetworkUtils
    {
        /// <summary>
        /// Проверяет доступность порта.
        /// </summary>
        /// <param name="port">Порт.</param>
        /// <returns>Доступен.</returns>
        public static bool CheckAvailableTcpServerPort(int port)
        {
            // Only the port number is compared, so a listener on any local address counts as
            // taken. The result is a snapshot that a later bind can still contradict.
            IPEndPoint[] endPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            return endPoints.All(endpoint => endpoint.Port != port);            
        }

        /// <summary>
        /// Проверяет доступность порта.
        /// </summary>
        /// <param name="port">Порт.</param>
        /// <returns>Доступен.</returns>
        public static bool CheckAvailableUdpServerPort(int port)
        {
            // As for TCP, only the port is compared, regardless of the bound address.
            IPEndPoint[] endPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners();
            return endPoints.All(endpoint => endpoint.Port != port);
        }
    }
}
