using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.CommonPM3;

namespace Rennodex.Panel.SimplePM3.Helpers
{
    /// <summary>
    /// Finds PM3 instruments (and their MSDs) on the network: "Hello, Mozg!" goes as a broadcast to UDP port 2011 through
    /// every interface, and each instrument answers with a frame of commands: its SerialNumber and IPAddr
    /// (address, mask, second address, mask). The answer's device id tells the kind: "C" a PM3, "VC" the GC emulator,
    /// "MSD" a mass detector. A search lasts SearchTime; a Search called meanwhile joins it and gets what it found so far.
    /// </summary>
    public static class Pm3Searcher
    {
        public const int Port = 2011;

        private const string Request = "Hello, Mozg!";
        private const string MsdDeviceId = "MSD";
        private static readonly TimeSpan SearchTime = TimeSpan.FromSeconds(3);

        private static readonly object Sync = new object();
        private static SearchSession _session;

        /// <summary>
        /// True while a search is under way.
        /// </summary>
        public static bool IsPm21SearchPending
        {
            get
            {
                var session = _session;
                return session != null && session.IsActual;
            }
        }

        /// <summary>
        /// Calls findedAction once for each instrument of the filter's types found (on the search thread).
        /// skip55: answers from the 192.168.55.x network (the MSD's own link) are ignored.
        /// </summary>
        public static void Search(Action<ConnectionParameters> findedAction, DeviceType deviceFilter, bool skip55)
        {
            var subscriber = new SearchSubscriber { FindedAction = findedAction, DeviceFilter = deviceFilter };
            FoundDevice[] found;
            lock (Sync)
            {
                if (_session == null || !_session.IsActual || _session.Skip55 != skip55)
                {
                    _session = new SearchSession { Skip55 = skip55 };
                    _session.Subscribers.Add(subscriber);
                    var session = _session;
                    PanelThreadHelper.StartThread(() => Work(session), "Pm3Searcher", true);
                    return;
                }

                _session.Subscribers.Add(subscriber);
                found = _session.Found.ToArray();
            }

            foreach (var device in found)
                Notify(subscriber, device);
        }

        private static void Work(SearchSession session)
        {
            try
            {
                var request = Encoding.ASCII.GetBytes(Request);
                var interfaces = GetLocalAddresses();
                // One socket on any address: the answers come as broadcasts, which a socket bound to one address does not get
                // everywhere.
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true })
                {
                    foreach (var target in new[] { IPAddress.Broadcast }.Concat(interfaces.Select(i => GetBroadcast(i))).Distinct())
                    {
                        try
                        {
                            udp.Send(request, request.Length, new IPEndPoint(target, Port));
                        }
                        catch (Exception e)
                        {
                            EventsLogger.Info(nameof(Pm3Searcher), "Поиск через {0}: {1}", target, e.Message);
                        }
                    }

                    var localPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                    var end = DateTime.UtcNow + SearchTime;
                    while (DateTime.UtcNow < end && session.IsActual)
                    {
                        if (udp.Available == 0)
                        {
                            Thread.Sleep(50);
                            continue;
                        }

                        try
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            var data = udp.Receive(ref from);
                            var local = interfaces.FirstOrDefault(i => IsSameNetwork(i, from.Address));
                            var device = Parse(data, local == null ? null : new IPEndPoint(local.Address, localPort));
                            if (device != null)
                                Add(session, device);
                        }
                        catch (SocketException)
                        {
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(nameof(Pm3Searcher), e, "{B7A0C3E4-1D92-4F68-A53B-0E6D9C2F7148}");
            }
            finally
            {
                session.IsActual = false;
            }
        }

        /// <summary>
        /// IPv4 addresses (with masks) of the interfaces that are up, loopback included.
        /// </summary>
        private static UnicastIPAddressInformation[] GetLocalAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up || i.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .ToArray();
        }

        private static uint GetMask(UnicastIPAddressInformation address)
        {
            return address.PrefixLength <= 0 ? 0 : (uint)IPAddress.HostToNetworkOrder(unchecked((int)(uint.MaxValue << (32 - address.PrefixLength))));
        }

        private static IPAddress GetBroadcast(UnicastIPAddressInformation address)
        {
            return new IPAddress(((uint)address.Address.Address & GetMask(address)) | ~GetMask(address));
        }

        private static bool IsSameNetwork(UnicastIPAddressInformation address, IPAddress other)
        {
            var mask = GetMask(address);
            return ((uint)address.Address.Address & mask) == ((uint)other.Address & mask);
        }

        private static void Add(SearchSession session, FoundDevice device)
        {
            var address = device.DeviceType == DeviceType.Mass ? device.MsdAddress : device.Address;
            if (session.Skip55 && (address & 0xFFFFFF) == ToAddress("192.168.55.0"))
                return;

            SearchSubscriber[] subscribers;
            lock (Sync)
            {
                // One instrument answers through every interface the request left by.
                if (session.Found.Any(f => f.DeviceType == device.DeviceType && f.Serial == device.Serial))
                    return;

                session.Found.Add(device);
                subscribers = session.Subscribers.ToArray();
            }

            foreach (var subscriber in subscribers)
                Notify(subscriber, device);
        }

        private static void Notify(SearchSubscriber subscriber, FoundDevice device)
        {
            if ((subscriber.DeviceFilter & device.DeviceType) == 0)
                return;

            try
            {
                subscriber.FindedAction(device.ToParameters());
            }
            catch (Exception e)
            {
                EventsLogger.Error(nameof(Pm3Searcher), e, "{4E2F9B61-C0A7-4D35-8E1B-7A3C5D0F2E96}");
            }
        }

        /// <summary>
        /// The answer frame (C0 .. C1, CRC before C1), or null when it is not one.
        /// </summary>
        private static FoundDevice Parse(byte[] data, IPEndPoint localEndpoint)
        {
            Command[] commands = null;
            var frameProcessor = new FrameProcessor
            {
                PacketReaded = frame => commands = new CommandSerializer().ReadCommands(frame.Array.Take(frame.Count - 2).ToArray()).ToArray()
            };
            frameProcessor.Read(new ArraySegment<byte>(data));
            if (commands == null || commands.Length == 0)
                return null;

            var serial = commands.FirstOrDefault(c => c.Param.Id == "SerialNumber")?.Data.Item;
            var ip = commands.FirstOrDefault(c => c.Param.Id == "IPAddr")?.Data.Items;
            if (serial == null || ip == null || ip.Count == 0 || !IPAddress.TryParse(Convert.ToString(ip[0]), out var address))
                return null;

            var isMsd = commands[0].Device.Id == MsdDeviceId;
            var found = new FoundDevice
            {
                DeviceType = isMsd ? DeviceType.Mass : DeviceType.InstrumentPm,
                Serial = Convert.ToString(serial).Trim(),
                LocalEndpoint = localEndpoint
            };
            if (isMsd)
                found.MsdAddress = (uint)address.Address;
            else
                found.Address = (uint)address.Address;
            return found;
        }

        private static uint ToAddress(string address)
        {
            return (uint)IPAddress.Parse(address).Address;
        }
    }
}
