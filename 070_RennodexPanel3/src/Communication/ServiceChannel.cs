/*
 * Runs a SignalR hub that keeps a static registry of connected local clients and brokers
 * request/response exchanges with them. Static methods called from elsewhere send a command
 * through the stored hub context, then block on a wait handle until the client calls back a
 * matching hub method such as ConnectProfileResponse, SearchResponse or SetScan, or until a
 * timeout expires. Hub instances are created per call, so the registry, pending requests, update
 * slots and wait handles all live in static fields that these two halves share. The hub also
 * limits how many clients update at once through timed slots. It also writes diagnostic data
 * uploaded by clients into folders whose resolved paths are checked before writing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Analytic4.MSD.Converter;
using Rennodex.Converter.Logger;
using Rennodex.MoxaUtils;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel3.Controllers;
using Rennodex.Panel3.Helpers;
using Rennodex.Panel3.Tunnel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// SignalR builds a fresh instance for each hub call. Any state that must outlive a call is
    /// therefore kept in static fields.
    /// </summary>
    public class ServiceChannel: Hub
    {
        /// <summary>
        /// Registry of joined clients keyed by SignalR connection id. Join adds entries and
        /// OnDisconnectedAsync removes them. The static helpers search it by profile id, category
        /// and IP.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ServiceClientInfo> _clients = new ConcurrentDictionary<string, ServiceClientInfo>();

        /// <summary>
        /// Connection ids of Main clients that joined with a version older than the server's, kept
        /// in join order. ClientIndex reports a caller's position in this list. List is not
        /// thread-safe, so every access takes OutdatedSync.
        /// </summary>
        private static readonly List<string> _clientsConnectionIds = new List<string>();
        private static readonly object OutdatedSync                = new();

        /// <summary>
        /// Maximum number of connections that may hold an update slot at the same time.
        /// </summary>
        private const int UpdateSlotsCount = 2;

        /// <summary>
        /// A slot granted longer ago than this is treated as stale and reclaimed, even if its
        /// holder never released it.
        /// </summary>
        private static readonly TimeSpan                UpdateSlotLifetime = TimeSpan.FromMinutes(20);
        /// <summary>
        /// Maps a connection id to the UTC time its slot was granted or last renewed. The
        /// dictionary object also serves as its own lock.
        /// </summary>
        private static readonly Dictionary<string, DateTime> UpdateSlots     = new();

        private static readonly TunnelManager TunnelManager = new TunnelManager();

        /// <summary>
        /// Last non-empty ServerUrl reported by a joining client. ConstructSelfUrl takes its port
        /// and path from it, and returns an empty string while it is still empty.
        /// </summary>
        private static string _selfUrl = "";
        
        /// <summary>
        /// GetClients calls this with each client's tunnel key to fill in TunnelPort.
        /// </summary>
        public static int GetTunnelPort(string key, bool forceCreate = false, bool loopbackOnly = false) =>
            TunnelManager.GetBrowserServerPort(key, forceCreate, loopbackOnly);

        public static void DestroyTunnel(string key) =>
            TunnelManager.DestroyTunnel(key);

        public static void DestroyChildTunnels(string serverKey, ICollection<int> keep) =>
            TunnelManager.DestroyChildTunnels(serverKey, keep);
        
        /// <summary>
        /// Linear scan over the registry. True when any joined client, of any category, reports
        /// this profile id.
        /// </summary>
        public static bool IsProfileConnected(string profileId) => _clients.Values.Any(p => p.ProfileId == profileId);

        /// <summary>
        /// Stores the injected hub context so the static methods, which have no hub Context, can
        /// reach clients. It is set on every hub activation, so HubContextProvider.ServiceChannel
        /// stays null until the first hub call arrives.
        /// </summary>
        public ServiceChannel(IHubContext<ServiceChannel> hubContext)
        {
            HubContextProvider.ServiceChannel = hubContext;
        }
        
        /// <summary>
        /// Registers the calling connection and returns its connection id for later calls. The
        /// address fields the client sent are corrected using the HTTP context of the connection.
        /// </summary>
        public string Join(ServiceClientInfo info)
        {
            if (!string.IsNullOrEmpty(info.ServerUrl))
            {
                _selfUrl = info.ServerUrl;
            }

            var httpCtx = Context.GetHttpContext();
            // Prefers the first x-real-ip header value over the socket's remote address. This lets
            // a reverse proxy pass on the real peer address.
            var remoteIp = httpCtx.Request.Headers["x-real-ip"].FirstOrDefault() ?? httpCtx.Connection.RemoteIpAddress.ToString();

            if (string.IsNullOrEmpty(info.LocalIpAddress))
            {
                EventsLogger.Info(this, "LocalIpAddress is null");
                // Falls back to the first entry of the comma-separated X-Forwarded-For list. If
                // that header is absent too, LocalIpAddress stays null.
                info.LocalIpAddress = httpCtx.Request.Headers["X-Forwarded-For"].FirstOrDefault()?.Split(",").FirstOrDefault();
            }

            // A loopback address reported by the client is meaningless to other machines, so it is
            // replaced with the observed remote IP. IPv6 loopback is matched as a substring rather
            // than by equality.
            if (info.LocalIpAddress == IPAddress.Loopback.ToString() || info.LocalIpAddress?.Contains(IPAddress.IPv6Loopback.ToString()) == true)
            {
                EventsLogger.Info(this, $"LocalIpAddress is {info.LocalIpAddress}. Change to {remoteIp}");
                info.LocalIpAddress = remoteIp;
            }
            
            // IpAddress and Port always come from the connection itself, whatever the client put
            // in them.
            info.IpAddress = remoteIp;
            info.Port = httpCtx.Connection.RemotePort;
            info.ConnectionId = Context.ConnectionId;

            if (!string.IsNullOrEmpty(info.ProfileId))
            { 
                // Resolves the display name from the server's profile list. It stays null when no
                // profile has that id.
                info.ProfileName = Rennodex.Panel.Instrument.Aggregator.AggregatorProfileManager.Profiles.FirstOrDefault(p => p.Id == info.ProfileId)?.Name;
            }
            
            // Indexer assignment, so a repeated Join on the same connection replaces the earlier
            // info instead of failing.
            _clients[Context.ConnectionId] = info;

            // Only a Main client whose parsed version compares strictly lower than the server's is
            // queued as outdated. If either version fails to parse to non-null, the client is
            // skipped. A repeated Join adds the id again, and IndexOf then finds the first entry.
            var serverVersion = LocalServerUpdater.ParseVersion(LocalServerUpdater.GetLocalVersion());
            var clientVersion = LocalServerUpdater.ParseVersion(info.Version);
            if (info.Category == ClientCategory.Main && serverVersion != null && clientVersion != null && serverVersion > clientVersion)
            {
                lock (OutdatedSync)
                {
                    _clientsConnectionIds.Add(Context.ConnectionId);
                }
            }

            var builder = new StringBuilder();
            builder.AppendLine("Joined Client");
            builder.AppendLine($"SessionId     : {info.Id}");
            builder.AppendLine($"ConnectionID  : {info.ConnectionId}");
            builder.AppendLine($"Version       : {info.Version}");
            builder.AppendLine($"Address       : {info.IpAddress}:{info.Port}");
            builder.AppendLine($"LocalIpAddress: {info.LocalIpAddress}");
            builder.AppendLine($"Category      : {info.Category}");
            builder.AppendLine($"UserId        : {info.UserId}");
            EventsLogger.Info(this, builder.ToString());
            
            return Context.ConnectionId;
        }

        /// <summary>
        /// Zero-based position of the caller among outdated Main clients, in join order. For
        /// example, the third outdated client to join gets 2, and it moves to 1 when an earlier one
        /// disconnects. Returns -1 for up-to-date, non-Main or already removed connections.
        /// </summary>
        public int ClientIndex()
        {
            lock (OutdatedSync)
            {
                return _clientsConnectionIds.IndexOf(Context.ConnectionId);
            }
        }

        /// <summary>
        /// First purges slots that are older than the lifetime or whose connection has left the
        /// registry. It then grants a slot if the caller already holds one or fewer than two are
        /// held. Example: two clients were granted slots five minutes ago, so a third gets false.
        /// Once one of them disconnects or twenty minutes pass, the third gets true.
        /// </summary>
        public bool RequestUpdateSlot()
        {
            lock (UpdateSlots)
            {
                var now = DateTime.UtcNow;
                // Stale keys are copied to an array before removal, because changing a Dictionary
                // while enumerating it throws.
                foreach (var staleKey in
                         UpdateSlots.Where(s => now - s.Value > UpdateSlotLifetime || !_clients.ContainsKey(s.Key))
                                    .Select(s => s.Key).ToArray())
                    UpdateSlots.Remove(staleKey);

                // A current holder passes even when all slots are taken. The assignment below then
                // refreshes its timestamp and so extends its lifetime.
                if (!UpdateSlots.ContainsKey(Context.ConnectionId) && UpdateSlots.Count >= UpdateSlotsCount)
                    return false;

                UpdateSlots[Context.ConnectionId] = now;
                return true;
            }
        }

        /// <summary>
        /// Removing a slot the caller does not hold is a no-op.
        /// </summary>
        public void ReleaseUpdateSlot()
        {
            lock (UpdateSlots)
            {
                UpdateSlots.Remove(Context.ConnectionId);
            }
        }

        /// <summary>
        /// Ignored when the caller never joined. The info object is the one stored in the registry,
        /// so GetClients sees the new state.
        /// </summary>
        public void ReportUpdateState(LocalUpdateState state)
        {
            if (_clients.TryGetValue(Context.ConnectionId, out var info))
            {
                info.UpdateState = state;
            }
        }

        /// <summary>
        /// Returns false for an empty or unknown connection id. True only means the UpdateNow
        /// message was sent, not that the client updated.
        /// </summary>
        public async Task<bool> UpdateClient(string connectionId)
        {
            if (string.IsNullOrEmpty(connectionId) || !_clients.TryGetValue(connectionId, out var info))
            {
                return false;
            }

            EventsLogger.Info(this, $"Обновление клиента по команде веб-панели. Client: {info.IpAddress}:{info.Port}; ConnectionId: {connectionId}");
            await Clients.Client(connectionId).SendAsync("UpdateNow");
            return true;
        }

        /// <summary>
        /// Same lookup as UpdateClient, but forwards the postpone flag with PostponeUpdate.
        /// </summary>
        public async Task<bool> PostponeClientUpdate(string connectionId, bool postpone)
        {
            if (string.IsNullOrEmpty(connectionId) || !_clients.TryGetValue(connectionId, out var info))
            {
                return false;
            }

            EventsLogger.Info(this, $@"{(postpone ? "Отсрочка" : "Снятие отсрочки")} обновления клиента по команде веб-панели. Client: {info.IpAddress}:{info.Port}; ConnectionId: {connectionId}");
            await Clients.Client(connectionId).SendAsync("PostponeUpdate", postpone);
            return true;
        }

        /// <summary>
        /// Returns the server's profile serialized to bytes, or null when the lookup yields no
        /// profile.
        /// </summary>
        public byte[] GetProfile(string profileId)
        {
            var profile = AggregatorProfileManager.Profiles[profileId];
            if (profile != null)
            {
                return Serializer.SerializeToByteArray(profile);
            }
            return null;
        }

        /// <summary>
        /// For the first slave category checked, finds the profile with an instrument whose address
        /// text equals the client's IP. It then finds the client holding that profile and tells the
        /// calling client to use that client's IP and profile port. For Slave clients, it finds the
        /// client whose IP matches one of the profile's instruments and sends that client its own
        /// URL. Sends are not awaited, so the method returns before delivery.
        /// </summary>
        private void CheckConnections(ServiceClientInfo info)
        {
            if (info.Category == ClientCategory.RaspberrySlave)
            {
                // Instrument addresses are raw bytes; they are turned into IPAddress text so they
                // can be compared with the stored IP string.
                var profile = AggregatorProfileManager.Profiles.FirstOrDefault(p => p.Instruments.Any(i => new IPAddress(i.ConnectionParameters.Address).ToString() == info.IpAddress));

                if (profile != null)
                {
                    var masterClient = _clients.FirstOrDefault(c => c.Value.ProfileId == profile.Id);
                    if (masterClient.Value != null)
                    {
                        Clients.Client(info.ConnectionId).SendAsync("ChangeClientUrl", $"http://{masterClient.Value.IpAddress}:{masterClient.Value.ProfileConnectionPort}");
                    }
                }
            }

            if (info.Category == ClientCategory.Slave)
            {
                var profile = AggregatorProfileManager.Profiles[info.ProfileId];
                if (profile != null)
                {
                    var masterClient = _clients.FirstOrDefault(c => profile.Instruments.Any(i => new IPAddress(i.ConnectionParameters.Address).ToString() == c.Value.IpAddress));
                    if (masterClient.Value != null)
                    {
                        Clients.Client(masterClient.Value.ConnectionId).SendAsync("ChangeClientUrl", $"http://{masterClient.Value.IpAddress}:{masterClient.Value.ProfileConnectionPort}");
                    }
                }
            }
        }

        /// <summary>
        /// Clears the connection from the registry, the outdated list and the update slots. This
        /// frees its slot, and each later outdated client moves up one index. Info is null for a
        /// connection that never joined, hence the null-conditional accesses in the log line.
        /// </summary>
        public override Task OnDisconnectedAsync(Exception exception)
        {
            _clients.TryRemove(Context.ConnectionId, out var info);
            lock (OutdatedSync)
            {
                _clientsConnectionIds.Remove(Context.ConnectionId);
            }
            lock (UpdateSlots)
            {
                UpdateSlots.Remove(Context.ConnectionId);
            }
            EventsLogger.Info(this, $"Client: {info?.IpAddress}; ConnectionId: {info?.ConnectionId}; Category: {info?.Category}; disconnected");
            
            return base.OnDisconnectedAsync(exception);
        }

        /// <summary>
        /// Accepts a client-sent profile only when it is flagged remote and a server profile with
        /// its id exists; otherwise returns false. The values are copied onto the existing object,
        /// so the server keeps the same profile instance, and then saved.
        /// </summary>
        public bool UpdateProfile(byte[] profile)
        {
            var prof = Serializer.DeserializeFromByteArray<AggregatorProfile>(profile);

            if (!prof.IsRemote)
                return false;
            // Cleared before the copy so the stored profile does not inherit the remote flag.
            prof.IsRemote = false;
            
            var existsProfile = AggregatorProfileManager.Profiles[prof.Id];
            if (existsProfile == null)
                return false;
            
            Helpers.ObjectCopy.CopyTo(prof, existsProfile);
            AggregatorProfileManager.Profiles.Save(existsProfile);
            return true;
        }

        private static string LogFolder => Path.Combine(StoragePathHelper.DataFolder, "Log");

        /// <summary>
        /// Example: name "Line" and id "a1" give the folder "Line_a1" under the log root.
        /// </summary>
        private static string GetProfileLogFolder(string profileName, string profileId) => Path.Combine(LogFolder, profileName + "_" + profileId);

        /// <summary>
        /// Resolves both paths to absolute form and trims trailing separators. It returns true when
        /// they are equal or when the path starts with the root plus a separator. The comparison is
        /// ordinal, so case-sensitive. Example with root /data/Log: /data/Log/x is inside,
        /// /data/Logs/x is not because of the separator, and /data/Log/../etc is not after
        /// resolution. An empty base means the current directory.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder));
            var full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
            if (string.Equals(full, root, StringComparison.Ordinal))
            {
                return true;
            }

            // After trimming, the root ends in a separator only when it is a filesystem root such
            // as "/", so the separator is not doubled.
            var prefix = Path.EndsInDirectorySeparator(root) ? root : root + Path.DirectorySeparatorChar;
            return full.StartsWith(prefix, StringComparison.Ordinal);
        }
        
        /// <summary>
        /// Writes the received and sent byte arrays as two sibling files under
        /// Log/&lt;name&gt;_&lt;id&gt;/DiagnosticLog/&lt;instrumentId&gt;. Returns false when the
        /// combined path leaves the log folder.
        /// </summary>
        public bool WriteDiagnocticLog(string profileId, string profileName, string instrumentId, byte[] rx, byte[] tx, DateTime start, DateTime stop)
        {
            // Path.Combine drops earlier parts when a later part is rooted, and the parts may hold
            // "..". The containment check below catches both cases.
            var folder = Path.Combine(GetProfileLogFolder(profileName, profileId), "DiagnosticLog", instrumentId);

            if (!IsWithinFolder(LogFolder, folder))
            {
                return false;
            }

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Both timestamps use hyphens in the time part because colons cannot appear in Windows
            // file names. The files are named <start>.<stop>.rx and <start>.<stop>.tx.
            // FileMode.Create overwrites a previous upload with the same interval.
            var fileName = Path.Combine(folder, start.ToString("yyyy-MM-dd HH-mm-ss") + "." + stop.ToString("yyyy-MM-dd HH-mm-ss"));
            var rxFileName = fileName + ".rx";
            var txFileName = fileName + ".tx";

            // FileShare.ReadWrite lets readers open the file while it is written. Both streams are
            // disposed when the method returns.
            using var rxFs = new FileStream(rxFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            rxFs.Write(rx);

            using var txFs = new FileStream(txFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            txFs.Write(tx);

            return true;

        }

        /// <summary>
        /// Puts one client-named file into the profile's diagnostic folder. The containment check
        /// runs before any directory is created, so a rejected name leaves nothing on disk.
        /// </summary>
        public bool WriteDiagnostic(string profileId, string profileName, string fileName, byte[] data)
        {
            var folder = DiagnosticWriter.GetDiagnosticFolder(profileId);

            var filePath = Path.Combine(folder, fileName);
            if (!IsWithinFolder(folder, filePath))
            {
                return false;
            }

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            using var f = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            f.Write(data,0,data.Length);

            return true;
        }

        /// <summary>
        /// Profile id, channel id and file name all come from the client. Each nesting level is
        /// therefore checked separately against its parent. The levels are created in order, the
        /// channel metadata is written, and then the data file. Any exception is logged and yields
        /// false.
        /// </summary>
        public bool WriteDiagnosticEx(string profileId, DiagnosticChannelMetaData metaData, string fileName, byte[] data)
        {
            try
            {
                var diagnosticRoot = Path.Combine(DiagnosticReaderEx.ServerDiagnosticDir, profileId);
                var folder = Path.Combine(diagnosticRoot, metaData.Id);
                var filePath = Path.Combine(folder, fileName);

                if (!IsWithinFolder(DiagnosticReaderEx.ServerDiagnosticDir, diagnosticRoot) ||
                    !IsWithinFolder(diagnosticRoot, folder) ||
                    !IsWithinFolder(folder, filePath))
                {
                    return false;
                }

                if (!Directory.Exists(DiagnosticReaderEx.ServerDiagnosticDir))
                {
                    Directory.CreateDirectory(DiagnosticReaderEx.ServerDiagnosticDir);
                }

                if (!Directory.Exists(diagnosticRoot))
                {
                    Directory.CreateDirectory(diagnosticRoot);
                }

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                
                // Metadata is rewritten on every call, so the last upload's metadata wins.
                Serializer.JsonSerializeToFile(metaData, Path.Combine(folder, "channel.met"));

                using var f = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                f.Write(data);
                return true;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{9b4f3ffe-8d16-4592-99ce-f06957948028}");
            }

            return false;
        }

        /// <summary>
        /// Runs entirely under SyncConnect because the reply port travels through the single static
        /// _connectionPort and ConnectionEvent. Only one connect can be in flight at a time. If a
        /// Slave already runs the profile, it returns a tunnel or localhost URL. Otherwise it asks
        /// a Main client to start the profile, waits for the port and builds the URL. It returns
        /// null when no client is found or no reply comes, and "AlreadyInUse." when another
        /// non-admin user holds the profile.
        /// </summary>
        public static async Task<string> ConnectProfile(
            string destinationIpAddress, AggregatorProfile profile, string userId, string userRoleId, 
            bool unCloseable, bool ssl, HttpContext httpContext, string sessionId) 
        {
            lock (SyncConnect)
            {
                // The role comparison ignores case.
                var isAdmin = string.Equals(userRoleId, "admin", StringComparison.InvariantCultureIgnoreCase);

                EventsLogger.Debug(nameof(ServiceChannel), $"Подключение профиля {profile.Name} UserId={userId} на удалённом хосте {destinationIpAddress}");
                // Host comes from the current request; port and path come from the URL a client
                // reported in Join. The result is empty if either is missing.
                var profileUri = ConstructSelfUrl(_selfUrl, $"{httpContext.Request.Scheme}://{httpContext.Request.Host}");
                EventsLogger.Info(nameof(ServiceChannel), "SELF URL: " + profileUri);

                // A joined Slave with this profile id means the profile is already running
                // somewhere.
                var slaveClient = _clients.FirstOrDefault(c => c.Value.ProfileId == profile.Id && c.Value.Category == ClientCategory.Slave).Value;

                if (slaveClient != null)
                {
                    // Reuse is refused only when the profile belongs to another user and the
                    // caller is not an admin. The same user or an admin gets the existing URL.
                    if (slaveClient.UserId != userId && !isAdmin)
                    {
                        var message =
                            $"Профиль {profile.Name} уже используется пользователем {slaveClient.UserId}. Одновременное использование профиля двумя пользователями запрещено (за исключением администраторов).";
                        MessageHelper.PopupMessage(
                            "Profile {0} is already in use by user {1}. Simultaneous use of a profile by two users is prohibited (except for administrators).",
                            Ph.P(profile.Name, slaveClient.UserId), 0xffff0000);
                        EventsLogger.Debug(nameof(ServiceChannel), message);
                        return "AlreadyInUse.";
                    }

                    EventsLogger.Debug(nameof(ServiceChannel),
                        $"Профиль {profile.Name} уже запущен на хосте {slaveClient.IpAddress}. Просто возвращаю Url");

                    // A positive value means a tunnel for this profile already exists.
                    var t = TunnelManager.GetBrowserServerPort(profile.Id);
                    if (t > 0)
                    {
                        // Every occurrence of "5000" in the self URL is replaced by the tunnel
                        // port followed by a slash. The scheme is then set from the ssl flag.
                        var newUrl = profileUri.Replace("5000", $"{t}/");
                        var builder = new UriBuilder(newUrl)
                        {
                            Scheme = ssl ? Uri.UriSchemeHttps : Uri.UriSchemeHttp,
                        };
                        // Port -1 makes UriBuilder use the scheme's default port and leave the
                        // port out of the text.
                        if (builder.Port == 80)
                        {
                            builder.Port = -1;
                        }

                        newUrl = builder.Uri.ToString();
                        EventsLogger.Info(nameof(ServiceChannel), "Возвращаю туннельный url " + newUrl);
                        return newUrl;
                    }

                    // Without a tunnel, the caller gets localhost with the port the Slave's host
                    // reported when it started.
                    return $"http://localhost:{slaveClient.ProfileConnectionPort}";
                }

                var hubContext = HubContextProvider.ServiceChannel;
                // Null until a hub instance has been constructed at least once.
                if(hubContext == null) return null;

                ServiceClientInfo client;
                // A session id picks the Main client with that Id. Without one, the Main client at
                // the destination IP is used.
                if (!string.IsNullOrEmpty(sessionId))
                {
                    EventsLogger.Info(hubContext, "Ищу клиента по SessionId " + sessionId);
                    client = _clients.Values.FirstOrDefault(c =>
                        !string.IsNullOrEmpty(sessionId) && c.Id == sessionId && c.Category == ClientCategory.Main);
                }
                else
                {
                    EventsLogger.Info(hubContext, "Ищу клиента по Ip " + destinationIpAddress);
                    client = _clients.Values.FirstOrDefault(c =>
                        c.IpAddress == destinationIpAddress && c.Category == ClientCategory.Main);   
                }

                var autoLoad = false;
                // Fallback only for user ids containing "devtester", ignoring case. It picks the
                // Main client whose cached entry for this profile has the latest LastUsingDate;
                // ascending OrderBy with LastOrDefault selects the last. With no such client it
                // falls back to GetFreeClient. autoLoad then makes the method wait for a tunnel.
                if (client == null && userId.IndexOf("devtester", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    EventsLogger.Debug(nameof(ServiceChannel), "Клиент на хосте " + destinationIpAddress + " отсутствует.");
                    client = _clients.Where(c =>
                    {
                        if (c.Value.Category != ClientCategory.Main) return false;
                        if (c.Value.CachedProfiles.Any(p => p.Id == profile.Id))
                        {
                            return true;
                        }
                        return false;
                    }).OrderBy(c =>
                    {
                        var find = c.Value.CachedProfiles.FirstOrDefault(p => p.Id == profile.Id);
                        return find?.LastUsingDate;
                    }).LastOrDefault().Value ?? GetFreeClient();

                    EventsLogger.Debug(nameof(ServiceChannel), "Пытаюсь поднять сервер на " + client?.IpAddress);
                    autoLoad = true;
                }

                if (client == null)
                {
                    EventsLogger.Info(hubContext, "Нет свободных клиентов. Подключение невозможно.");
                    return null;
                }

                // Reset before sending so a Set left over from an earlier request cannot satisfy
                // this wait. Port -1 stands for no answer yet.
                ConnectionEvent.Reset();
                _connectionPort = -1;
                // The send is waited up to 5 s, then up to 5 s more for ConnectProfileResponse.
                hubContext.Clients.Client(client.ConnectionId).SendAsync("ConnectProfile", Serializer.SerializeToByteArray(profile), userId, unCloseable).Wait(5_000);

                if (!ConnectionEvent.WaitOne(5_000))
                {
                    EventsLogger.Info(hubContext, "Не удалось поднять сервер на " + client.IpAddress);
                    return null;
                }

                // Then polls once a second, at most ten times, for the started Slave to Join. It
                // proceeds whether or not the Slave appears.
                var i = 0;
                while (_clients.FirstOrDefault(c => c.Value.ProfileId == profile.Id && c.Value.Category == ClientCategory.Slave).Value == null && i++ < 10)
                {
                    Thread.Sleep(1_000);
                }

                // The cached entry is added once, with the current UTC time. Reconnecting a
                // profile already cached does not update its date here.
                client.ProfileConnectionPort = _connectionPort;
                if (!client.CachedProfiles.Any(p => p.Id == profile.Id))
                {
                    client.CachedProfiles.Add(new CachedProfile{ Id = profile.Id, LastUsingDate = DateTime.UtcNow });    
                }
                

                EventsLogger.Debug(nameof(ServiceChannel), $"Profile: {profile.Id}({profile.Name}); поднят на {client.IpAddress}:{_connectionPort} для хоста {destinationIpAddress}");

                // Waits up to 50 tries 100 ms apart, about 5 s, for a tunnel. If none appears, it
                // falls through to the localhost URL. Unlike the reuse path, the port is always
                // cleared to the scheme default.
                if (autoLoad)
                {
                    var tunnelPort = -1;
                    var tries = 0;
                    while (tries++<50)
                    {
                        tunnelPort = TunnelManager.GetBrowserServerPort(profile.Id);
                        if (tunnelPort > 0)
                        {
                            var newUrl = profileUri.Replace("5000", $"{TunnelManager.GetBrowserServerPort(profile.Id)}/");
                            var builder = new UriBuilder(newUrl)
                            {
                                Scheme = ssl ? Uri.UriSchemeHttps : Uri.UriSchemeHttp,
                                Port = -1
                            };
                            
                            newUrl = builder.Uri.ToString();
                            EventsLogger.Info(nameof(ServiceChannel), "Возвращаю туннельный url " + newUrl);
                            return newUrl;
                        }
                        Thread.Sleep(100);
                    }
                }

                // The port reported through ConnectProfileResponse for the started profile.
                return $"http://localhost:{_connectionPort}";
            }
        }

        private static string ConstructSelfUrl(string fromClientInfo, string fromContext)
        {
            if (string.IsNullOrEmpty(fromClientInfo) || string.IsNullOrEmpty(fromContext))
            {
                return string.Empty;
            }

            var from = new Uri(fromClientInfo);
            var to = new Uri(fromContext);
            var res = new UriBuilder
            {
                Host = to.Host,
                Path = from.PathAndQuery,
                Port = from.Port
            };

            return res.ToString();
        }

        /// <summary>
        /// Groups clients by IP, keeps only IPs that have a Main client, and orders them by
        /// connection count, smallest first. Example: host A with a Main and two Slaves (3) and
        /// host B with only a Main (1) give B's Main. Every kept group contains a Main, so null is
        /// returned only when no Main client exists.
        /// </summary>
        private static ServiceClientInfo GetFreeClient()
        {
            var groups = _clients.Values.GroupBy(c => c.IpAddress).Where(g => g.Any(c => c.Category == ClientCategory.Main)).OrderBy(g => g.Count());

            foreach (var group in groups)
            {
                var client = group.FirstOrDefault(c => c.Category == ClientCategory.Main);
                if (client != null)
                {
                    return client;
                }
            }
            
            EventsLogger.Info(nameof(ServiceChannel), "Нет свободных клиентов");
            return null;
        }

        /// <summary>
        /// Synchronous GET with a 1 s timeout; any exception yields null. A non-success status
        /// still returns the response. GetAsync buffers the content by default, so it remains
        /// readable after the client is disposed.
        /// </summary>
        public static HttpResponseMessage GetResponse(string url)
        {
            try
            {
                using var client = new HttpClient();
                client.BaseAddress = new Uri(url);
                client.Timeout = TimeSpan.FromMilliseconds(1_000);
                return client.GetAsync(new Uri(url)).Result;
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Handshake between ConnectProfile and ConnectProfileResponse. It is consistent only while
        /// ConnectProfile holds SyncConnect.
        /// </summary>
        private static ManualResetEvent ConnectionEvent = new ManualResetEvent(false);
        private static readonly object SyncConnect      = new object();

        private static int _connectionPort;
        
        /// <summary>
        /// Any connection calling this completes the pending ConnectProfile wait; the caller is not
        /// matched against the target client.
        /// </summary>
        public void ConnectProfileResponse(int port)
        {
            _connectionPort = port;
            ConnectionEvent.Set();
        }

        /// <summary>
        /// One pending search per connection. Result is volatile so the waiting thread sees the
        /// array written by the SearchResponse thread.
        /// </summary>
        private sealed class SearchRequest
        {
            public volatile ConnectionParameters[] Result;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
        }

        /// <summary>
        /// How long, in milliseconds, a search waits for its response.
        /// </summary>
        private const int SearchResponseTimeout = 10_000;

        private static readonly ConcurrentDictionary<string, SearchRequest> SearchRequests = new();

        /// <summary>
        /// Targets the Main client at the given address, or any Main client. Concurrent searches
        /// through the same connection share one request: GetOrAdd returns the existing entry, so
        /// only the first caller, the owner, sends Search. Example: two simultaneous callers send
        /// one message and both get the same array. Null is returned on timeout.
        /// </summary>
        public static ConnectionParameters[] Search(string clientAddress)
        {
            var client = GetConnectedClient(clientAddress);
            if (client.Value == null) return null;
            var hubContext = HubContextProvider.ServiceChannel;
            if (hubContext == null) return null;

            var connectionId = client.Value.ConnectionId;
            var newReq = new SearchRequest();
            var actual = SearchRequests.GetOrAdd(connectionId, newReq);
            var owned = ReferenceEquals(actual, newReq);

            var sw = Stopwatch.StartNew();
            try
            {
                if (owned)
                {
                    // Sending is waited up to 7 s, then the response up to 10 s. Joiners skip the
                    // send and only wait.
                    hubContext.Clients.Client(connectionId).SendAsync("Search").Wait(7_000);
                }
                actual.Done.Wait(SearchResponseTimeout);
            }
            finally
            {
                // Only the owner removes the entry, so the next search after completion starts a
                // new request.
                if (owned) SearchRequests.TryRemove(connectionId, out _);
            }

            var result = actual.Result;
            EventsLogger.Debug(nameof(ServiceChannel),
                result == null
                    ? $"Поиск через {clientAddress}: нет ответа за {sw.ElapsedMilliseconds} мс"
                    : $"Поиск через {clientAddress}: {sw.ElapsedMilliseconds} мс; " +
                      string.Join("; ", result.Select(r => $"{new IPAddress(r.Address)}: {r.Port}")));
            return result;
        }

        /// <summary>
        /// Countdown sized to the number of joined clients, plus the list that callbacks merge
        /// into. Both are shared by all callers of GetLocalProfiles.
        /// </summary>
        private static CountdownEvent _getLocalProfilesEvent;
        private static readonly List<AggregatorProfile> _localProfiles = new();

        /// <summary>
        /// Asks every Main client for its local profiles and waits until the countdown reaches zero
        /// or 5 s pass. The shared list itself is returned, not a copy. Null is returned when no
        /// hub context exists yet.
        /// </summary>
        public static IList<AggregatorProfile> GetLocalProfiles()
        {
            var hubContext = HubContextProvider.ServiceChannel;
            if (hubContext == null) return null;

            _getLocalProfilesEvent = new CountdownEvent(_clients.Count);
            _getLocalProfilesEvent.Reset();
            _localProfiles.Clear();

            hubContext.Clients
                      .Clients(_clients
                              .Where(c => c.Value.Category == ClientCategory.Main)
                              .Select(c => c.Key).ToArray())
                      .SendAsync("GetLocalProfiles");
            _getLocalProfilesEvent.Wait(5_000);

            return _localProfiles;
        }

        /// <summary>
        /// Adds the collected local profiles whose ids were requested, clears their remote flag and
        /// saves the manager. If GetLocalProfiles returns null, the Where call throws; that
        /// exception, like any other, is logged and yields false.
        /// </summary>
        public static bool RestoreProfiles(string[] profiles)
        {
            try
            {
                var restored = GetLocalProfiles().Where(p => profiles.Contains(p.Id));
                foreach (var profile in restored)
                {
                    profile.IsRemote = false;
                    AggregatorProfileManager.Profiles.Add(profile);
                }

                AggregatorProfileManager.Save();
                return true;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(ServiceChannel), ex, "{B034D33B-DBD6-45EB-BDC3-915BC5BB6FB4}");
                return false;
            }
        }

        /// <summary>
        /// Merges under the list's lock and skips profiles the server already has. For duplicate
        /// ids, the existing entry is kept only if its LastUsingDate is strictly later. Example:
        /// equal dates, or a null on either side, make the comparison false, so the incoming
        /// profile replaces it. Each call signals the countdown once.
        /// </summary>
        public void GetLocalProfilesCallBack(AggregatorProfile[] profiles)
        {
            lock (_localProfiles)
            {
                var serverProfiles = AggregatorProfileManager.Profiles;
                foreach (var p in profiles)
                {
                    if (serverProfiles.Any(sp => sp.Id == p.Id))
                        continue;

                    var existing = _localProfiles.FirstOrDefault(pr => pr.Id == p.Id);
                    if (existing == null)
                    {
                        _localProfiles.Add(p);
                    }
                    else if (!(existing.LastUsingDate > p.LastUsingDate))
                    {
                        _localProfiles.Remove(existing);
                        _localProfiles.Add(p);
                    }
                }

                _getLocalProfilesEvent.Signal();
            }
        }

        /// <summary>
        /// Prefers the Main client at the given IP, then any Main client. Returns a default pair
        /// with a null Value when none exist.
        /// </summary>
        private static KeyValuePair<string, ServiceClientInfo> GetConnectedClient(string clientAddress)
        {
            var client = _clients.FirstOrDefault(c => c.Value.Category == ClientCategory.Main && c.Value.IpAddress == clientAddress);
            if (client.Value == null)
            {
                client = _clients.FirstOrDefault(c => c.Value.Category == ClientCategory.Main);
            }
            return client;
        }

        /// <summary>
        /// Ignored when no search is pending for the caller's connection, so a late reply after the
        /// owner removed the entry is dropped.
        /// </summary>
        public void SearchResponse(ConnectionParameters[] result)
        {
            if (!SearchRequests.TryGetValue(Context.ConnectionId, out var request)) return;
            request.Result = result;
            request.Done.Set();
        }
        
        /// <summary>
        /// Works on a snapshot of the registry. It sets TunnelPort on each shared info object, so
        /// the stored entries change too, and returns them sorted by IP text.
        /// </summary>
        public static IEnumerable<ServiceClientInfo> GetClients()
        {
            var clients = _clients.Values.ToArray();
            foreach (var cl in clients)
            {
                cl.TunnelPort = GetTunnelPort(TunnelChannel.TunnelKey(cl));
            }
            return clients.OrderBy(cl => cl.IpAddress);
        }

        /// <summary>
        /// Returns false for an empty or unknown id. Otherwise sends Close and returns true once
        /// sent.
        /// </summary>
        public async Task<bool> CloseClient(string connectionId)
        {
            if (string.IsNullOrEmpty(connectionId) || !_clients.TryGetValue(connectionId, out var info))
            {
                return false;
            }

            EventsLogger.Info(this, $"Закрываю клиента по команде веб-панели. Client: {info.IpAddress}:{info.Port}; ConnectionId: {connectionId}; Category: {info.Category}; ProfileId: {info.ProfileId}");
            await Clients.Client(connectionId).SendAsync("Close");
            return true;
        }

        /// <summary>
        /// Uses one static result property and event for all callers, so concurrent calls share the
        /// same slot. The result is cleared and the event reset before sending. The send and the
        /// reply are each waited up to 5 s, and null is returned on timeout.
        /// </summary>
        public static Moxa[] FindMoxa(string clientAddress)
        {
            var client = GetConnectedClient(clientAddress);
            if (client.Value == null) return null;
            var hubContext = HubContextProvider.ServiceChannel;
            if(hubContext == null) return null;
            
            FindMoxaEvent.Reset();

            FindMoxaResult = null;
            hubContext.Clients.Client(client.Value.ConnectionId).SendAsync("FindMoxa").Wait(5_000);
            FindMoxaEvent.WaitOne(5_000);

            return FindMoxaResult;
        }

        /// <summary>
        /// Sets the shared result and event whichever connection calls.
        /// </summary>
        public void FindMoxaResponse(Moxa[] moxas)
        {
            FindMoxaResult = moxas;
            FindMoxaEvent.Set();
        }

        private static Moxa[] FindMoxaResult { get; set; }
        private static readonly ManualResetEvent FindMoxaEvent = new ManualResetEvent(false);

        /// <summary>
        /// Sends the new address without waiting for a reply. It still clears the shared find
        /// result and resets its event before sending.
        /// </summary>
        public static void SetMoxaAddress(string clientAddress, Moxa moxa, string address)
        {
            var client = GetConnectedClient(clientAddress);
            if (client.Value == null) return;
            var hubContext = HubContextProvider.ServiceChannel;
            if(hubContext == null) return;
            
            FindMoxaEvent.Reset();

            FindMoxaResult = null;
            hubContext.Clients.Client(client.Value.ConnectionId).SendAsync("SetMoxaAddress", moxa, address).Wait(5_000);
        }

        /// <summary>
        /// The bundle is keyed by the target connection id, and GetOrAdd reuses a bundle still
        /// pending for that connection. It resets, sends, waits up to 5 s for SetInRecord, then
        /// removes the bundle. Null is returned on timeout.
        /// </summary>
        public static InRecord GetInRecord(A4S_MSDQueryArgs args)
        {
            var hubContext = HubContextProvider.ServiceChannel;
            if (hubContext == null) return null;

            var buf = InRecords.GetOrAdd(args.service_channel_connection_id, new InRecordBundle());
            buf.Event.Reset();
            buf.InRecord = null;
            hubContext.Clients.Client(args.service_channel_connection_id).SendAsync("GetInRecord", args).Wait(5_000);
            buf.Event.WaitOne(5_000);
            InRecords.Remove(args.service_channel_connection_id, out _);
            return buf.InRecord;
        }

        private static readonly ConcurrentDictionary<string, InRecordBundle> InRecords = new();
        
        /// <summary>
        /// Pairs the reply value with the event its waiter blocks on.
        /// </summary>
        internal class InRecordBundle
        {
            public InRecord InRecord { get; set; }
            public ManualResetEvent Event { get; set; } = new(false);
        }
        
        /// <summary>
        /// Accepted only when a request is pending for the caller's own connection, so the reply
        /// must come from the connection the request went to.
        /// </summary>
        public void SetInRecord(InRecord inRecord)
        {
            var connectionId = Context.ConnectionId;
            if (!InRecords.TryGetValue(connectionId, out var buf)) return;
            buf.InRecord = inRecord;
            buf.Event.Set();
        }

        /// <summary>
        /// The arguments arrive as JSON and are sent on as JSON. Scan is preset to an empty array,
        /// so no hub context or no reply within 5 s yields an empty array, not null.
        /// </summary>
        public static A4MidScan[] GetScan(string obj)
        {
            var args = Serializer.JsonDeserializeFromString<A4S_MSDQueryArgs>(obj);
            var hubContext = HubContextProvider.ServiceChannel;
            if (hubContext == null) return Array.Empty<A4MidScan>();

            // A bundle still pending for the same connection is reused instead of replaced.
            if(!_scans.TryGetValue(args.service_channel_connection_id, out var bundle))
            {
                _scans[args.service_channel_connection_id] = bundle = new ScanBundle();                
            }
            
            bundle.Event.Reset();
            bundle.Scan = Array.Empty<A4MidScan>();
            
            hubContext.Clients.Client(args.service_channel_connection_id).SendAsync("GetScan", Serializer.JsonSerializeToString(args)).Wait(5_000);
            bundle.Event.WaitOne(5_000);
            _scans.Remove(args.service_channel_connection_id, out _);
            return bundle.Scan;
        }

        private static readonly ConcurrentDictionary<string, ScanBundle> _scans = new();
        
        internal class ScanBundle
        {
            public A4MidScan[] Scan { get; set; }
            public ManualResetEvent Event { get; set; } = new(false);
        }
        
        public void SetScan(A4MidScan[] scan)
        {
            var connectionId = Context.ConnectionId;
            if (!_scans.TryGetValue(connectionId, out var buf)) return;
            buf.Scan = scan;
            buf.Event.Set();
        }

        /// <summary>
        /// Same request/reply pattern as GetInRecord, keyed by target connection, with null on
        /// timeout.
        /// </summary>
        public static BufferContainer GetMsdSettings(A4S_MSDQueryArgs args)
        {
            var hubContext = HubContextProvider.ServiceChannel;
            if (hubContext == null) return null;

            if(!_settings.TryGetValue(args.service_channel_connection_id, out var buf))
            {
                _settings[args.service_channel_connection_id] = buf = new SettingsBundle();
            }
            buf.Event.Reset();
            buf.Buffer = null;
            hubContext.Clients.Client(args.service_channel_connection_id).SendAsync("GetMsdSettings", args).Wait(5_000);
            buf.Event.WaitOne(5_000);
            _settings.Remove(args.service_channel_connection_id, out _);
            return buf.Buffer;
        }

        private static readonly ConcurrentDictionary<string, SettingsBundle> _settings = new();

        internal class SettingsBundle
        {
            public BufferContainer Buffer { get; set; }
            public ManualResetEvent Event { get; set; } = new(false);
        }

        /// <summary>
        /// Ignored unless a settings request is pending for the caller's connection.
        /// </summary>
        public void SetMsdSettings(BufferContainer buffer)
        {
            var connectionId = Context.ConnectionId;
            if (!_settings.TryGetValue(connectionId, out var buf)) return;
            buf.Buffer = buffer;
            buf.Event.Set();
        }

        /// <summary>
        /// Per profile id: the event GetDiagnosticChannels waits on, and a timer that sets it once
        /// replies stop arriving.
        /// </summary>
        private static readonly ConcurrentDictionary<string, DiagnosticTimerBundle> DiagnosticChannelsEvents = new();


        internal class DiagnosticTimerBundle
        {
            public Timer Timer { get; set; }
            public ManualResetEvent Event { get; set; }
        }


        /// <summary>
        /// Per profile id: channel metadata keyed by channel id, merged from client replies and
        /// discarded after each request.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, DiagnosticChannelMetaData>> DiagnosticChannels = new();

        /// <summary>
        /// Broadcasts to every Main client. Each reply merges its channels and restarts the timer
        /// at 100 ms, so the wait ends 100 ms after the last reply or at 5 s. Example: replies at
        /// 500 and 550 ms end the wait near 650 ms. Returns the merged channels, or null when
        /// nobody answered.
        /// </summary>
        public static DiagnosticChannelMetaData[] GetDiagnosticChannels(string profileId)
        {
            try
            {
                var hubContext = HubContextProvider.ServiceChannel;
                if (hubContext == null) return null;

                var bundle = DiagnosticChannelsEvents.GetOrAdd(profileId, _ =>
                {
                    var b = new DiagnosticTimerBundle();
                    b.Event = new ManualResetEvent(false);
                    return b;
                });

                // The single-argument Timer constructor leaves the timer stopped until Change is
                // called by a reply.
                bundle.Timer = new Timer(_ =>
                {
                    bundle.Event.Set();
                });
                
                bundle.Event.Reset();

                hubContext.Clients
                          .Clients(_clients
                                  .Where(c => c.Value.Category == ClientCategory.Main)
                                  .Select(c => c.Key).ToArray())
                          .SendAsync("GetDiagnosticChannels", profileId);
                
                bundle.Event.WaitOne(5_000);

                // When several clients report the same channel id, the last reply wins.
                return DiagnosticChannels.TryGetValue(profileId, out var channels) ? channels.Values.ToArray() : null;
            }
            finally
            {
                // Removes the bundle and collected channels even when sending throws, so the next
                // request starts clean.
                if (DiagnosticChannelsEvents.Remove(profileId, out var b) && b!=null)
                {
                    b.Timer.Dispose();
                    b.Event.Dispose();
                }
                DiagnosticChannels.Remove(profileId, out _);
            }

        }

        /// <summary>
        /// Dropped when the list is empty or no request for the profile is pending. Otherwise the
        /// channels are merged and the timer is set to fire once after 100 ms.
        /// </summary>
        public void GetDiagnosticChannelsResponse(string profileId, DiagnosticChannelMetaData[] channels)
        {
            if(channels == null || channels.Length < 1)
                return;
            
            if (!DiagnosticChannelsEvents.TryGetValue(profileId, out var be))
            {
                return;
            }
            
            var serverChannels = DiagnosticChannels.GetOrAdd(profileId, _ => new ConcurrentDictionary<string, DiagnosticChannelMetaData>());
            foreach (var channel in channels)
            {
                serverChannels[channel.Id] = channel;
            }
            be.Timer.Change(100, 0);
        }

        /// <summary>
        /// Keyed by profile id concatenated with channel id, for example "p1" and "c2" give "p1c2".
        /// </summary>
        private static readonly ConcurrentDictionary<string, DiagnosticTimerBundle> SamplesTimers = new();
        
        /// <summary>
        /// Broadcasts the request. Clients stream files back through
        /// GetDiagnosticChannelSamplesResponse, which writes them to disk, so this method returns
        /// nothing. The timer fires after 5 s if nothing finishes, and each finished upload resets
        /// it to 1 s, with a hard limit of one minute. Example: one upload finishing at 3 s lets
        /// the call return at about 4 s.
        /// </summary>
        public static void GetDiagnosticChannelSamples(DiagnosticRequest request)
        {
            EventsLogger.Info(nameof(ServiceChannel), $"Запрос диагностики у локалдьных серверов; Профиль: {request.profileId}; Канал {request.channelId}; Старт: {request.start}; Стоп: {request.stop}");
            
            var hubContext = HubContextProvider.ServiceChannel;
            if (hubContext == null) return;
            
            // The channel folder is created before waiting so uploads can write into it.
            var folder = Path.Combine(DiagnosticReaderEx.ServerDiagnosticDir, request.profileId, request.channelId);
            if (!IsWithinFolder(DiagnosticReaderEx.ServerDiagnosticDir, folder))
            {
                return;
            }

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var bundle = SamplesTimers.GetOrAdd(request.profileId + request.channelId, _ => new DiagnosticTimerBundle());

            // Each request waits on its own event and timer: a second request for the channel replaces the bundle's.
            var received = bundle.Event = new ManualResetEvent(false);
            received.Reset();
            var timer = bundle.Timer = new Timer(_ =>
            {
                received.Set();
            });
            
            hubContext.Clients
                      .Clients(_clients
                              .Where(c => c.Value.Category == ClientCategory.Main)
                              .Select(c => c.Key).ToArray())
                      .SendAsync("GetDiagnosticChannelSamples", request);
            
            EventsLogger.Info(nameof(ServiceChannel), $"Ожидаю диагностику от локальных серверов; Профиль: {request.profileId}; Канал {request.channelId}; Старт: {request.start}; Стоп: {request.stop}");
            
            timer.Change(5000, 0); // если в течении 5 сек не будет ни одного ответа, метод вернёт управление
            received.WaitOne(TimeSpan.FromMinutes(1)); // но всё равно, не больше 1 минуты ждём. 
            EventsLogger.Info(nameof(ServiceChannel), $"Диагностика от локальных серверов получена; Профиль: {request.profileId}; Канал {request.channelId}; Старт: {request.start}; Стоп: {request.stop}");
            
            // After removal, late uploads are still written but no longer affect any timer.
            SamplesTimers.TryRemove(request.profileId + request.channelId, out _);
        }
        
        /// <summary>
        /// Receives one streamed file per call and drains the channel until the sender completes,
        /// writing chunks in arrival order. It then shortens the requester's timer to 1 s, so the
        /// requester returns 1 s after the last finished upload.
        /// </summary>
        public async Task GetDiagnosticChannelSamplesResponse(string profileId, string channelId, string fileName, DiagnosticChannelMetaData metaData, ChannelReader<byte[]> stream)
        {
            var folder = Path.Combine(DiagnosticReaderEx.ServerDiagnosticDir, profileId, channelId);
            var filePath = Path.Combine(folder, fileName);
            
            EventsLogger.Info(nameof(ServiceChannel), $"Получена диагностика от локального сервера; Профиль: {profileId}; Канал {channelId}; Файл: {fileName};");

            if (!IsWithinFolder(DiagnosticReaderEx.ServerDiagnosticDir, folder) || !IsWithinFolder(folder, filePath))
            {
                return;
            }

            DiagnosticChannelWriter.WriteMetaData(folder, metaData);
            EventsLogger.Info(nameof(ServiceChannel), $"Метаданные диагностики канала сохранены; Профиль: {profileId}; Канал {channelId}; Файл: {fileName};");
            
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            
            // FileMode.Create truncates a file left by an earlier upload with the same name.
            await using var file = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            while (await stream.WaitToReadAsync())
            {
                while (stream.TryRead(out var bytes))
                {
                    file.Write(bytes);
                }
            }

            // The bundle is missing when the request already ended; then only the file is kept.
            if (SamplesTimers.TryGetValue(profileId + channelId, out var timerBundle))
            {
                timerBundle.Timer.Change(1000, 0);
            }
        }
    }
}
