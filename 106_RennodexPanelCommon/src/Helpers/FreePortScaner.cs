/*
 * Finds the lowest starting port, at or above start, from which count consecutive ports are all
 * free. A port counts as free when no active TCP connection, TCP listener or UDP listener on this
 * machine holds it and it is not in rejectedPorts. Returns 0 when no such run exists below the
 * upper bound.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace Rennodex.Panel.Common.Helpers;

public static class FreePortScaner
{
    public static int GetFreePort(int start, int count, int[] rejectedPorts = null)
    {
        var usedPorts = new List<int>();
        IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
        TcpConnectionInformation[] connections = properties.GetActiveTcpConnections();
        // Collects only ports at or above start, since the search never looks below it.
        usedPorts.AddRange(from n in connections where n.LocalEndPoint.Port >= start select n.LocalEndPoint.Port);

        IPEndPoint[] points = properties.GetActiveTcpListeners();
        usedPorts.AddRange(from n in points where n.Port >= start select n.Port);

        points = properties.GetActiveUdpListeners();
        usedPorts.AddRange(from n in points where n.Port >= start select n.Port);

        usedPorts.Sort();

        // The bound keeps the whole run below 0xFFFF. For example, with start 5000, count 3 and
        // 5001 in use, 5000 and 5001 fail, and 5002 is returned if 5002 to 5004 are free.
        for (int startPort = start; startPort < 0xFFFF - count; startPort++)
        {
            bool flagForPortFound = true;

            for (int i = 0; i < count; i++)
            {
                if (usedPorts.Contains(startPort + i) || rejectedPorts != null && rejectedPorts.Contains(startPort + i))
                {
                    flagForPortFound = false;
                    break;
                }
            }

            if (flagForPortFound)
            {
                return startPort;
            }
        }

        return 0;
    }
}
