/*
 * Finds the lowest port at or above start that no active TCP connection, TCP listener or UDP
 * listener on this machine is using. It first collects every used port at or above start from the
 * three snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers
{
    static class FreePortScaner
    {
        public static int GetFreePort(int start)
        {
            List<int> goodPort = new List<int>();
            // Получаем данные об активных соединениях TCP
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] tcpConnInfoArray = properties.GetActiveTcpConnections();
            goodPort.AddRange(tcpConnInfoArray.Where(n=>n.LocalEndPoint.Port>=start).Select(n=>n.LocalEndPoint.Port));
            // Получаем данные о всех прослушиваемых портах TCP
            var listeners = properties.GetActiveTcpListeners();
            goodPort.AddRange(listeners.Where(n=>n.Port>=start).Select(n=>n.Port));
            // Получаем данные о всех прослушиваемых портах UDP
            listeners = properties.GetActiveUdpListeners();
            goodPort.AddRange(listeners.Where(n=>n.Port>=start).Select(n=>n.Port));
            goodPort.Sort();
            // Scans upward to 65534. E.g. start 15000 with 15000 and 15001 in use returns 15002.
            // If every port is taken, or start is above 65534, it returns 0.
            for (int i = start; i < 65535; i++)
            {
                if (!goodPort.Contains(i))
                {
                    return i;
                }
            }

            return 0;
        }
    }
}
