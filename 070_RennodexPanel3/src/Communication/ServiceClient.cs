/*
 * Connects this panel to the main server's SignalR service hub, so the server can run commands on
 * the panel and the panel can push data back to it. The constructor registers one handler per hub
 * command. Each handler unpacks the untyped argument array, asks the local helpers (aggregator
 * engine, diagnostic writer, Moxa helper, profile manager, update manager) for results, and
 * answers through a named hub method. Public methods let the rest of the panel call the hub
 * directly. While the hub is disconnected, profile saves are queued in a dictionary and flushed
 * when the connection is next established.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using System.Threading.Tasks;
using Analytic4.MSD.Converter;
using Rennodex.Converter.Logger;
using Rennodex.MoxaUtils;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel3.Controllers;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// Hub client whose handlers read their arguments by position from the object array that
    /// SignalR builds from the types listed at registration.
    /// </summary>
    public class ServiceClient : SignalClient
    {
        /// <summary>
        /// Profiles that could not be sent while disconnected, keyed by profile Id, so a later save
        /// of the same profile replaces the earlier one and only the latest version is sent on
        /// reconnect.
        /// </summary>
        private readonly ConcurrentDictionary<string, AggregatorProfile> _profilesForSave = new ConcurrentDictionary<string, AggregatorProfile>();

        /// <summary>
        /// Points to the most recently constructed client, because the constructor overwrites it.
        /// </summary>
        public static ServiceClient Instance { get; private set; }

        public ServiceClient(string url) : base(url)
        {
            Instance = this;

            // Each type array tells SignalR how to deserialize the incoming arguments, so handler
            // casts such as arg[0] as Moxa depend on these lists staying in step with the server's
            // call signatures.
            Connection.On("ConnectProfile", new[] { typeof(byte[]), typeof(string), typeof(bool) }, OnConnectProfile);
            Connection.On("Search", Type.EmptyTypes, OnSearch);
            Connection.On("ChangeClientUrl", new[] { typeof(string) }, OnChangeClientUrl);
            Connection.On("FindMoxa", Type.EmptyTypes, OnFindMoxa);
            Connection.On("SetMoxaAddress", new[] { typeof(Moxa), typeof(string) }, OnSetMoxaAddress);
            Connection.On("GetInRecord", new[] { typeof(A4S_MSDQueryArgs) }, OnIsInRecord);
            Connection.On("GetScan", new[] { typeof(string) }, OnGetScan);
            Connection.On("GetMsdSettings", new[] { typeof(A4S_MSDQueryArgs) }, OnGetMsdSettings);
            Connection.On("GetDiagnosticChannels", new[] { typeof(string) }, OnGetDiagnosticChannels);
            Connection.On("GetDiagnosticChannelSamples", new[] { typeof(DiagnosticRequest) }, OnGetDiagnosticChannelSamples);
            Connection.On("GetLocalProfiles", Type.EmptyTypes, OnGetLocalProfiles);
            Connection.On("Close", Type.EmptyTypes, OnClose);
            Connection.On("UpdateNow", Type.EmptyTypes, OnUpdateNow);
            Connection.On("PostponeUpdate", new[] { typeof(bool) }, OnPostponeUpdate);
        }

        private Task OnUpdateNow(object[] arg)
        {
            EventsLogger.Info(this, "Обновление по команде веб-панели главного сервера.");
            LocalServerUpdateManager.UpdateNow();
            return Task.CompletedTask;

        }

        private Task OnPostponeUpdate(object[] arg)
        {
            // The flag is true only when the argument is a boxed bool true; null or any other
            // value clears the postponement.
            bool postpone = true.Equals(arg[0]);
            EventsLogger.Info(this, postpone
                ? "Обновление отложено командой веб-панели главного сервера."
                : "Отсрочка обновления снята командой веб-панели главного сервера.");
            LocalServerUpdateManager.Postpone(postpone);
            return Task.CompletedTask;

        }

        private Task OnClose(object[] arg)
        {
            EventsLogger.Info(this, "Срубаем приложение по команде Close сервисного канала.");
            CloseAppHelper.Close(() => false);
            return Task.CompletedTask;
        }

        private async Task OnGetLocalProfiles(object[] arg)
        {
            // Lists the profiles found in the local profiles folder and returns them as an array
            // in a single callback.
            AggregatorProfiles profiles = new AggregatorProfiles(AggregatorProfileManager.ProfilesFolder);
            await Connection.InvokeAsync("GetLocalProfilesCallBack", profiles.ToArray());
        }

        private async Task OnGetDiagnosticChannelSamples(object[] arg)
        {
            // Each compressed temporary copy gets this prefix, which is stripped again before the
            // date is parsed and before the file name is sent.
            string tempPrefix = "temp";
            DiagnosticRequest request = arg[0] as DiagnosticRequest;
            if (request == null)
            {
                return;
            }
            EventsLogger.Debug(nameof(ServiceClient), "OnGetDiagnosticChannelSamples for " + request.channelId + " +");
            List<string> compressedFilesToDelete = new List<string>();
            try
            {
                string dir = Path.Combine(DiagnosticWriterEx.DiagnosticDirectory, request.profileId, request.channelId);
                if (!Directory.Exists(dir))
                {
                    return;
                }
                // Each raw .sam file is compressed to a temporary archive first, so it shows up
                // with the existing .gz files below; the paths are recorded so the finally block
                // can delete them.
                IEnumerable<string> files = Directory.EnumerateFiles(dir, "*.sam");
                foreach (string file in files)
                {
                    compressedFilesToDelete.Add(Rennodex.Panel.Common.Primitives.Helpers.ZipHelper.Compress(file, false, tempPrefix));
                }

                // The filter keeps only archives whose date, read from the name without the
                // prefix, falls inside the requested start–stop range, with both ends included.
                var dataFiles = Directory.EnumerateFiles(dir, "*.gz").Where(f =>
                {
                    DateTime date = DiagnosticReaderEx.GetDate(f.Replace(tempPrefix, ""));
                    return date >= request.start && date <= request.stop;
                }).ToArray();


                // The read buffer is 50 * 1024 * 2 = 102400 bytes, so a 250000-byte archive is
                // sent as three chunks of 102400, 102400 and 45200 bytes.
                byte[] buffer = new byte[50 * 1024 * 2];
                foreach (string dataFile in dataFiles)
                {
                    using (FileStream fileStream = new FileStream(dataFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // The capacity counts items, not bytes; it is set to the file length, and
                        // every chunk holds at least one byte, so there are never more chunks than
                        // slots and WriteAsync does not wait on the reader.
                        Channel<byte[]> channel = System.Threading.Channels.Channel.CreateBounded<byte[]>((int)fileStream.Length);
                        DiagnosticChannelMetaData metaData = DiagnosticChannelWriter.ReadMetaData(dir);
                        // The channel reader is passed as a streaming argument, so the server
                        // receives the metadata first and then reads the chunks as they are
                        // written below.
                        await Connection.SendAsync("GetDiagnosticChannelSamplesResponse", request.profileId, request.channelId, Path.GetFileName(dataFile.Replace(tempPrefix, "")),
                            metaData, channel.Reader);
                        while (fileStream.Length > fileStream.Position)
                        {
                            int count = fileStream.Read(buffer);
                            // Take(count) copies only the bytes actually read, so the short last
                            // chunk does not carry stale buffer contents.
                            await channel.Writer.WriteAsync(buffer.Take(count).ToArray());
                        }
                        // Completing the writer ends the stream for this file on the server side
                        // before the next file is opened.
                        channel.Writer.Complete();
                    }
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{BB5789C7-F960-4D70-9BDB-03BBFA471EA9}");
            }
            finally
            {
                // Temporary archives are removed whether streaming succeeded or threw; the
                // original .sam and .gz files are left in place.
                foreach (string fileToDelete in compressedFilesToDelete)
                {
                    File.Delete(fileToDelete);
                }
                EventsLogger.Debug(nameof(ServiceClient), "OnGetDiagnosticChannelSamples for " + request.channelId + " -");
            }
        }

        private Task OnGetDiagnosticChannels(object[] arg)
        {
            string profileId = arg[0] as string;
            if (string.IsNullOrEmpty(profileId))
            {
                return Task.CompletedTask;
            }
            // The channel list is sent back together with the profile Id so the server can match
            // the reply to its request.
            return Connection.InvokeAsync("GetDiagnosticChannelsResponse", profileId, DiagnosticWriterEx.GetChannels(profileId));
        }

        private async Task OnGetMsdSettings(object[] arg)
        {
            // When there is no connected engine or no session writer, the reply is null; otherwise
            // it is the settings bytes widened to ints, so a byte 0xFF is sent as 255.
            A4S_MSDQueryArgs args = (A4S_MSDQueryArgs)arg[0];
            Aggregator aggregator = AggregatorManager.Instance.ActiveAggregator;
            AggregatorEngine engine = aggregator?.Engine;
            if (engine == null || !engine.IsConnected)
            {
                SetMsdSettings(null);
                return;
            }

            SessionEngine sessionEngine = aggregator.Engine.SessionProcessor.GetEngine(args.projId, args.injId);
            if (sessionEngine?.MsdWriter == null)
            {
                SetMsdSettings(null);
                return;
            }
            SetMsdSettings(new BufferContainer() { buf = sessionEngine.MsdWriter.GetMsdSettings().Select(b => (int)b).ToArray() });
        }

        /// <summary>
        /// The send is started without being awaited by the handler, so the handler returns before
        /// delivery, and send failures are only logged at debug level.
        /// </summary>
        private async void SetMsdSettings(BufferContainer container)
        {
            try
            {
                await Connection.InvokeAsync("SetMsdSettings", container);
            }
            catch (Exception e)
            {
                EventsLogger.Debug(this, "SetMsdSettings: " + e.Message);
            }
        }

        private async Task OnGetScan(object[] arg)
        {
            // Unlike the other MSD queries, this argument arrives as a JSON string and is
            // deserialized here.
            A4S_MSDQueryArgs args = Serializer.JsonDeserializeFromString<A4S_MSDQueryArgs>((string)arg[0]);
            Aggregator aggregator = AggregatorManager.Instance.ActiveAggregator;
            AggregatorEngine engine = aggregator?.Engine;
            if (engine == null || !engine.IsConnected)
            {
                SetScan(Array.Empty<A4MidScan>());
                return;
            }

            SessionEngine sessionEngine = aggregator.Engine.SessionProcessor.GetEngine(args.projId, args.injId);
            A4MidScan[] scans = sessionEngine?.MsdWriter?.GetScan(args.times);

            if (scans == null)
            {
                SetScan(Array.Empty<A4MidScan>());
                return;
            }
            // If any returned scan is null or has a NaN or infinite start or end mass, the whole
            // reply becomes an empty array instead of a partial list.
            foreach (A4MidScan scan in scans)
            {
                if (scan == null ||
                    double.IsNaN(scan.scan.startMass) ||
                    double.IsInfinity(scan.scan.startMass) ||
                    double.IsNaN(scan.scan.endMass) ||
                    double.IsInfinity(scan.scan.endMass))
                {
                    SetScan(Array.Empty<A4MidScan>());
                    return;
                }
            }
            SetScan(scans);
        }

        private async void SetScan(A4MidScan[] scans)
        {
            try
            {
                await Connection.InvokeAsync("SetScan", scans);
            }
            catch (Exception e)
            {
                EventsLogger.Debug(this, "SetScan: " + e.Message);
            }
        }

        private async Task OnIsInRecord(object[] arg)
        {
            A4S_MSDQueryArgs args = (A4S_MSDQueryArgs)arg[0];
            Aggregator aggregator = AggregatorManager.Instance.ActiveAggregator;
            AggregatorEngine engine = aggregator?.Engine;
            // The result is true when the session processor has an engine for the project and
            // injection ids; it is then reset to a default InRecord if the engine is missing or
            // disconnected.
            var inRecord = new InRecord { result = engine?.SessionProcessor.GetEngine(args.projId, args.injId) != null };
            if (engine == null || !engine.IsConnected)
            {
                inRecord = new InRecord();
            }
            await Connection.InvokeAsync("SetInRecord", inRecord);
        }

        private async Task OnSetMoxaAddress(object[] arg)
        {
            Moxa moxa = arg[0] as Moxa;
            string address = arg[1] as string;
            if (moxa == null || string.IsNullOrEmpty(address))
            {
                return;
            }

            // IPAddress.Parse throws on text that is not a valid IP address; nothing is sent back
            // to the hub either way.
            MoxaHelper.Instance.SetSettings(moxa, IPAddress.Parse(address));
        }
        private async Task OnFindMoxa(object[] arg)
        {
            await Connection.InvokeAsync("FindMoxaResponse", MoxaHelper.Instance.Refresh().Moxas);
        }

        private async Task OnChangeClientUrl(object[] arg)
        {
            string url = arg[0] as string;
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            AggregatorChannel.ChangeClientUrl(url);
        }

        private async Task OnSearch(object[] arg)
        {
            List<ConnectionParameters> result = new List<ConnectionParameters>();
            await SearchHelper.Search(result);
            // Results are sorted by serial and then by plugin id, so the server receives them in a
            // stable order.
            await Connection.InvokeAsync("SearchResponse", result.OrderBy(c => c.Serial).ThenBy(c => c.PluginId));
        }

        private static string GetSerial(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }
            Match serial = Regex.Match(source, @"^[a-z0-9A-Z_ -.#]+");
            return serial.Value;
        }

        private async Task OnConnectProfile(object[] arg)
        {
            // The server info is looked up with the hub URL stripped of "/service"; a missing
            // entry makes the dictionary indexer throw before any profile work begins.
            ServerInfo serverInfo = ServerCache.Instance.Cache[Url.Replace("/service", "")];
            AggregatorProfile profile = Serializer.DeserializeFromByteArray<AggregatorProfile>(arg[0] as byte[]);
            // In standalone mode the profile is not added to the shared profile list, but it is
            // still saved below.
            if (!CommandLine.StandAlone)
            {
                AggregatorProfileManager.Profiles.Add(profile);
            }
            if (!string.IsNullOrEmpty(profile.Token))
            {
                // The stored token is decrypted and refreshed against the server's auth URL; a
                // null key means the refresh was rejected.
                string token = AuthClientWrapper.DecryptToken(profile.Token);
                var authClientProfile = AuthClientWrapper.RefreshToken(token, serverInfo.auth_url);
                if (authClientProfile.Key != null)
                {
                    AuthClientWrappers.Instance[serverInfo.auth_url].Login(authClientProfile.Key.ShortToken);
                    AuthClientWrappers.Instance[serverInfo.auth_url].StoreToken(serverInfo.auth_url);
                    // After login with the short token, the profile keeps the new long token in
                    // encrypted form, so later launches reuse the refreshed credentials.
                    profile.Token = AuthClientWrapper.EncryptToken(authClientProfile.Key.LongToken);
                }
                else
                {
                    EventsLogger.Info(nameof(ServiceClient), "Токен профиля " + profile.Name + " не прошёл проверку, профиль запускается без авторизации");
                    // Clearing the token makes the launch below run without authorization.
                    profile.Token = null;
                }
            }
            profile.IsRemote = true;
            AggregatorProfileManager.Profiles.Save(profile, CommandLine.StandAlone ? "Slave" : null);
            // arg[1] is passed as a string (null if it is another type), and arg[2] enables its
            // flag only when it is a boxed true; the client index that Connect returns is the
            // reply to the server.
            int clientIndex = ProfileLauncher.Connect(profile, arg[1] as string, serverInfo, true.Equals(arg[2]), profile.Token);
            await Connection.InvokeAsync("ConnectProfileResponse", clientIndex);
        }

        public bool WriteDiagnocticLog(string profileId, string profileName, string instrumentId, byte[] rx, byte[] tx, DateTime start, DateTime stop)
        {
            if (Connection.State != HubConnectionState.Connected)
            {
                return false;
            }
            // Returns false without sending when disconnected; otherwise it blocks the calling
            // thread on .Result until the hub replies.
            return Connection.InvokeAsync<bool>("WriteDiagnocticLog", profileId, profileName, instrumentId, rx, tx, start, stop).Result;
        }

        public bool WriteDiagnosticEx(string profileId, DiagnosticChannelMetaData metaData, string fileName, byte[] data)
        {
            try
            {
                // Blocks until the hub replies and reports any failure, including a lost
                // connection, as false after logging it.
                return Connection.InvokeAsync<bool>("WriteDiagnosticEx", profileId, metaData, fileName, data).Result;
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{ea0fd832-372f-431f-95ad-6df8d1b0690e}");
                return false;
            }
        }

        public async Task<string> Join(ServiceClientInfo info, string url)
        {
            // The local IP is chosen for the target URL and written into info before logging, so
            // the server sees the address used to reach it.
            info.LocalIpAddress = LocalIpHelper.GetLocalIpFor(url);
            StringBuilder builder = new StringBuilder();
            builder.AppendLine();
            builder.AppendLine($"\tServer:          {new Uri(url).Host}");
            builder.AppendLine($"\tId:              {info.Id}");
            builder.AppendLine($"\tClient category: {info.Category}");
            builder.AppendLine($"\tJoin as:         {info.UserId}");
            builder.AppendLine($"\tLocal Ip:        {info.LocalIpAddress}");
            EventsLogger.Warning(this, builder.ToString());
            // The summary is logged even when disconnected, and in that case null is returned
            // instead of a join reply.
            if (Connection.State != HubConnectionState.Connected)
            {
                return null;
            }
            return await Connection.InvokeAsync<string>("Join", info);
        }

        public async Task<int> GetClientIndex()
        {
            return await Connection.InvokeAsync<int>("ClientIndex");
        }

        // Возвращает true, если слот получен; false, если занят; null — если сервер не поддерживает слоты.
        public async Task<bool?> RequestUpdateSlot()
        {
            try
            {
                // Only HubException, a server-side error such as an unknown method, is mapped to
                // null; other exceptions reach the caller.
                return await Connection.InvokeAsync<bool>("RequestUpdateSlot");
            }
            catch (HubException)
            {
                return null;
            }
        }

        public async Task ReleaseUpdateSlot()
        {
            try
            {
                if (Connection.State == HubConnectionState.Connected)
                {
                    await Connection.InvokeAsync("ReleaseUpdateSlot");
                }
            }
            catch (Exception e)
            {
                EventsLogger.Debug(this, "ReleaseUpdateSlot: " + e.Message);
            }
        }

        // Сообщает серверу текущую стадию локального обновления; возвращает false, если сервер не поддерживает.
        public async Task<bool> ReportUpdateState(LocalUpdateState state)
        {
            // When disconnected, true is returned without sending, so callers carry on as if the
            // report were accepted.
            if (Connection.State != HubConnectionState.Connected)
            {
                return true;
            }
            try
            {
                await Connection.InvokeAsync("ReportUpdateState", state);
                return true;
            }
            catch (HubException)
            {
                return false;
            }
        }

        public async Task<byte[]> GetProfile(string profileId)
        {
            // Returns null when disconnected; otherwise returns the serialized profile bytes from
            // the server.
            if (Connection.State != HubConnectionState.Connected)
            {
                return null;
            }
            return await Connection.InvokeAsync<byte[]>("GetProfile", profileId);
        }

        public async void SaveProfile(AggregatorProfile profile)
        {
            if (Connection.State == HubConnectionState.Connected)
            {
                try
                {
                    await Connection.InvokeAsync("UpdateProfile", Serializer.SerializeToByteArray(profile));
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e, "{8dd20dfc-0487-4bf0-9ed8-64c93c86e201}");
                }
            }
            else
            {
                // While disconnected the profile is queued instead of sent; a failed send while
                // connected is only logged and is not queued.
                _profilesForSave[profile.Id] = profile;
            }
        }

        protected override void OnConnected()
        {
            base.OnConnected();
            // Iterates over a snapshot so that removals, and saves queued during the flush, do not
            // change the collection being enumerated.
            foreach (KeyValuePair<string, AggregatorProfile> item in _profilesForSave.ToArray())
            {
                // Each update gets up to 5000 ms; only profiles confirmed within that time leave
                // the queue, and the rest are sent again on the next connection.
                if (Connection.InvokeAsync("UpdateProfile", Serializer.SerializeToByteArray(item.Value)).Wait(5000))
                {
                    _profilesForSave.Remove(item.Key, out _);
                }
            }
        }
    }
}
