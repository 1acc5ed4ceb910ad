/*
 * Uploads chromatograms cached on disk to the analysis database. It also clears chromatograms that
 * a crash left marked as recording. A static constructor builds the database and calculation
 * clients, then polls in the background until the database reports its info. Each instance starts
 * a delayed pass that finds chromatograms this profile left in recording before the current
 * process started, and rejects them. `Upload` runs one cached chromatogram through these steps in
 * order: create or update the injection, send samples, send MSD data, process it (via a data pack
 * on version 41, else by method), notify listeners, and delete the cache. Progress such as the
 * server id and MSD transfer is saved back into the cache, so a failed attempt can resume.
 */
using Analytic4.DBClient;
using Analytic4.Model;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Analysing
{
    public class ChromatogramUploader
    {
        /// <summary>
        /// Stays null when no db_url is given or client setup throws, so `IsReady` is false for the
        /// whole process.
        /// </summary>
        private static readonly DBClientWrapper Client;
        private static readonly A4CalcClient CalcClient;
        /// <summary>
        /// Delay before the in-record check starts, followed by a wait of up to `ReadyTimeout` for
        /// `IsReady`.
        /// </summary>
        private static readonly TimeSpan InRecordCheckDelay = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan ReadyTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Папка для кэширования хроматограмм.
        /// </summary>
        public static string ChromatogramsFolder => Path.Combine(StoragePathHelper.DataFolder, "ChromatogramsCache", ProfileId ?? "");

        /// <summary>
        /// Read on every access, so the cache folder and ownership checks follow whichever
        /// aggregator profile is active at that moment.
        /// </summary>
        public static string ProfileId => AggregatorManager.Instance.ActiveAggregator?.Profile?.Id;

        public static string DBUrl => Common.Primitives.Helpers.CommandLine.db_url;

        public static string ReportUrl => Common.Primitives.Helpers.CommandLine.report_url;

        public static string AuthUrl => Common.Primitives.Helpers.CommandLine.auth_url;

        public static string AnalyticUrl => Common.Primitives.Helpers.CommandLine.anl_url;

        /// <summary>
        /// The 4.1 branches switch on `version == 41` exactly, so any other number, or a
        /// still-unknown `DbInfo`, takes the older path.
        /// </summary>
        public static bool Is4_1 => DbInfo?.version == 41;

        public static DBInfo DbInfo { get; private set; }


        /// <summary>
        /// All three must hold: a client was built, the background poll has stored `DbInfo`, and a
        /// profile is active.
        /// </summary>
        public static bool IsReady => Client != null && DbInfo != null && !string.IsNullOrEmpty(ProfileId);

        static ChromatogramUploader()
        {
            // Without a database address, both clients and the info poll are skipped, and nothing
            // in this class will upload.
            if (string.IsNullOrEmpty(DBUrl))
            {
                EventsLogger.Info(nameof(ChromatogramUploader), "Адрес базы (db_url) не задан: хроматограммы из кэша не выгружаются");
                return;
            }
            try
            {
                Client = new(DBUrl);
                CalcClient = new();
                CalcClient.SetSetupHeaders(AuthClientWrappers.Instance[AuthUrl].FillHeaders);
                CalcClient.SetupUrl(AnalyticUrl);
            }
            catch (Exception e)
            {
                Client = null;
                EventsLogger.Error(nameof(ChromatogramUploader), e, "{5E0C2B7A-93D4-4F1E-B8A6-2C71D0F4E953}");
                return;
            }
            // Retries `GetInfo` every 3 seconds until a successful response sets `DbInfo`, without
            // blocking type initialisation. Failed calls are logged and retried, and there is no
            // limit on attempts.
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    while (DbInfo == null)
                    {
                        try
                        {
                            var response = Client.GetInfo().Result;
                            if (response.IsSuccessful)
                            {
                                DbInfo = response.item;
                                EventsLogger.Prefix = "**";
                                EventsLogger.Info(nameof(ChromatogramUploader), $"DbInfo Version = {DbInfo.version ?? 0}");
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            EventsLogger.Error(nameof(ChromatogramUploader), ex, "{B3BC5558-6F41-47F9-A3F6-A6FE9AF5DD12}");
                        }
                        Thread.Sleep(3_000);
                    }
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(nameof(ChromatogramUploader), ex, "{3BD9B75C-2D92-4613-9BA5-211DC0534B30}");
                }
            });
        }

        public ChromatogramUploader()
        {
            EventsLogger.Info(this, "Создан загрузчик хроматограмм");
            // Runs the crash cleanup on a worker thread, so creating the uploader returns at once.
            PanelThreadHelper.QueueUserWorkItem(UpdateChromatogramsInRecord);
        }

        /// <summary>
        /// После перезапуска контроллера хроматограммы этого профиля, оставшиеся в записи с прошлого запуска, снимаются с записи и отбраковываются.
        /// Хроматограммы, лежащие в кэше, не трогаются — они будут выгружены. Хроматограмма чужого профиля не трогается.
        /// </summary>
        private void UpdateChromatogramsInRecord()
        {
            try
            {
                // Waits first, then gives `IsReady` up to ten minutes. If `Client` is null,
                // readiness can never come, so the method returns without waiting out the
                // deadline.
                Thread.Sleep(InRecordCheckDelay);
                var checkDeadline = DateTime.UtcNow + ReadyTimeout;
                while (!IsReady)
                {
                    if (Client == null)
                    {
                        return;
                    }
                    if (DateTime.UtcNow > checkDeadline)
                    {
                        EventsLogger.Warning(this, "Хроматограммы, оставшиеся в записи после сбоя, не проверены: профиль не активирован или база не ответила");
                        return;
                    }
                    Thread.Sleep(3_000);
                }
                // The profile id is read once, so every project in this pass is checked against
                // the same profile even if the active one changes meanwhile.
                var profileId = ProfileId;
                var projects = AggregatorManager.Instance.ActiveAggregator?.Scheduler?.GetActiveProjects();
                if (projects == null || projects.Length == 0)
                {
                    return;
                }
                // Chromatograms whose analysis began before this process started can only be left
                // over from an earlier run. Later ones may belong to a recording in progress now
                // and must not be touched.
                var processStart = Process.GetCurrentProcess().StartTime.ToUniversalTime();
                // Read once per pass, so the server is queried only for chromatograms that have no
                // cached copy still waiting to upload.
                var cached = GetCachedChromatograms();
                foreach (var project in projects)
                {
                    try
                    {
                        // Each project is handled inside its own try block, so one failing project
                        // does not stop the rest.
                        ResetInRecord(project, profileId, processStart, cached);
                    }
                    catch (Exception e)
                    {
                        EventsLogger.Error(this, e, "{A7F3D1C2-6B48-4E95-9C0D-1E8B5F2A7C64}");
                    }
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{C41E9A06-2D7F-4B83-A5E1-7F06B9D3C218}");
            }
        }

        /// <summary>
        /// Builds keys of the form "project/id", for example "p1/57", from each cache folder whose
        /// chromatogram already has a server id. Folders that fail to load are logged at debug
        /// level and skipped.
        /// </summary>
        private static HashSet<string> GetCachedChromatograms()
        {
            var cached = new HashSet<string>();
            foreach (var folder in GetChromatograms())
            {
                try
                {
                    var wrapper = ChromatogramWrapper.Load(folder, ChromatogramLoadLevels.Chromatogram);
                    if (wrapper?.Chromatogram?.id != null)
                    {
                        cached.Add($"{wrapper.Metadata.Project}/{wrapper.Chromatogram.id}");
                    }
                }
                catch (Exception e)
                {
                    EventsLogger.Debug(nameof(ChromatogramUploader), $"Хроматограмма {folder} в кэше не прочитана: {e.Message}");
                }
            }
            return cached;
        }

        private void ResetInRecord(string project, string profileId, DateTime processStart, HashSet<string> cached)
        {
            // The request must succeed and return a list. Otherwise the project is skipped
            // silently.
            var response = Client.GetChromatogramsInRecord(project).Result;
            if (response.HasException || response.items == null)
            {
                return;
            }
            // Only entries flagged `recording` are considered. Each one is then skipped if it is
            // cached, cannot be fetched, is not this profile's, has no date, or started at or
            // after `processStart`.
            foreach (var short_ in response.items.Where(ch => ch.recording == true))
            {
                if (cached.Contains($"{project}/{short_.id}"))
                {
                    continue;
                }
                var chromatogramResponse = Client.GetChromatogramById(project, short_.id).Result;
                if (chromatogramResponse.HasException || chromatogramResponse.item == null)
                {
                    continue;
                }
                var chromatogram = chromatogramResponse.item;
                if (!IsWrittenByProfile(chromatogram, profileId) || string.IsNullOrEmpty(chromatogram.date))
                {
                    continue;
                }
                var analysisStart = DBClientWrapper.FromA4TimeStamp(chromatogram.date).ToUniversalTime();
                if (analysisStart >= processStart)
                {
                    continue;
                }
                // Clears the recording flag and, when a passport exists, marks it rejected. Both
                // changes go to the server in a single update, and only success is logged.
                chromatogram.recording = false;
                if (chromatogram.passport != null)
                {
                    chromatogram.passport.is_reject = true;
                }
                if (Client.UpdateInjection(project, chromatogram).Result.IsSuccessful)
                {
                    EventsLogger.Info(this, $"Хроматограмма {chromatogram.id} проекта {project} осталась в записи после сбоя: запись снята, хроматограмма отбракована");
                }
            }
        }

        /// <summary>
        /// Судит по адресу в panel_info.data.panel_url: хроматограмма записана профилем, если адрес содержит profileId=….
        /// </summary>
        private static bool IsWrittenByProfile(A4InjectionData chromatogram, string profileId)
        {
            var panelUrl = chromatogram.panel_info?.data?.panel_url;
            // The id must be followed by "&". With profile "12", a URL with "profileId=12&x=1"
            // matches, "profileId=123&" does not, and a URL that ends in "profileId=12" does not
            // match either.
            return !string.IsNullOrEmpty(panelUrl) && panelUrl.Contains("profileId=" + profileId + "&");
        }

        public bool Upload(ChromatogramWrapper chromatogramWrapper)
        {
            try
            {
                // Returns false without touching the cache until the database info and an active
                // profile are available.
                if (!IsReady)
                {
                    return false;
                }
                var metadata = chromatogramWrapper.Metadata;
                var chromatogram = chromatogramWrapper.Chromatogram;
                var project = metadata.Project;
                if (project == null)
                {
                    EventsLogger.Warning(this, $"Хроматограмма {chromatogramWrapper.Id} в кэше без проекта: выгружать некуда");
                    return false;
                }
                // A chromatogram recorded without server trouble and already holding an id needs
                // only its fields updated. Any other case goes through the full path below, which
                // creates the injection if needed and sends all samples.
                if (!metadata.ServerTroublesHappens && metadata.Success && chromatogram.id != null)
                {
                    if (!UpdateInjection(chromatogramWrapper))
                    {
                        return false;
                    }
                }
                else
                {
                    // Set before the create or update call, so the server copy leaves the
                    // recording state.
                    chromatogram.recording = false;
                    if (chromatogram.id == null)
                    {
                        // Creation takes two steps: send the injection part, then confirm it with
                        // the returned part id. Only the confirmed id is used as the chromatogram
                        // id, and if either step yields no id the upload stops.
                        var injectionResponse = ResponseProcessor.Process<IdItem>(
                            Client.SendInjectionPart(project, chromatogram, chromatogramWrapper.Id).Result, false);
                        var injId = injectionResponse?.item?.id;
                        int? chromatogramId = null;
                        if (injId != null)
                        {
                            chromatogramId = ResponseProcessor.Process<IdItem>(
                                Client.ConfirmSendInjectionPart(project, injId.Value, chromatogramWrapper.Id).Result, false)?.item?.id;
                        }
                        if (chromatogramId == null)
                        {
                            EventsLogger.Warning(this, $"Хроматограмма {chromatogramWrapper.Id} не создана на сервере в проекте {project}");
                            return false;
                        }
                        chromatogram.id = chromatogramId;
                    }
                    else if (!UpdateInjection(chromatogramWrapper))
                    {
                        return false;
                    }
                    // Saves the new server id to the cache before samples are sent. If sending
                    // fails, the next attempt sees an id and updates this injection rather than
                    // creating another.
                    chromatogramWrapper.Save();
                    foreach (var channelWrapper in chromatogramWrapper.Channels)
                    {
                        // For each channel, Y samples go first. X samples are sent only when the
                        // channel says it has them, and the first failure stops the upload.
                        if (!SendSamples(project, chromatogram.id.Value, channelWrapper.Channel.id, channelWrapper.SamplesDataY, SamplesType.y))
                        {
                            return false;
                        }
                        if (channelWrapper.Channel.samples_info.extra.haveXValues && !SendSamples(project, chromatogram.id.Value, channelWrapper.Channel.id, channelWrapper.SamplesDataX, SamplesType.x))
                        {
                            return false;
                        }
                    }
                }
                // MSD transfer failure stops the upload before processing, so the cache is kept
                // for another try.
                if (!SendMsd(chromatogramWrapper))
                {
                    return false;
                }
                if (Is4_1)
                {
                    if (!ProcessInDataPack(chromatogramWrapper))
                    {
                        return false;
                    }
                }
                else
                {
                    // Processing by method runs with an empty id array and the language "ru". A
                    // failure here is only logged, and the upload still goes on to notify and
                    // delete.
                    var r = CalcClient.ProcessByMethod(project, chromatogram.id.Value, Array.Empty<int>(),
                        chromatogram.method?.id, null, "ru");
                    ResponseProcessor.Process<A4S_Response>(r, false);
                    if (!r.IsSuccessful)
                    {
                        EventsLogger.Warning(this,
                            $"Обработка хроматограммы {chromatogram.id} проекта {project} по методу прошла неудачно: {RequestLog.Describe(r)}");
                    }
                    else
                    {
                        EventsLogger.Info(this, $"Обработка хроматограммы {chromatogram.id} по методу прошла успешно.");
                    }
                }
                NotifyUploaded(chromatogramWrapper);
                // The result of the whole upload is whether the cache folder could be deleted.
                return chromatogramWrapper.Delete();
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{D64A5B30-3B2B-46FF-8BF1-8C89E3E1D624}");
            }
            return false;
        }

        private bool SendMsd(ChromatogramWrapper chromatogramWrapper)
        {
            var metadata = chromatogramWrapper.Metadata;
            // The flag is saved in the cache metadata, so MSD data sent on an earlier attempt is
            // not sent again.
            if (metadata.MsdTransferred)
            {
                return true;
            }
            if (Is4_1 && MsdScanFileWriter41.IsMsDataExists(chromatogramWrapper.ChromatogramPath))
            {
                using var scanFile = new MsdScanFileWriter41(chromatogramWrapper.ChromatogramPath);
                using var scanSender = new MsdScanSender(Client, scanFile, metadata.Project,
                    () => chromatogramWrapper.Chromatogram.id ?? -1);
                // `&&` binds tighter than `||`. This fails if `SendData` fails, or if `SendScans`
                // fails twice in a row, so scans get one retry.
                if (!scanSender.SendData() || !scanSender.SendScans() && !scanSender.SendScans())
                {
                    EventsLogger.Warning(this, $"МСД-данные хроматограммы {chromatogramWrapper.Chromatogram.id} проекта {metadata.Project} не отправлены");
                    return false;
                }
                metadata.MsdTransferred = true;
                chromatogramWrapper.Save();
                return true;
            }
            // For the non-4.1 path, only the first "*.dest" file in the "MSD" subfolder is
            // uploaded. A missing folder or file counts as success.
            var messageFolder = Path.Combine(chromatogramWrapper.ChromatogramPath, "MSD");
            if (!Directory.Exists(messageFolder))
            {
                return true;
            }
            var messageFile = Directory.GetFiles(messageFolder, "*.dest").FirstOrDefault();
            if (messageFile == null)
            {
                return true;
            }
            // Opened with `FileShare.ReadWrite`, so another process still writing the file does
            // not block the read.
            using (var stream = new FileStream(messageFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var response = Client.UploadMsdFileFromStream(metadata.Project, chromatogramWrapper.Chromatogram.id!.Value, stream);
                ResponseProcessor.Process<Empty>(response, false);
                if (response.HasException)
                {
                    return false;
                }
            }
            metadata.MsdTransferred = true;
            chromatogramWrapper.Save();
            return true;
        }

        private bool ProcessInDataPack(ChromatogramWrapper chromatogramWrapper)
        {
            var metadata = chromatogramWrapper.Metadata;
            var processed = GlobalFlagsManager.Instance.CurrentChromatogramPack;
            // When the pack already has a server id, it is only registered under the key project +
            // local id, for example "p1" + "7" → "p17", so later chromatograms of the same local
            // pack can find it. `TryAdd` keeps any entry already there.
            if (metadata.Pack.Id != null)
            {
                if (metadata.Pack.LocalId != null)
                {
                    processed.TryAdd(metadata.Project + metadata.Pack.LocalId, metadata.Pack);
                }
            }
            else if (!AddToDataPack(chromatogramWrapper))
            {
                return false;
            }
            // Recalculates the whole pack. A failed recalculation is logged, but the method still
            // returns true, so the upload goes on.
            var response = Client.RecalcDataPack(new A4S_RecalcDataPackArgs
            {
                projId = metadata.Project,
                id = metadata.Pack.Id,
            }).Result;
            ResponseProcessor.Process<A4S_DataPackCalcResponse>(response, false);
            if (!response.IsSuccessful)
            {
                EventsLogger.Warning(this, $"Обработка хроматограммы {chromatogramWrapper.Chromatogram.id} по методу прошла неудачно: пересчёт пакета {metadata.Pack.Id} проекта {metadata.Project}");
            }
            else
            {
                EventsLogger.Info(this, $"Обработка хроматограммы {chromatogramWrapper.Chromatogram.id} по методу прошла успешно.");
            }
            return true;
        }

        /// <summary>
        /// Добавление хроматограммы в пакет. Если сервер не принял её с методом пакета, добавление повторяется без метода пакета.
        /// </summary>
        private bool AddToDataPack(ChromatogramWrapper chromatogramWrapper)
        {
            var metadata = chromatogramWrapper.Metadata;
            // The pack entry is shared through `CurrentChromatogramPack` under key project + local
            // id. A stored value that is not a `PackMeta` is replaced by a fresh local object that
            // is not written back.
            var packMeta = GlobalFlagsManager.Instance.CurrentChromatogramPack.GetOrAdd(metadata.Project + metadata.Pack.LocalId,
                a => new PackMeta { LocalId = metadata.Pack.LocalId, Name = metadata.Pack.Name }) as PackMeta
                ?? new PackMeta { LocalId = metadata.Pack.LocalId, Name = metadata.Pack.Name };

            // Every call sends the current pack id, which is null for a pack not yet created on
            // the server, together with the chromatogram and project ids, its method id and the
            // pack name. Only the pack method id varies between attempts.
            Response<IdItem> AddToDataPackRequest(int? dataPackMethodId) => Client.AddInjectionToDataPack(new A4S_AddInjectionToDataPack
            {
                id = packMeta.Id,
                injId = chromatogramWrapper.Chromatogram.id,
                projId = metadata.Project,
                methodId = chromatogramWrapper.Chromatogram.method?.id,
                dataPackMethodId = dataPackMethodId,
                name = packMeta.Name,
            }).Result;

            var idResponse = AddToDataPackRequest(metadata.DataPackMethodId);
            // Retries without the pack method only when the server did reply with an error and a
            // pack method was set. A request that got no response at all is not retried.
            if (idResponse.HasException && !idResponse.NoResponce && metadata.DataPackMethodId != null)
            {
                EventsLogger.Warning(this, $"Хроматограмма {chromatogramWrapper.Chromatogram.id} проекта {metadata.Project} не принята в пакет с методом-пакетом {metadata.DataPackMethodId}: добавляю без метода-пакета");
                idResponse = AddToDataPackRequest(null);
            }
            if (idResponse.HasException || idResponse.item?.id == null)
            {
                EventsLogger.Warning(this, $"Хроматограмма {chromatogramWrapper.Chromatogram.id} проекта {metadata.Project} не добавлена в пакет «{packMeta.Name}»");
                return false;
            }
            // Writing the id onto the shared entry lets later chromatograms of the same local pack
            // reuse it. Saving it to the cache means a retried upload will not add this
            // chromatogram again.
            packMeta.Id = idResponse.item.id;
            metadata.Pack = packMeta;
            chromatogramWrapper.Save();
            return true;
        }

        /// <summary>
        /// Извещение об успешной выгрузке: для калибровки — планировщику, затем событие CalcExecuted и сообщение о завершении записи.
        /// </summary>
        private void NotifyUploaded(ChromatogramWrapper chromatogramWrapper)
        {
            var chromatogram = chromatogramWrapper.Chromatogram;
            var metadata = chromatogramWrapper.Metadata;
            // Each notification runs in its own try block, so an exception in one does not stop
            // the others.
            TryNotify(() =>
            {
                // The scheduler is told only about calibration injections, and -1 is passed when
                // the chromatogram has no id.
                if (chromatogram.passport?.injection_type == ChromatogramPurposeToInjectionTypeConverter.ToInjectionType(AnalysisChromatogramPurpose.Calibration))
                {
                    AggregatorManager.Instance.ActiveAggregator?.Scheduler?.ChromatogramCalculated(
                        metadata.Project, chromatogram.id ?? -1);
                }
            }, "{8B2D6F14-0C9A-4E37-B51F-3A7E9D0C6B25}");
            TryNotify(() => GlobalEvents.RaiseEvent("CalcExecuted", chromatogramWrapper),
                "{2F9C4A71-E86B-4D05-93A2-6C1B8E7F0D43}");
            TryNotify(() => CommonMsg.SendRecMessage(new PanelRec
            {
                packId = metadata.Pack.Id,
                projId = metadata.Project,
                injId = chromatogram.id,
                operation = PanelOperation.FinishRecord,
            }), "{E05A7C38-4B1D-4F62-A8E9-D73F2B6C1A90}");
        }

        private void TryNotify(Action notify, string errorId)
        {
            try
            {
                notify();
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, errorId);
            }
        }

        /// <summary>
        /// Обновление хроматограммы на сервере без паспорта.
        /// Если сервер сообщает, что хроматограммы в проекте нет, кэш удаляется.
        /// </summary>
        private bool UpdateInjection(ChromatogramWrapper wrapper)
        {
            var chromatogram = wrapper.Chromatogram;
            var projectId = wrapper.Metadata.Project;
            var passport = chromatogram.passport;
            // The passport is restored in `finally`, so the cached object keeps it even when the
            // request throws.
            chromatogram.passport = null; // чтобы паспорт не обновлялся
            try
            {
                var response = ResponseProcessor.Process<Empty>(Client.UpdateInjection(projectId, chromatogram).Result, false);
                if (!response.IsSuccessful)
                {
                    // A 400 response whose text names this analysis as missing in the project
                    // deletes the local cache. The method still returns false, so `Upload` stops.
                    if (response.Status == HttpStatusCode.BadRequest &&
                    (response.ResponceString?.Contains($"Analysis: '{chromatogram.id}' in project '{projectId}' - missing") ?? false))
                    {
                        EventsLogger.Info(this, $"Хроматограмма {chromatogram.id} отсутствует в проекте {projectId}. Удаляю кэш.");
                        wrapper.Delete();
                    }
                }
                return response.IsSuccessful;
            }
            finally
            {
                chromatogram.passport = passport;
            }
        }

        private bool SendSamples(string project, int chromatogram, string channel, double[] samples, SamplesType samplesType)
        {
            // A failed first send is logged and handed to `ResendSamples`, which can finish a
            // transfer the server received only in part.
            var response = Client.SendSamples(project, chromatogram, channel, samples, samplesType).Result;
            if (!response.HasException)
            {
                return true;
            }
            EventsLogger.Error(this, response.WebException, "");
            return ResendSamples(project, chromatogram, channel, samples, samplesType, response);
        }

        // При ошибке может быть случай, когда было отправлено какое-то кол-во сэмплов. Проверка для этого
        private bool ResendSamples(string project, int chromatogram, string channel, double[] samples, SamplesType type, Response<Empty> response)
        {
            // Для обработки ошибки надо определиться с длиной сэмплов, отправленных на сервер
            response = Client.UpdateSamples(project, chromatogram, channel, new double[] { 1, 2, 3 }, int.MaxValue, type).Result;
            // If the probe fails and returns headers, the "Skp" header gives how many samples the
            // server holds. For example, 1000 samples with Skp=400 sends the last 600 with offset
            // 400. A missing or non-numeric header returns false, and a probe that succeeds
            // returns true without resending.
            if (response.HasException && response.ResponceHeaders != null)
            {
                // Получаем сколько пропустить
                if (!response.ResponceHeaders.TryGetValue("Skp", out var skipValue) || !int.TryParse(skipValue, out var skip))
                {
                    return false;
                }
                response = Client.UpdateSamples(project, chromatogram, channel, samples.Skip(skip).ToArray(), skip, type).Result;
            }
            return !response.HasException;
        }

        /// <summary>
        /// Папки с сохранёнными данными хроматограмм.
        /// </summary>
        /// <returns>Пути к папкам по дате создания.</returns>
        public static string[] GetChromatograms()
        {
            // Returns an empty array when no profile is active or the folder does not exist.
            // Otherwise folders are ordered by creation time, oldest first.
            return string.IsNullOrEmpty(ProfileId) || !Directory.Exists(ChromatogramsFolder)
                ? Array.Empty<string>()
                : Directory.EnumerateDirectories(ChromatogramsFolder).Select(d => new DirectoryInfo(d)).OrderBy(d => d.CreationTime).Select(d => d.FullName).ToArray();
        }
    }
}
