/*
 * Exposes maintenance endpoints: listing connected clients and local profiles, shutting the
 * application down, reporting local IPv4 addresses and an auth token, and managing TCP proxies.
 * Proxies live in a static dictionary keyed by "ip:port", which is shared across requests and
 * controller instances. As a result, addProxy, deleteProxy and clearProxy all act on the same set.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel3.Communication;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Rennodex.Panel3.Controllers
{
    [Route("[controller]")]
    [ApiController]
    public class Emergency : ControllerBase
    {
        /// <summary>
        /// Keyed by target "ip:port"; entries remain after deleteProxy and are removed only by
        /// clearProxy.
        /// </summary>
        static ConcurrentDictionary<string, TcpProxy> _proxies = new ConcurrentDictionary<string, TcpProxy>();

        [HttpGet("Clients")]
        public string GetClients()
        {
            return string.Join("; ", AggregatorChannel.GetClients());
        }
        [HttpGet("ServiceClients")]
        public string GetServiceClients()
        {
            return ServiceChannel.GetClients().ToArray().JsonSerializeToString();
        }

        [HttpGet("Close")]
        public bool Close()
        {
            EventsLogger.Info(this, "Срубаем приложение по команде emergency/close.");
            CloseAppHelper.Close(() => false);
            return true;
        }

        [HttpGet("kill")]
        public IActionResult Kill()
        {
            EventsLogger.Info(this, "Срубаем приложение по команде emergency/kill.");

            // Disconnects and saves the active profile's settings before exiting, so that state is
            // stored even though the process ends with exit code 1.
            AggregatorManager.Instance.Disconnect();
            StoreManager.StoreSettings(this, AggregatorManager.Instance.ActiveAggregator?.Profile);

            // Exit runs while this thread holds the profile save lock, so it first waits for any
            // code holding LockSave to finish its save.
            lock (AggregatorProfileManager.LockSave)
            {
                Environment.Exit(1);
            }


            return Ok(true);
        }

        [HttpGet("localip")]
        public IActionResult GetLocalIpAddresses()
        {
            // Collects unicast addresses from every interface and keeps only IPv4 ones other than
            // 127.0.0.1. They are returned one per line, separated by CRLF.
            var addresses = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(a => a.GetIPProperties().UnicastAddresses)
                .Where(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork
                              && !addr.Address.Equals(IPAddress.Loopback)) // Фильтруем loopback
                .Select(a => a.Address)
            .ToArray();
            return Ok(string.Join("\r\n", addresses.Select(a => a.ToString())));
        }

        [HttpGet("localIpFor")]
        public IActionResult GetLocalIpAddressFor([FromQuery] string url)
        {
            return Ok(LocalIpHelper.GetLocalIpFor(url));
        }

        [HttpGet("ttt")]
        public string GetToken()
        {
            // Returns null when no auth URL is configured; otherwise the token comes from the
            // wrapper that AuthClientWrappers holds for that URL.
            if (string.IsNullOrEmpty(ChromatogramUploader.AuthUrl))
                return null;

            var wrapper = AuthClientWrappers.Instance[ChromatogramUploader.AuthUrl];
            return wrapper.ShortToken;
        }

        [HttpGet("localProfiles")]
        public ProfileSign[] GetLocalProfiles()
        {
            var profiles = ServiceChannel.GetLocalProfiles();
            return profiles
                .Select(p => new ProfileSign(p.Name, p.Id, p.UserId)).ToArray();
        }

        [HttpGet("addProxy")]
        public string GetProxy([FromQuery] string ip, int port)
        {
            // A free port is looked up from 7000 on every call, even when an existing proxy for
            // the target is reused and this port goes unused.
            var free = FreePortScaner.GetFreePort(7000, 1);

            var proxy = _proxies.GetOrAdd($"{ip}:{port}", (s) => new TcpProxy(free, ip, port));

            // A proxy stopped by deleteProxy is still in the dictionary, so the next addProxy for
            // that target restarts it here.
            if (!proxy.IsRunning)
                proxy.Start();

            return $"{proxy.ListenPort}";
        }

        [HttpGet("deleteProxy")]
        public bool DeleteProxy([FromQuery] string ip, int port)
        {
            if (_proxies.TryGetValue($"{ip}:{port}", out var proxy))
            {
                // Stops the proxy but leaves it in the dictionary; returns false when no proxy
                // exists for that target.
                proxy.Stop();
                return true;
            }
            return false;
        }

        [HttpGet("clearProxy")]
        public bool ClearProxy()
        {
            // Iterates a snapshot so the stops do not run over the live dictionary that is cleared
            // next.
            foreach (var proxy in _proxies.ToArray())
            {
                proxy.Value.Stop();
            }
            _proxies.Clear();
            return true;
        }

    }
}
