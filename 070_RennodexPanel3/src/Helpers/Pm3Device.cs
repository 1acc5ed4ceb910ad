/*
 * Finds devices on the network over UDP and changes a device's IP address through the device
 * proxy. A fixed hello frame goes to port 2011, either unicast to one target (Query) or broadcast
 * through every local IPv4 interface (Search). Each reply is unframed and deserialized by the
 * shared CommandSerializer into a Pm3DeviceProxy. GetTargetState and ChangeAddress both start from
 * the target host in the DeviceProxy settings and query it first. ChangeAddress then validates the
 * new address and mask against the local interfaces, checks that nothing answers at the new
 * address, sends an IPAddr set frame through DeviceProxy, waits one second and re-applies the
 * proxy settings with the new host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rennodex.Converter.Logger;
using Rennodex.Panel;
using Rennodex.Panel.ParamExtensions.RaspberryPiPlugin.Helpers;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.CommonPM3;
using CommandSerializer = Rennodex.Panel.CommonPM3.CommandSerializer;

namespace Rennodex.Panel3.Helpers;

/// <summary>
/// Текущий ПМ-3 для панели
/// </summary>
internal static class Pm3Device
{
    /// <summary>
    /// Порт протокола КХ
    /// </summary>
    private const int Port = 2011;

    /// <summary>
    /// Идентификатор прибора
    /// </summary>
    private const string Pm3DeviceId = "C";

    /// <summary>
    /// Идентификатор эмулятора виртуального хроматографа
    /// </summary>
    private const string EmulatorDeviceId = "VC";

    /// <summary>
    /// Идентификатор прибора МСД
    /// </summary>
    private const string MsdDeviceId = "MSD";

    /// <summary>
    /// Порт сети прибора
    /// </summary>
    private const int GcPort = 2010;

    /// <summary>
    /// Порт сети прибора МСД
    /// </summary>
    private const int MsdPort = 5300;

    /// <summary>
    /// Отметка серийного номера, по которой распознаётся Raspberry
    /// </summary>
    private const string RaspberrySerialMark = "📱_";

    /// <summary>
    /// «Hello, Mozg!» — кадр запроса прибора
    /// </summary>
    private static readonly byte[] Hello = Encoding.ASCII.GetBytes("Hello, Mozg!");

    /// <summary>
    /// One instance serves both BuildIpAddrFrame and Parse.
    /// </summary>
    private static readonly CommandSerializer Serializer = new();

    /// <summary>
    /// Состояние задачи для веб-морды
    /// </summary>
    public static Pm3DeviceStateProxy GetTargetState()
    {
        DeviceProxySettingsProxy settings = DeviceProxy.GetInfo().Settings;
        Pm3DeviceStateProxy state = new() { Target = settings.TargetHost };
        // A disabled proxy, or a target that is not a literal IP such as a host name, gives
        // "noProxy" without sending anything.
        if (settings.Enabled == false || IPAddress.TryParse(settings.TargetHost, out IPAddress address) == false)
        {
            state.Reason = "noProxy";
            return state;
        }
        state.Device = Query(address);
        // Reason stays empty only when a reply came back and Parse marked it as IsPm3; a Raspberry
        // reply or another device id gives "notPm3".
        state.Reason = state.Device == null ? "noReply" : state.Device.IsPm3 ? "" : "notPm3";
        return state;
    }

    /// <summary>
    /// Команда <c>Hello!</c> и информация о приборе
    /// </summary>
    public static Pm3DeviceProxy Query(IPAddress target, int timeoutMs = 1500)
    {
        try
        {
            using UdpClient udp = new(AddressFamily.InterNetwork);
            IgnoreConnectionReset(udp);
            // The short per-receive timeout lets the loop recheck the overall deadline, so with
            // the defaults about five 300 ms waits fit into 1500 ms.
            udp.Client.ReceiveTimeout = 300;
            udp.Send(Hello, Hello.Length, new IPEndPoint(target, Port));
            DateTime at = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < at)
            {
                try
                {
                    IPEndPoint from = new(IPAddress.Any, 0);
                    // The sender is not compared with target, so the first reply that parses wins
                    // whoever sent it; unparsable replies return null and the wait continues.
                    Pm3DeviceProxy device = Parse(udp.Receive(ref from), from.Address);
                    if (device != null)
                    {
                        return device;
                    }
                }
                catch (SocketException)
                {
                    //тайм-аут ожидания — ждём дальше
                }
            }
        }
        catch (Exception error)
        {
            // Any other failure, such as the send itself, is logged and ends in null, the same as
            // no reply.
            EventsLogger.Error(nameof(Pm3Device), error, "{6C3E9A1F-2B7D-4E5A-8F0C-1D4B7E2A9C63}");
        }
        return null;
    }

    /// <summary>
    /// Поиск приборов в сети широковещательным «Hello!» через все интерфейсы
    /// </summary>
    public static Pm3DeviceProxy[] Search(int timeoutMs = 4000)
    {
        List<Pm3DeviceProxy> devices = new();
        // Replies whose sender is one of this machine's own addresses are dropped later.
        IPAddress[] own = OwnAddresses().Select(a => a.Address).ToArray();
        List<UdpClient> udps = new();

        try
        {
            foreach (UnicastIPAddressInformation address in OwnAddresses())
            {
                try
                {
                    // Binding each socket to one local address with an ephemeral port makes the
                    // broadcast leave through that interface and brings replies back to this
                    // socket.
                    UdpClient udp = new(new IPEndPoint(address.Address, 0)) { EnableBroadcast = true };
                    IgnoreConnectionReset(udp);
                    udp.Client.ReceiveTimeout = 200;
                    udps.Add(udp);
                    udp.Send(Hello, Hello.Length, new IPEndPoint(IPAddress.Broadcast, Port));
                    IPAddress broadcast = SubnetBroadcast(address.Address, address.PrefixLength);
                    if (broadcast != null)
                    {
                        udp.Send(Hello, Hello.Length, new IPEndPoint(broadcast, Port));
                    }
                }
                catch (Exception error)
                {
                    // A failure on one interface is logged and the remaining interfaces are still
                    // searched; a socket already added to udps stays in the polling loop.
                    EventsLogger.Info(nameof(Pm3Device), $"Поиск через {address.Address}: {error.Message}");
                }
            }
            DateTime at = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            // With no socket opened the loop ends at once and an empty array is returned.
            while (DateTime.UtcNow < at && udps.Count > 0)
            {
                bool busy = false;
                foreach (UdpClient udp in udps)
                {
                    // Drains every datagram queued on this socket before moving to the next one.
                    while (udp.Available > 0)
                    {
                        busy = true;
                        try
                        {
                            IPEndPoint from = new(IPAddress.Any, 0);
                            Pm3DeviceProxy device = Parse(udp.Receive(ref from), from.Address);
                            // Unparsable replies and replies from this machine are skipped and the
                            // drain goes on with the next datagram.
                            if (device == null || own.Any(a => a.Equals(from.Address)) == true)
                            {
                                continue;
                            }
                            //один и тот же прибор ответил адресу и широковещательно — оставляем его адрес
                            Pm3DeviceProxy duplicate = devices.FirstOrDefault(d =>
                                d.DeviceId == device.DeviceId && d.Serial == device.Serial &&
                                (d.Address == device.Address || d.ReplyFrom == device.ReplyFrom));
                            // Same DeviceId and Serial, plus a matching reported address or
                            // sender, count as one device.
                            if (duplicate == null)
                            {
                                devices.Add(device);
                            }
                            else if (duplicate.Address != duplicate.ReplyFrom && device.Address == device.ReplyFrom)
                            {
                                devices[devices.IndexOf(duplicate)] = device;
                            }
                        }
                        catch (SocketException)
                        {
                            // A socket error stops draining this socket for the current pass; it
                            // is polled again on the next pass.
                            break;
                        }
                    }
                }
                if (busy == false)
                {
                    // Sleeps only when no socket had data, so the loop does not spin while idle.
                    Thread.Sleep(50);
                }
            }
        }
        finally
        {
            // Sockets are disposed even if the loop throws.
            foreach (UdpClient udp in udps)
            {
                udp.Dispose();
            }
        }
        // Sorted by DeviceId then Serial.
        return devices.OrderBy(d => d.DeviceId).ThenBy(d => d.Serial).ToArray();
    }

    /// <summary>
    /// Смена адреса: <c>IPAddr</c> отправляется на прежний адрес, затем прокси переключается
    /// </summary>
    public static async Task<DeviceProxyApplyResult> ChangeAddress(string address, string mask)
    {
        DeviceProxySettingsProxy settings = DeviceProxy.GetInfo().Settings;
        // Requires an enabled proxy with a connected device and a literal IP as target.
        if (settings.Enabled == false || DeviceProxy.GetState().DeviceConnected == false ||
            IPAddress.TryParse(settings.TargetHost, out IPAddress target) == false)
        {
            return Fail("noProxy");
        }
        // Query blocks for up to 1.5 s, so it runs on the thread pool.
        Pm3DeviceProxy device = await Task.Run(() => Query(target)).ConfigureAwait(false);
        if (device == null)
        {
            return Fail("noReply");
        }
        if (device.IsPm3 == false)
        {
            return Fail("notPm3");
        }
        address = (address ?? "").Trim();
        mask = (mask ?? "").Trim();
        // Checks run in a fixed order and the first one that fails decides the returned code.
        if (RaspberryNetwork.TryParseIPv4(address, out uint newIp) == false)
        {
            return Fail("address");
        }
        int prefix = MaskToPrefix(mask);
        // MaskToPrefix returns -1 for invalid masks; prefixes 0, 31 and 32 are rejected as well.
        if (prefix is < 1 or > 30)
        {
            return Fail("mask");
        }
        uint maskBits = PrefixMask(prefix);
        if ((newIp & ~maskBits) == 0 || (newIp & ~maskBits) == ~maskBits || newIp >> 24 is 0 or 127 or >= 224)
        {
            return Fail("address"); //адрес сети, broadcast, loopback или multicast
        }
        // Compares the trimmed text with the strings the device reported, so only the same
        // spelling counts as unchanged.
        if (address == device.Address && mask == device.Mask)
        {
            return Fail("sameAddress");
        }
        UnicastIPAddressInformation[] own = OwnAddresses();
        if (own.Any(a => a.Address.ToString() == address))
        {
            return Fail("targetSelf");
        }
        bool rides = own.Any(a =>
            RaspberryNetwork.TryParseIPv4(a.Address.ToString(), out uint ip) &&
            (ip & PrefixMask(a.PrefixLength)) == (newIp & PrefixMask(a.PrefixLength)) &&
            (ip & maskBits) == (newIp & maskBits));
        if (rides == false)
        {
            return Fail("outsideSubnet");
        }
        // Skipped when only the mask changes, since the device would answer at its own address.
        if (address != device.Address && await Task.Run(() => IsBusy(IPAddress.Parse(address))).ConfigureAwait(false))
        {
            return Fail("addressBusy");
        }
        // The USB address and mask from the device's reply are sent back unchanged.
        List<object> items = new() { address, mask, device.UsbAddress, device.UsbMask };
        byte[] packet = BuildIpAddrFrame(items);
        // The frame goes over the proxy's existing link to the old address.
        bool sent = await DeviceProxy.SendToDevice(packet).ConfigureAwait(false);
        if (sent == false)
        {
            return Fail("sendFailed");
        }
        EventsLogger.Info(nameof(Pm3Device),
            $"ПМ-3 {device.Serial}: адрес {device.Address}/{device.Mask} -> {address}/{mask}, команда отправлена");
        await Task.Delay(1000).ConfigureAwait(false);//прибор применяет адрес и перезагружает сеть
        // The shared settings object is changed in place; if Apply fails, its result is returned
        // although the device has already been sent the new address.
        settings.TargetHost = address;
        DeviceProxyApplyResult applied = await DeviceProxy.Apply(settings).ConfigureAwait(false);
        if (applied.Ok == false)
        {
            EventsLogger.Info(nameof(Pm3Device), $"Прокси не переключился на {address}: {applied.Error} {applied.Message}");
        }
        return applied;
    }

    /// <summary>
    /// Кадр <c>IPAddr</c> ПМ-3: адрес, маска, адреса USB
    /// </summary>
    private static byte[] BuildIpAddrFrame(List<object> items)
    {
        // Device number 1, a Set of IPAddr, with all items sent as strings.
        Command command = new()
        {
            Device = new Device { Id = Pm3DeviceId, Number = 1 },
            Param = new Param { Id = "IPAddr", Type = ParamType.Set },
            Data = new Data { Type = DataType.String, Items = items },
        };
        using System.IO.MemoryStream buffer = new();
        Serializer.WriteCommand(command, buffer);
        // FrameProcessor wraps the serialized command into a transport packet.
        ArraySegment<byte> packet = new FrameProcessor().CreatePacket(buffer.ToArray());
        // Copies exactly the segment's range, because the backing array can be larger than Count.
        return packet.Array.Skip(packet.Offset).Take(packet.Count).ToArray();
    }

    /// <summary>
    /// Занят ли адрес: пинг и запрос «Hello!»
    /// </summary>
    private static bool IsBusy(IPAddress address)
    {
        try
        {
            using Ping ping = new();
            // A ping success means busy; a failed or throwing ping falls through to a one-second
            // hello query, so a device that ignores ping but answers hello still counts as busy.
            if (ping.Send(address, 1000)?.Status == IPStatus.Success)
            {
                return true;
            }
        }
        catch (Exception error)
        {
            EventsLogger.Info(nameof(Pm3Device), $"ping {address}: {error.Message}");
        }
        return Query(address, 1000) != null;
    }

    /// <summary>
    /// Ответный кадр <c>DevInfo</c> прибора
    /// </summary>
    private static Pm3DeviceProxy Parse(byte[] buffer, IPAddress from)
    {
        // Only frames of at least 4 bytes that start with 192 are considered.
        if (buffer == null || buffer.Length < 4 || buffer[0] != 192)
        {
            return null;
        }
        //снять \xC0 и \xC1, развернуть \x7D-экранирование
        List<byte> body = new(buffer.Length);
        bool escaped = false;
        // Byte 125 is dropped and the next byte is XORed with 32, e.g. 125, 93 becomes 125 and
        // 125, 96 becomes 64.
        for (int i = 1; i < buffer.Length; i++)
        {
            byte symbol = buffer[i];
            if (symbol == 193)
            {
                // Reading stops at the first 193; anything after it is ignored.
                break;
            }
            if (escaped)
            {
                body.Add((byte)(symbol ^ 32));
                escaped = false;
            }
            else if (symbol == 125)
            {
                escaped = true;
            }
            else
            {
                body.Add(symbol);
            }
        }
        // The last two bytes are removed only when more than two remain.
        if (body.Count > 2)
        {
            body.RemoveRange(body.Count - 2, 2);//контрольная сумма
        }
        List<Command> commands;
        try
        {
            // A deserialization error is logged and the reply is treated as unparsable.
            commands = Serializer.ReadCommands(body).ToList();
        }
        catch (Exception error)
        {
            EventsLogger.Info(nameof(Pm3Device), $"Ответ {from} не разобран: {error.Message}");
            return null;
        }
        if (commands.Count == 0)
        {
            return null;
        }
        // DeviceId comes from the first command, Serial from the SerialNumber command or "" when
        // none is present.
        Pm3DeviceProxy device = new()
        {
            DeviceId = commands[0].Device?.Id ?? "",
            ReplyFrom = from.ToString(),
            Serial = (commands.FirstOrDefault(c => c.Param?.Id == "SerialNumber")?.Data?.Item?.ToString() ?? "").Trim(),
        };
        // The mark is stripped from Serial, and a Raspberry reply is never IsPm3 even with the
        // matching id.
        device.IsRaspberry = device.Serial.StartsWith(RaspberrySerialMark, StringComparison.Ordinal);
        if (device.IsRaspberry)
        {
            device.Serial = device.Serial[RaspberrySerialMark.Length..];
        }
        device.IsPm3 = device.DeviceId == Pm3DeviceId && device.IsRaspberry == false;
        // IPAddr items by position: 0 address, 1 mask, 2 USB address, 3 USB mask; a missing
        // position gives "".
        List<object> ip = commands.FirstOrDefault(c => c.Param?.Id == "IPAddr")?.Data?.Items;
        device.Address = Item(0);
        device.Mask = Item(1);
        device.UsbAddress = Item(2);
        device.UsbMask = Item(3);
        if (string.IsNullOrEmpty(device.Address) || device.Address == "0.0.0.0" || device.DeviceId == MsdDeviceId)
        {
            device.Address = from.ToString();//для МСД берётся адрес, с которого пришёл ответ
        }
        // Unknown ids get port 0.
        device.Port = device.DeviceId switch { Pm3DeviceId or EmulatorDeviceId => GcPort, MsdDeviceId => MsdPort, _ => 0 };
        return device;

        string Item(int i) => ip == null || ip.Count <= i ? "" : IpText(ip[i]?.ToString());
    }

    /// <summary>
    /// Адрес в текстовом или десятичном представлении
    /// </summary>
    private static string IpText(string text)
    {
        text = (text ?? "").Trim();
        if (RaspberryNetwork.TryParseIPv4(text, out _))
        {
            return text;
        }
        return uint.TryParse(text, out uint value) ? new IPAddress(BitConverter.GetBytes(value)).ToString() : text;
    }

    /// <summary>
    /// Адреса компьютера
    /// </summary>
    private static UnicastIPAddressInformation[] OwnAddresses()
    {
        try
        {
            // Only interfaces that are up and not loopback, and only their non-loopback IPv4
            // addresses.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork && IPAddress.IsLoopback(a.Address) == false)
                .ToArray();
        }
        catch
        {
            // On any error no addresses are returned, so Search opens no sockets and ChangeAddress
            // ends with "outsideSubnet".
            return Array.Empty<UnicastIPAddressInformation>();
        }
    }

    /// <summary>
    /// Широковещательный адрес подсети
    /// </summary>
    private static IPAddress SubnetBroadcast(IPAddress address, int prefix)
    {
        // Prefixes 0, 31 and 32 have no usable broadcast, so null is returned.
        if (prefix <= 0 || prefix >= 31 || RaspberryNetwork.TryParseIPv4(address.ToString(), out uint ip) == false)
        {
            return null;
        }
        uint broadcast = ip | ~PrefixMask(prefix);
        // Bytes are taken most significant first, matching the octet order of the dotted text.
        return new IPAddress(new byte[] { (byte)(broadcast >> 24), (byte)(broadcast >> 16), (byte)(broadcast >> 8), (byte)broadcast });
    }

    /// <summary>
    /// Битовая маска префикса
    /// </summary>
    private static uint PrefixMask(int prefix) => prefix <= 0 ? 0 : prefix >= 32 ? 0xFFFFFFFFu : 0xFFFFFFFFu << (32 - prefix);

    /// <summary>
    /// Длина префикса маски, -1, если маска недопустима
    /// </summary>
    public static int MaskToPrefix(string mask)
    {
        if (RaspberryNetwork.TryParseIPv4(mask, out uint value) == false)
        {
            return -1;
        }
        int prefix = 0;
        while (prefix < 32 && ((value << prefix) & 0x80000000u) != 0)
        {
            prefix++;
        }
        return PrefixMask(prefix) == value ? prefix : -1;
    }

    /// <summary>
    /// На Windows неответивший адрес приносит ошибку на следующем приёме и рвёт ожидание ответов
    /// остальных — это поведение отключается
    /// </summary>
    private static void IgnoreConnectionReset(UdpClient udp)
    {
        // Other platforms need no change and return at once.
        if (OperatingSystem.IsWindows() == false)
        {
            return;
        }
        try
        {
            // Failure to set the option is ignored and the socket is used as is.
            udp.Client.IOControl(-1744830452, new byte[] { 0 }, null);//SIO_UDP_CONNRESET
        }
        catch
        {
        }
    }

    /// <summary>
    /// Builds the failed result ChangeAddress returns, with code as Error and an empty Message by
    /// default.
    /// </summary>
    private static DeviceProxyApplyResult Fail(string code, string message = "") =>
        new() { Ok = false, Error = code, Message = message };
}
