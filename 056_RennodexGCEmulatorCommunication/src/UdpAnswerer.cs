/*
 * Answers UDP discovery datagrams. A background thread bound to the given port waits for a
 * datagram whose ASCII text equals the key, ignoring case. It then asks the callback for reply
 * bytes built for the local address on the sender's subnet and broadcasts them back to the
 * sender's port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.GCEmulator.Communication.Helpers;

namespace Rennodex.GCEmulator.Communication
{
    /// <summary>
    /// Ответчик на широковещательный запрос клиента.
    /// </summary>
    public class UdpAnswerer
    {
        private readonly int _port;
        private readonly GetUnswerEventHandler _unswer;
        private readonly string _key;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="port">Порт.</param>
        /// <param name="unswer">Метод генерирующий ответ на запрос.</param>
        /// <param name="key">Ключевая фраза, по которой определяется, что это тот самый запрос.</param>
        public UdpAnswerer(int port, GetUnswerEventHandler unswer, string key)
        {
            _port = port;
            _unswer = unswer;
            _key = key;

            // Listening starts from the constructor on a background thread, so it does not keep
            // the process alive.
            var thread = new Thread(Work);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Work()
        {
            var buffer = new byte[1024];

            var sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            sock.EnableBroadcast = true;

            // If another UDP listener already owns the port, the thread exits without answering
            // anything.
            if (!NetworkUtils.CheckAvailableUdpServerPort(_port))
            {
                return;
            }

            sock.Bind(new IPEndPoint(IPAddress.Any, _port));

            while (true)
            {
                try
                {
                    // The address list is rebuilt for every datagram, so changes to the host's
                    // addresses are picked up.
                    var allMyAdresses = Dns
                        .GetHostAddresses(Dns.GetHostName())
                        .Where(ip => !ip.IsIPv6LinkLocal
                        && !ip.IsIPv6Multicast
                        && !ip.IsIPv6LinkLocal
                        && !ip.IsIPv6Teredo)
                        .ToArray();

                    EndPoint sender = new IPEndPoint(IPAddress.Any, 0);

                    int l = sock.ReceiveFrom(buffer, ref sender);

                    var ipAddressTo = allMyAdresses
                        .FirstOrDefault(ip => ip.AddressFamily != AddressFamily.InterNetworkV6
                        && (ip.Address & 0xffffff) == (((IPEndPoint)sender).Address.Address & 0xffffff))
                        ?? IPAddress.Any;

                    var recData = Encoding.ASCII.GetString(buffer, 0, l);

                    if (recData.Equals(_key, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (_unswer == null)
                        {
                            continue;
                        }

                        var sendData = _unswer(ipAddressTo);

                        ((IPEndPoint)sender).Address = IPAddress.Broadcast;

                        // The reply goes to the broadcast address on the sender's source port, not
                        // to the sender alone.
                        sock.SendTo(sendData, sendData.Length, SocketFlags.None, sender);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged, and the loop carries on with the next datagram.
                    EventsLogger.Error(this, ex, "{3436B460-D507-4234-A35C-34F7EA1BBD13}");
                }
            }
        }
    }
}
