/*
 * Tests whether an address is a private IPv4 address (10/8, 172.16/12, 192.168/16) or in the 127/8
 * loopback range. Unparsable strings, null and all non-IPv4 addresses give false.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers
{
    public static class IpHelper
    {
        public static bool IsLocalIp(string ipString)
        {
            if (!IPAddress.TryParse(ipString, out IPAddress ip))
            {
                return false;   
            }
            return IsLocalIp(ip);
        }

        public static bool IsLocalIp(this IPAddress ip)
        {
            if (ip is null)
                return false;
            // Проверка IPv4
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] bytes = ip.GetAddressBytes();
                byte first = bytes[0];
                byte second = bytes[1];

                // Диапазон 10.0.0.0/8
                if (first == 10)
                    return true;

                // Диапазон 172.16.0.0/12
                if (first == 172 && second >= 16 && second <= 31)
                    return true;

                // Диапазон 192.168.0.0/16
                if (first == 192 && second == 168)
                    return true;

                //localhost
                if (first == 127)
                    return true;

                return false;
            }

            // IPv6 addresses, including ::1, are never treated as local.
            return false;
        }
    }
}
