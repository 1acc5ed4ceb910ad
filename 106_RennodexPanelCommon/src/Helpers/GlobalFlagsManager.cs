using System;
using System.Collections.Concurrent;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Process-wide flags and named values shared by the panel's parts; changes of the flags are
    /// announced through PropertyChanged.
    /// </summary>
    public class GlobalFlagsManager : NotifyPropertyChanged
    {
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();
        private bool _godMode;
        private bool _isConnected;
        private AppType _appType;
        private int _port;
        private int _serverTunnelPort;
        private string _serviceChannelConnectionId;

        public static GlobalFlagsManager Instance { get; } = new GlobalFlagsManager();

        private GlobalFlagsManager()
        {
        }

        /// <summary>
        /// Null for a name never set; setting null removes the name.
        /// </summary>
        public object this[string name]
        {
            get => _values.TryGetValue(name, out var value) ? value : null;
            set
            {
                if (value == null)
                {
                    _values.TryRemove(name, out _);
                }
                else
                {
                    _values[name] = value;
                }
            }
        }

        public bool GodMode
        {
            get => _godMode;
            set => SetProperty(ref _godMode, value);
        }

        /// <summary>
        /// True while any instrument of the active profile is connected.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        public AppType AppType
        {
            get => _appType;
            set => SetProperty(ref _appType, value);
        }

        /// <summary>
        /// Port the panel listens on.
        /// </summary>
        public int Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        /// <summary>
        /// Port the server gave this panel's tunnel.
        /// </summary>
        public int ServerTunnelPort
        {
            get => _serverTunnelPort;
            set => SetProperty(ref _serverTunnelPort, value);
        }

        public string ServiceChannelConnectionId
        {
            get => _serviceChannelConnectionId;
            set => SetProperty(ref _serviceChannelConnectionId, value);
        }

        public DateTime StartDate { get; set; }

        /// <summary>
        /// Ports the panel may hand out: [low, high].
        /// </summary>
        public int[] PortRange { get; set; }

        /// <summary>
        /// Chromatogram packs being filled, by project and local pack id.
        /// </summary>
        public ConcurrentDictionary<string, object> CurrentChromatogramPack { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Chromatogram groups being filled, by project.
        /// </summary>
        public ConcurrentDictionary<string, object> CurrentChromatogramGroup { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Tells whether a gas chromatograph is among the active instruments; set by the program.
        /// </summary>
        public Func<bool> IsAnyGcFoundGetter { get; set; }

        public bool IsAnyGCFound() => IsAnyGcFoundGetter?.Invoke() == true;
    }
}
