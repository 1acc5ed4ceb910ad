/*
 * SignalR hub that lets clients read and change the device's wired network, Wi-Fi, proxy and Pm3
 * address, and that pushes change notices back to them. Init attaches static handlers to the
 * helpers' change events, and each handler sends a freshly built state to all clients through
 * Send. Send uses the hub context stored in a static field by the constructor, so notices raised
 * before any hub instance exists are dropped. Wi-Fi and Pm3 reads run inside Task.Run so the
 * helper work stays off the hub invocation thread.
 */
using Rennodex.Converter.Logger;
using Microsoft.AspNetCore.SignalR;
using Rennodex.Panel3.Helpers;
using Rennodex.Panel.ParamExtensions.RaspberryPiPlugin.Helpers;

namespace Rennodex.Panel3.Communication
{
    public class RaspberryChannel : Hub
    {
        /// <summary>
        /// Passed as the rollback window in seconds to every ApplyNetwork call.
        /// </summary>
        public const int NetworkRollbackSeconds = 120;
        /// <summary>
        /// Shared by all hub instances and the static event handlers; it stays null until the first
        /// hub is constructed.
        /// </summary>
        private static IHubContext<RaspberryChannel>? _context;
        /// <summary>
        /// Makes Init idempotent; without it each call would attach another set of handlers and
        /// every change would be broadcast several times.
        /// </summary>
        private static bool _subscribed;

        public static void Init()
        {
            if (_subscribed)
                return;
            _subscribed = true;

            // Handlers rebuild the full state when the event fires, so clients get a complete
            // snapshot rather than a delta.
            RaspberryNetwork.Changed += () => Send("ChangeNetwork", GetNetworkState());
            RaspberryWifi.Changed += () => Send("ChangeWifi", RaspberryWifi.GetState(false));

            Panel3.Helpers.DeviceProxy.SettingsChanged += () => Send("ChangeProxy", Panel3.Helpers.DeviceProxy.GetInfo());
            Panel3.Helpers.DeviceProxy.StateChanged += () => Send("UpdateProxyState", Panel3.Helpers.DeviceProxy.GetState());
        }

        public RaspberryChannel(IHubContext<RaspberryChannel> hubContext, IHttpContextAccessor httpContextAccessor)
        {
            // Keeping the injected context statically lets Send reach clients outside any hub
            // method call.
            _context = hubContext;
        }

        public RaspberryNetworkStateProxy GetNetwork()
        {
            return GetNetworkState();
        }

        public NetworkApplyResult ApplyNetwork(string device, NetworkSettings settings)
        {
            return RaspberryNetwork.ApplyWithRollback(device, settings, NetworkRollbackSeconds);
        }

        public bool ConfirmNetwork()
        {
            return RaspberryNetwork.Confirm();
        }

        public bool RevertNetwork()
        {
            return RaspberryNetwork.Rollback();
        }

        public Task<WifiStateProxy> GetWifi()
        {
            // Differs from ScanWifi only in passing false instead of true to GetState.
            return Task.Run(() => RaspberryWifi.GetState(false));
        }

        public Task<WifiStateProxy> ScanWifi()
        {
            return Task.Run(() => RaspberryWifi.GetState(true));
        }

        public Task<NetworkApplyResult> SetWifiEnabled(bool enabled)
        {
            return Task.Run(() => RaspberryWifi.SetEnabled(enabled));
        }

        public Task<NetworkApplyResult> ConnectWifi(string ssid, string password, bool hidden)
        {
            return Task.Run(() => RaspberryWifi.Connect(ssid, password, hidden));
        }

        public Task<NetworkApplyResult> DisconnectWifi()
        {
            return Task.Run(RaspberryWifi.Disconnect);
        }

        public Task<NetworkApplyResult> ForgetWifi(string uuid)
        {
            return Task.Run(() => RaspberryWifi.Forget(uuid));
        }

        public DeviceProxyInfoProxy GetProxy()
        {
            return Panel3.Helpers.DeviceProxy.GetInfo();
        }

        public DeviceProxyStateProxy GetProxyState()
        {
            return Panel3.Helpers.DeviceProxy.GetState();
        }

        public Task<DeviceProxyApplyResult> ApplyProxy(DeviceProxySettingsProxy settings)
        {
            return Panel3.Helpers.DeviceProxy.Apply(settings);
        }

        public Task<DeviceProxyApplyResult> ResetProxyToLaunch()
        {
            return Panel3.Helpers.DeviceProxy.ResetToLaunch();
        }

        public Task<Pm3DeviceStateProxy> GetPm3Device()
        {
            return Task.Run(Pm3Device.GetTargetState);
        }

        public Task<Pm3DeviceProxy[]> SearchPm3()
        {
            // Task.Run keeps the Search call off the hub invocation thread.
            return Task.Run(() => Pm3Device.Search(4000));
        }

        public Task<DeviceProxyApplyResult> ChangePm3Address(string address, string mask)
        {
            return Pm3Device.ChangeAddress(address, mask);
        }

        /// <summary>
        /// Used by both GetNetwork and the ChangeNetwork broadcast, so both deliver the same shape.
        /// </summary>
        private static RaspberryNetworkStateProxy GetNetworkState()
        {
            return new RaspberryNetworkStateProxy
            {
                Supported = RaspberryNetwork.Supported,
                Interfaces = RaspberryNetwork.GetInterfaces(),
                Pending = RaspberryNetwork.GetPending()
            };
        }

        private static void Send(string method, object arg)
        {
            var context = _context;
            // No hub constructed yet, so the notice is skipped silently.
            if (context == null)
                return;
            try
            {
                // The returned task is not awaited; the catch covers errors raised while starting
                // the send.
                context.Clients.All.SendAsync(method, arg);
            }
            catch (Exception e)
            {
                // Logging instead of rethrowing keeps a failed broadcast from propagating into the
                // helper that raised the event.
                EventsLogger.Error(nameof(RaspberryChannel), e, "{0F5A2C8D-6B3E-4D1F-9A7C-2E8B5D0F3C16}");
            }
        }
    }
}
