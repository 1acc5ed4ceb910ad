/*
 * Listens for UDP requests on the first free port at or above the requested one and answers them.
 * Each datagram is decoded as ASCII and passed with the sender's endpoint to the response
 * callback. If the callback returns packets, they go back to the sender through fresh sockets, one
 * bound to each local IPv4 address on a shared free port at or above 15000, and those sockets are
 * disposed afterwards. Receives are chained: each completion re-arms BeginReceive, and disposing
 * the helper ends the chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Rennodex.Converter.Logger;
using JetBrains.Annotations;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers
{
    public class UdpHelper : IDisposable
    {
        private readonly int _port;
        private readonly Func<string, IPEndPoint, byte[][]> _response;
        private UdpClient _client;
        public UdpHelper([ValueRange(1, 65535)] int port, Func<string, IPEndPoint, byte[][]> response)
        {
            // The actual port may be higher than the one requested if that one is already in use.
            this._port = FreePortScaner.GetFreePort(port);
            this._response = response;
            try
            {
                // On failure the error is logged and the constructor returns without starting to
                // receive. _client then stays null, which Dispose tolerates.
                _client = new UdpClient(_port, AddressFamily.InterNetwork);
                EventsLogger.Debug(this, $"UdpHelper Listening port {_port}");
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, $"{{D9F2599E-59B3-4AA2-B5AD-1B004B38D45E}}");
                return;
            }

            _client.BeginReceive(AsyncReceive, _client);
        }

        private void AsyncReceive(IAsyncResult ar)
        {
            // The lock makes response handling run one request at a time.
            lock (this)
            {
                try
                {

                    if (!(ar.AsyncState is UdpClient client))
                    {
                        return;
                    }

                    // EndReceive overwrites this placeholder with the real sender's endpoint.
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    var incomingData = client.EndReceive(ar, ref sender);
                    var r = _response.Invoke(Encoding.ASCII.GetString(incomingData), sender);
                    if (r != null)
                    {
                        // One free port is looked up per response, and each socket binds it on its
                        // own address. With two local addresses, every packet is therefore sent to
                        // the sender twice, once from each address.
                        foreach (var send in GetClients(FreePortScaner.GetFreePort(15000), false))
                        {
                            try
                            {
                                foreach (var d in r)
                                {
                                    // A send failure drops the remaining packets for that socket
                                    // only; the socket is still disposed below.
                                    send.Send(d, d.Length,sender);
                                }
                            }
                            catch
                            {
                                //ignore
                            }

                            send.Dispose();
                        }
                    }

                    // Re-arms the receive after a request is handled; on an exception other than
                    // disposal the catch below re-arms it.
                    client.BeginReceive(AsyncReceive, client);
                }
                catch (ObjectDisposedException)
                {
                    // Disposal of the listening client ends the receive chain here without
                    // re-arming.
                    return;
                }
                catch (Exception e)
                {
                    // Any other failure is logged and the receive is re-armed, so one bad request
                    // does not stop listening.
                    EventsLogger.Error(this, e,"{18A611C7-B61F-42B4-A44C-A8E2A70D2CD9}");
                    try
                    {
                        (ar.AsyncState as UdpClient)?.BeginReceive(AsyncReceive, ar.AsyncState);
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (Exception ex)
                    {
                        EventsLogger.Error(this, ex, "{18A611C7-B61F-42B4-A44C-A8E2A70D2CD9}");
                    }
                }
            }
        }
        
        /// <summary>
        /// Sockets are opened only for addresses that IpHelper treats as local, i.e. private or
        /// loopback IPv4. An address whose bind fails is logged and skipped, so the result may be
        /// empty.
        /// </summary>
        private ICollection<UdpClient> GetClients(int port, bool broadcast)
        {
            List<UdpClient> res = new List<UdpClient>();
            foreach (var ip in NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(a => a.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address).Where(ip => IpHelper.IsLocalIp(ip)))
            {
                try
                {
                    var client = new UdpClient
                    {
                        EnableBroadcast = broadcast,
                    };
                    client.Client.Bind(new IPEndPoint(ip, port));
                    res.Add(client);
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e, $"{ip}");
                }
            }

            return res;
        }

        public void Dispose()
        {
            // Disposing the client makes the pending receive complete with
            // ObjectDisposedException, which stops the chain.
            _client?.Dispose();
        }
    }
}
