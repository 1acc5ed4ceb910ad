/*
 * Finds instruments on the local network and reports each one to a callback. Search runs at most
 * one scan at a time. On a worker thread it probes hosts of a fixed segment on DefaultPort,
 * connects an Instrument to each host that accepted the probe, and reports a ConnectionParameters
 * for every instrument that answers. IsSearchPending stays true until every candidate has answered
 * or cleanup runs. Cleanup closes the clients, disposes the instruments and releases the guard,
 * either at once when nothing was found or after ReadTimeout.
 */
namespace Rennodex.Panel.MelsaNia.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Rennodex.Converter.Logger;
    using Rennodex.Panel.Common;
    using Rennodex.Panel.Common.Communication;
    using Rennodex.Panel.Common.Helpers;
    using Rennodex.Panel.Common.Primitives.Helpers;

    internal static class Searcher
    {
        /// <summary>
        /// Holds 1 while a scan and its cleanup are outstanding, and is changed only with
        /// Interlocked. _isPending is volatile because callers poll it from other threads.
        /// </summary>
        private static int _isSearching;
        private static volatile bool _isPending;
        internal const int DefaultPort = 9720;
        /// <summary>
        /// ProbeTimeout is the single wait FindOpenPorts gives all connection attempts together.
        /// ReadTimeout is passed to DelayHelper.Run before cleanup.
        /// </summary>
        private const int ProbeTimeout = 200;
        private const int ReadTimeout = 3000;

        public static bool IsSearchPending => _isPending;

        public static void Search(Action<ConnectionParameters> finded)
        {
            // A call made while a scan is running returns at once, without scanning or calling
            // finded.
            if (Interlocked.CompareExchange(ref _isSearching, 1, 0) != 0)
            {
                return;
            }

            _isPending = true;

            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                // sync guards the lists and probeDone, which the worker and the InformationReaded
                // handlers touch from different threads.
                var sync = new object();
                var clients = new List<ClientTcp>();
                var instruments = new List<Instrument>();
                var informed = new HashSet<Instrument>();
                bool probeDone = false;

                // finded is called outside the lock. Address packs the four address bytes with
                // BitConverter, so its byte order follows the machine's endianness. informed is a
                // set, so repeated reports from one instrument count once.
                Action<Instrument, Client> f = (instrument, client) =>
                {
                    finded(new ConnectionParameters
                    {
                        Address = BitConverter.ToUInt32(((ClientTcp)client).Ip.GetAddressBytes(), 0),
                        Port = DefaultPort,
                        DeviceType = DeviceType.MelsaNia,
                        Serial = instrument.SerialNumber,
                        PluginId = "MelsaNia"
                    });

                    lock (sync)
                    {
                        informed.Add(instrument);

                        // probeDone keeps an early answer from clearing the pending flag while
                        // more candidates may still be added.
                        if (probeDone && informed.Count >= instruments.Count)
                        {
                            _isPending = false;
                        }
                    }
                };

                // Per-item failures are logged and do not stop the rest. Unsubscribing before
                // Dispose stops late answers from reporting. Resetting _isSearching last lets the
                // next Search start.
                Action cleanup = () =>
                {
                    Action<Exception> h = e => EventsLogger.Error("Welnovel Searcher", e, "Cleanup");

                    lock (sync)
                    {
                        clients.ProcessAll(c => c.Close(), h);
                        instruments.ProcessAll(i =>
                        {
                            i.InformationReaded -= f;
                            i.Dispose();
                        }, h);
                    }

                    _isPending = false;
                    Interlocked.Exchange(ref _isSearching, 0);
                };

                try
                {
                    // A single fixed segment whose hosts 1 to 254 are probed.
                    IEnumerable<IPAddress> segment = Enumerable.Repeat(IPAddress.Parse("192.168.1.0"), 1);

                    foreach (var listAddress in segment)
                    {
                        var subnet = listAddress.GetAddressBytes();
                        var ipList = Enumerable.Range(1, 254)
                            .Select(i => new IPAddress(new[] { subnet[0], subnet[1], subnet[2], (byte)i }))
                            .ToArray();

                        IList<IPAddress> portList = FindOpenPorts(ipList);

                        foreach (var ip in portList)
                        {
                            var client = new ClientTcp(c => { })
                            {
                                Ip = ip,
                                Port = DefaultPort
                            };

                            // Every host that passed the probe gets an instrument, whether or not
                            // it connects. One that never answers keeps the pending flag set until
                            // cleanup.
                            var instrument = new Instrument { IsSearching = true };
                            instrument.InformationReaded += f;

                            lock (sync)
                            {
                                instruments.Add(instrument);
                            }

                            bool connected = instrument.ConnectSync(client);

                            if (connected)
                            {
                                lock (sync)
                                {
                                    clients.Add(client);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception ends the scan early but falls through to the code below, so
                    // cleanup still runs and the guard is released.
                    EventsLogger.Error("Welnovel Searcher", e, "{4596645f-a4ae-462c-8a76-8238221be4bf}");
                }

                bool hasCandidates;

                lock (sync)
                {
                    probeDone = true;
                    hasCandidates = instruments.Count > 0;

                    // Checked here as well because every answer may have arrived before probing
                    // finished.
                    if (informed.Count >= instruments.Count)
                    {
                        _isPending = false;
                    }
                }

                // With no candidates, cleanup runs at once. Otherwise answers get ReadTimeout
                // (3000) before everything is closed.
                if (!hasCandidates)
                {
                    cleanup();
                    return;
                }

                DelayHelper.Run(ReadTimeout, cleanup);
            });
        }

        /// <summary>
        /// Starts a connection attempt to every address at once, waits ProbeTimeout, and keeps the
        /// addresses whose attempt had completed successfully by then; slower or refused hosts
        /// count as closed. Every probe TcpClient is disposed in finally, so Search opens new
        /// ClientTcp connections to the hosts returned.
        /// </summary>
        private static IList<IPAddress> FindOpenPorts(IEnumerable<IPAddress> addresses)
        {
            var candidates = new List<KeyValuePair<IPAddress, TcpClient>>();
            var pending = new Dictionary<TcpClient, IAsyncResult>();
            var open = new List<IPAddress>();

            try
            {
                foreach (var ip in addresses)
                {
                    var tcp = new TcpClient();
                    candidates.Add(new KeyValuePair<IPAddress, TcpClient>(ip, tcp));

                    try
                    {
                        pending[tcp] = tcp.BeginConnect(ip, DefaultPort, null, null);
                    }
                    catch (SocketException)
                    {
                        // Failed to initiate the connection early - skip this host.
                    }
                }

                Thread.Sleep(ProbeTimeout);

                foreach (var candidate in candidates)
                {
                    // No entry means BeginConnect threw for this host.
                    if (!pending.TryGetValue(candidate.Value, out var asyncResult))
                    {
                        continue;
                    }

                    if (!asyncResult.IsCompleted)
                    {
                        continue;
                    }

                    try
                    {
                        candidate.Value.EndConnect(asyncResult);

                        if (candidate.Value.Connected)
                        {
                            open.Add(candidate.Key);
                        }
                    }
                    catch (SocketException)
                    {
                        // Completed as failed (refused/timed out) - ignore this host.
                    }
                }
            }
            finally
            {
                foreach (var candidate in candidates)
                {
                    candidate.Value.Dispose();
                }
            }

            return open;
        }
    }
}
