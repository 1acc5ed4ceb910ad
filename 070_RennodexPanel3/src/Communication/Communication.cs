/*
 * Keeps a cache of server descriptions keyed by URL, stored as JSON in the aggregator profile
 * storage, and describes the client that talks to those servers. ServerCache is a lazily built
 * singleton: the first read of Instance loads the stored JSON, and AddServer writes the whole
 * cache back through Save and raises OnAddServer only when the entry changes. Clear raises
 * OnRemoveServer for each removed entry but does not call Save. ServiceClientInfo factories fill
 * in the category, assembly version and process start time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Rennodex.Converter.Logger;
using Rennodex.DataManager;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel3.Maintenance;

namespace Rennodex.Panel3.Communication
{
    public class ServerCache
    {
        private const string StorageKey = "ServerCache";
        /// <summary>
        /// Set on the first read of Instance and reused after that.
        /// </summary>
        private static ServerCache _instance;

        public event Action<ServerInfo> OnAddServer;
        public event Action<ServerInfo> OnRemoveServer;

        public SerializableDictionary<string, ServerInfo> Cache { get; set; } = new SerializableDictionary<string, ServerInfo>();

        public ServerCache()
        {
        }

        public static ServerCache Instance
        {
            get
            {
                return _instance ?? (_instance = Create());
            }
        }

        private static ServerCache Create()
        {
            // An empty stored value, or any exception while deserializing, gives an empty cache. A
            // broken entry is left in storage until the next Save overwrites it.
            var serialized = AggregatorProfileManager.Profiles.Storage[StorageKey];
            if (string.IsNullOrEmpty(serialized))
            {
                return new ServerCache();
            }

            try
            {
                return serialized.JsonDeserializeFromString<ServerCache>();
            }
            catch
            {
                return new ServerCache();
            }
        }

        public void Save()
        {
            // Serializes the whole instance, Cache included, and then SaveSettings persists the
            // profile storage.
            AggregatorProfileManager.Profiles.Storage[StorageKey] = this.JsonSerializeToString<ServerCache>();
            AggregatorProfileManager.Profiles.SaveSettings();
        }

        public void AddServer(string url, ServerInfo serverInfo)
        {
            // Logging happens before the equality check, so calls that change nothing are still
            // logged.
            EventsLogger.Info(this, $"Update server cache for url = [{url}]\r\n{ObjectToStringHelper.Stringify(serverInfo)}");
            var existing = this.Cache[url];

            // The static object.Equals is true when both are null or when
            // existing.Equals(serverInfo) is true. Unless ServerInfo overrides Equals, this is
            // reference equality, so passing the same instance again skips the save and the event.
            if (Equals(existing, serverInfo))
            {
                return;
            }

            this.Cache[url] = serverInfo;
            this.Save();
            this.OnAddServer?.Invoke(serverInfo);
        }

        public void Clear()
        {
            // ToArray takes a snapshot, so removing items does not change the collection being
            // enumerated. Each removal is followed by its own OnRemoveServer call.
            foreach (var item in this.Cache.Items.ToArray())
            {
                this.Cache.Items.Remove(item);
                this.OnRemoveServer?.Invoke(item.Value);
            }
        }

        public IEnumerable<ServerInfo> Servers
        {
            get
            {
                // This is a deferred projection, so each enumeration reflects the cache contents
                // at that moment.
                return this.Cache.Items.Select(i => i.Value);
            }
        }
    }

    public class CachedProfile
    {
        public string Id { get; set; }
        public DateTime LastUsingDate { get; set; }
    }


    [Proxy]
    public class ServiceClientInfo
    {
        public ClientCategory Category { get; set; }
        /// <summary>
        /// Every new instance, including each one made by the factories, starts with this same
        /// session id.
        /// </summary>
        public string Id { get; set; } = EnvironmentVariables.PANEL_SESSION_ID;
        public int Port { get; set; }
        public string IpAddress { get; set; }
        public string LocalIpAddress { get; set; }
        public string ConnectionId { get; set; }
        public string ProfileId { get; set; }
        public string ProfileName { get; set; }
        public string UserId { get; set; }
        public string Version { get; set; }
        public int ProfileConnectionPort { get; set; }
        public string ServerUrl { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add entries without a null check.
        /// </summary>
        public List<CachedProfile> CachedProfiles { get; set; } = new();
        public string StartTime { get; set; }

        /// <summary>
        /// The "s" pattern gives yyyy-MM-ddTHH:mm:ss with no offset. The invariant culture keeps
        /// the text the same on any locale.
        /// </summary>
        private static string OwnStartTime => GlobalFlagsManager.Instance.StartDate.ToString("s", CultureInfo.InvariantCulture);

        /// <summary>
        /// Each read builds a new instance, so changing the returned object does not affect other
        /// callers.
        /// </summary>
        public static ServiceClientInfo Main
        {
            get
            {
                var clientInfo = new ServiceClientInfo();
                clientInfo.Category = ClientCategory.Main;
                // Version is null if the assembly, its name or its version is missing. Otherwise
                // it is the four-part version text.
                clientInfo.Version = Assembly.GetAssembly(typeof(ServiceClientInfo))?.GetName()?.Version?.ToString();
                clientInfo.StartTime = OwnStartTime;
                return clientInfo;
            }
        }

        public static ServiceClientInfo RaspberryMain
        {
            get
            {
                var clientInfo = new ServiceClientInfo();
                clientInfo.Category = ClientCategory.RaspberryMain;
                clientInfo.Version = Assembly.GetAssembly(typeof(ServiceClientInfo))?.GetName()?.Version?.ToString();
                clientInfo.StartTime = OwnStartTime;
                return clientInfo;
            }
        }

        /// <summary>
        /// Only the category, profile, port, user, version and start time are set. The address
        /// fields stay null.
        /// </summary>
        public static ServiceClientInfo Slave(string profileId, bool isRaspBerry, int port, string userId)
        {
            var clientInfo = new ServiceClientInfo();
            // Only the isRaspBerry flag decides between RaspberrySlave and Slave. Both are slave
            // categories, unlike Main and RaspberryMain.
            clientInfo.Category = isRaspBerry ? ClientCategory.RaspberrySlave : ClientCategory.Slave;
            clientInfo.ProfileId = profileId;
            clientInfo.ProfileConnectionPort = port;
            clientInfo.UserId = userId;
            clientInfo.Version = Assembly.GetAssembly(typeof(ServiceClientInfo))?.GetName()?.Version?.ToString();
            clientInfo.StartTime = OwnStartTime;

            return clientInfo;
        }

        public int TunnelPort { get; set; }

        public LocalUpdateState UpdateState { get; set; }
    }

    /// <summary>
    /// Plain update data carried by ServiceClientInfo.UpdateState. The factories here never set it,
    /// so it is null on the instances they return.
    /// </summary>
    [Proxy]
    public class LocalUpdateState
    {
        public LocalUpdateStage Stage { get; set; }

        public string TargetVersion { get; set; }

        public int? Progress { get; set; }

        public string Message { get; set; }

        public string Time { get; set; }
    }
}
