/*
 * Answers UDP discovery requests. A background thread listens on a port for datagrams whose text
 * equals a key. It picks the local address that shares the first three octets with the sender,
 * asks the callback for a reply built for that address, and broadcasts the reply to the sender's
 * port.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.GCEmulator.Communication.Helpers;

namespace Rennodex.GCEmulator.Communication
{
    public class UdpAnswerer
    {
        private readonly int _port;
        private readonly GetUnswerEventHandler _unswer;
        private readonly string _key;

        /// <summary>
        /// The listening thread starts at once and runs as a background thread, so it never keeps
        /// the process alive.
        /// </summary>
        public UdpAnswerer(int port, GetUnswerEventHandler unswer, string key)
        {
            _port = port;
            _unswer = unswer;
            _key = key;
            new Thread(Work) { IsBackground = true }.Start();
        }

        private void Work()
        {
            var data = new byte[1024];
            var server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { EnableBroadcast = true };

            // If another listener already holds the port, the thread ends without binding or
            // logging and no requests are answered.
            if (!NetworkUtils.CheckAvailableUdpServerPort(_port))
            {
                return;
            }


            server.Bind(new IPEndPoint(IPAddress.Any, _port));
            while (true)
            {
                try
                {
                    // Local addresses are read again each round, so address changes apply to the
                    // next request.
                    var ips = Dns.GetHostAddresses(Dns.GetHostName())
                        .Where(
                            ip =>
                                !ip.IsIPv6LinkLocal && !ip.IsIPv6Multicast && !ip.IsIPv6LinkLocal &&
                                !ip.IsIPv6Teredo).ToArray();
                    EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    var received = server.ReceiveFrom(data, ref sender);
                    var cip = ips.FirstOrDefault(
                        e =>
                            e.AddressFamily != AddressFamily.InterNetworkV6 &&
                            (e.Address & 16777215) == (((IPEndPoint) sender).Address.Address & 16777215)) ??
                              IPAddress.Any;

                    // The whole datagram, read as ASCII, must equal the key apart from letter
                    // case. Anything else is ignored.
                    if (Encoding.ASCII.GetString(data, 0, received).Equals(_key, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (_unswer == null)
                        {
                            continue;
                        }

                        var unsw = _unswer(cip);
                        ((IPEndPoint) sender).Address = IPAddress.Broadcast;
                        server.SendTo(unsw, unsw.Length, SocketFlags.None, sender);
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and the loop goes on, so one bad datagram does not stop
                    // the responder.
                    EventsLogger.Error(this, e, "{3436B460-D507-4234-A35C-34F7EA1BBD13}");
                }
            }
        }
    }
}
