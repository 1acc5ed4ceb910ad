/*
 * Reads the IPv4 address and default gateway of a Linux interface, and changes the static address,
 * gateway or DHCP mode of a NetworkManager connection. The readers query the .NET interface list
 * and /proc/net/route directly. The setters map the connection name to a device with DeviceOf and
 * pass the change to RaspberryNetwork.ApplyNow. On failure they log the error code and message,
 * and they return only the success flag.
 */
using System.Linq;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.ParamExtensions.RaspberryPiPlugin.Helpers;

public static class NewIpAddressHelper
{
    /// <summary>
    /// Returns the first IPv4 address of the named interface, but only while that interface is up.
    /// A down or missing interface, or one with only IPv6 addresses, gives the string "none".
    /// </summary>
    public static string GetLinuxIPAddress(string interfaceName = "eth0")
    {
        var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

        foreach (var ni in networkInterfaces)
        {
            if (ni.Name.Equals(interfaceName, StringComparison.OrdinalIgnoreCase) &&
                ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
            {
                foreach (var ip in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        return ip.Address.ToString();
                    }
                }
            }
        }

        return "none";
    }
    public static string GetLinuxGateway(string interfaceName = "eth0")
    {
        try
        {
            var lines = File.ReadAllLines("/proc/net/route");

            foreach (var line in lines.Skip(1)) // skip header
            {
                // In /proc/net/route the first three columns are interface, destination and
                // gateway in hex. A destination of all zeros marks the default route.
                var parts = line.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3)
                    continue;

                string iface = parts[0];
                string destination = parts[1];
                string gateway = parts[2];

                if (iface.Equals(interfaceName, StringComparison.OrdinalIgnoreCase) &&
                    destination == "00000000")
                {
                    // шлюз в формате little-endian hex
                    var gwBytes = BitConverter.GetBytes(Convert.ToUInt32(gateway, 16));
                    // For a field "0101A8C0" the value 0x0101A8C0 becomes the bytes C0 A8 01 01 on
                    // a little-endian host, and IPAddress reads them in order as 192.168.1.1.
                    var gwIp = new System.Net.IPAddress(gwBytes);
                    return gwIp.ToString();
                }
            }
        }
        catch (Exception)
        {
            return "none";
        }

        return "0.0.0.0";
    }
    public static bool SetLinuxStaticIP(string connectionName, string ipAddress, int cidrPrefix)
    {
        // The lambda edits the settings just read from the profile, so DNS and gateway stay as
        // configured. A positive prefix replaces the stored one; otherwise a stored prefix of 0
        // becomes 24.
        var result = RaspberryNetwork.ApplyNow(DeviceOf(connectionName), s =>
        {
            s.Dhcp = false;
            s.Address = ipAddress ?? "";
            if (cidrPrefix > 0)
                s.Prefix = cidrPrefix;
            else if (s.Prefix == 0)
                s.Prefix = 24;
        });
        if (!result.Ok)
            EventsLogger.Info(nameof(NewIpAddressHelper),
                $"Адрес {ipAddress}/{cidrPrefix} не установлен: {result.Error} {result.Message}");

        return result.Ok;
    }
    public static bool SetLinuxGateway(string connectionName, string gateway)
    {
        var result = RaspberryNetwork.ApplyNow(DeviceOf(connectionName), s => s.Gateway = gateway ?? "");
        if (!result.Ok)
            EventsLogger.Info(nameof(NewIpAddressHelper),
                $"Шлюз {gateway} не установлен: {result.Error} {result.Message}");

        return result.Ok;
    }
    public static bool SetLinuxDHCP(string connectionName)
    {
        var result = RaspberryNetwork.ApplyNow(DeviceOf(connectionName), new NetworkSettings { Dhcp = true });
        if (!result.Ok)
            EventsLogger.Info(nameof(NewIpAddressHelper), "DHCP не включён: " + result.Error + " " + result.Message);

        return result.Ok;
    }

    /// <summary>
    /// Picks the device bound to the connection with exactly this name. If none matches, including
    /// when the list is empty off Linux, "eth0" is used.
    /// </summary>
    private static string DeviceOf(string connectionName) =>
        RaspberryNetwork.GetInterfaces().FirstOrDefault(i => i.Connection == connectionName)?.Device ?? "eth0";
}
