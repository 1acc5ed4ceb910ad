namespace Rennodex.Panel3.Helpers
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Runtime.ExceptionServices;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Threading.Tasks;
    using Rennodex.Converter.Logger;
    using Rennodex.Panel.Common.Helpers;
    using Rennodex.Panel.Common.Primitives.Helpers;
    using Rennodex.Panel3.Communication;
    using Rennodex.Panel3.Controllers;

    /// <summary>
    /// Обновление локального сервера P4 с главного сервера.
    /// 
    /// Цикл: проверка версии главного сервера; при более новой версии сервер ждёт, пока закроются
    /// все его профили, получает от главного сервера место в очереди обновлений, скачивает
    /// дистрибутив и запускает установщик. После запуска установщика ожидается рестарт этого процесса.
    /// 
    /// Неудача распознаётся двумя способами: окно RestartTimeout и файл-метка update_failed.txt,
    /// которую install.sh пишет при неудаче - он работает в отдельном юните systemd и живёт во время
    /// остановки этого сервера.
    /// 
    /// После неудачи повтор по той же версии не запускается - только по новой версии или по команде <see cref="UpdateNow"/>.
    /// </summary>
    public static class LocalServerUpdateManager
    {
        private const string Log = nameof(LocalServerUpdateManager);

        #region параметры
        /// <summary>запланированный повтор при неуспешной проверке версии или неуспешной установке</summary>
        private static readonly TimeSpan RetryInterval = TimeSpan.FromMinutes(5);

        /// <summary>ожидание закрытия профилей этого сервера</summary>
        private static readonly TimeSpan ProfilesPollInterval = TimeSpan.FromSeconds(5);

        /// <summary>опрос очереди обновлений у главного сервера</summary>
        private static readonly TimeSpan QueuePollInterval = TimeSpan.FromSeconds(15);

        /// <summary>ожидание перезапуска после запуска установщика</summary>
        private static readonly TimeSpan RestartTimeout = TimeSpan.FromMinutes(10);

        /// <summary>ожидание очередного блока при скачивании дистрибутива</summary>
        private static readonly TimeSpan ReadTimeout = TimeSpan.FromMinutes(2);

        /// <summary>ожидание HTTP-запросов к главному серверу и запуска systemd-run</summary>
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        /// <summary>ожидание распаковки дистрибутива</summary>
        private static readonly TimeSpan ExtractTimeout = TimeSpan.FromMinutes(10);

        /// <summary>ожидание до сигнала (Run, UpdateNow, Postpone)</summary>
        private static readonly TimeSpan Infinite = Timeout.InfiniteTimeSpan;

        /// <summary>клиент для обращений к главному серверу; таймауты задаются на каждый запрос</summary>
        private static readonly HttpClient Http = new() { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>сигнал, прерывающий ожидание в цикле</summary>
        private static readonly SemaphoreSlim Wake = new(0, 1);

        /// <summary>главный сервер принимает состояние обновления</summary>
        private static volatile bool _reportSupported = true;

        /// <summary>повтор после устаревшего дистрибутива, когда главный сервер не дал манифеста</summary>
        private static readonly TimeSpan LegacyStaleRetryInterval = TimeSpan.FromMinutes(30);

        #endregion

        /// <summary>цикл уже запущен</summary>
        private static int _running;

        /// <summary>канал к главному серверу</summary>
        private static volatile ServiceClient? _client;

        /// <summary>адрес главного сервера</summary>
        private static volatile string? _url;

        /// <summary>запрет установки (Postpone)</summary>
        private static volatile bool _postponed;

        /// <summary>принудительный повтор после неудавшейся установки (UpdateNow)</summary>
        private static int _forced;

        /// <summary>
        /// Последнее отправленное состояние. Сервер ждёт закрытия профилей долго, и одно и то же
        /// состояние не отправляется главному серверу повторно.
        /// </summary>
        private static LocalUpdateState? _lastReported;

        /// <summary>версия, для которой запущен установщик</summary>
        private static string? _installStartedVersion;

        /// <summary>момент запуска установщика</summary>
        private static DateTime _installStartedAt;

        /// <summary>версия, для которой установка не удалась; повтор по ней без нового дистрибутива не запускается</summary>
        private static string? _failedVersion;

        /// <summary>
        /// Хэш дистрибутива, не давшего ничего нового: повтор по нему не запускается, пока на главном
        /// сервере не появится другой дистрибутив.
        /// </summary>
        private static string? _staleSha256;

        /// <summary>меткой неудачной установки пользуется и install.sh (см. описание класса)</summary>
        private static string FailedMarkerPath => Path.GetFullPath(Path.Combine(StoragePathHelper.DataFolder, "Distributives", "update_failed.txt"));

        #region общая часть с ProfileLauncher
        /// <summary>проверка и установка в цикле, одна на процесс</summary>
        public static void Run(ServiceClient client, string url)
        {
            _client = client;
            _url = url;
            // A new connection may accept reports again and receives the current state even if it
            // equals the last one sent.
            _reportSupported = true;
            _lastReported = null;
            // Only the first call starts the loop; the fields above are written first, so a loop
            // already running picks up the new client and address.
            if (Interlocked.Exchange(ref _running, 1) == 1)
            {
                Signal();
                return;
            }

            _ = Task.Run(LoopAsync);
        }

        /// <summary>установить сейчас, в том числе после неудавшейся установки.</summary>
        public static void UpdateNow()
        {
            _postponed = false;
            Interlocked.Exchange(ref _forced, 1);
            Signal();
        }

        /// <summary>
        /// Ручной запрет установки. При снятии запрета установка идёт по обычной очереди.
        /// </summary>
        public static void Postpone(bool postpone)
        {
            _postponed = postpone;
            Signal();
        }

        /// <summary>мгновенно прервать ожидание в цикле. Сигнал не накапливается сверх одного.</summary>
        private static void Signal()
        {
            try
            {
                // The semaphore holds at most one count, so a second Release throws and repeated
                // signals collapse into one wake-up.
                Wake.Release();
            }
            catch (SemaphoreFullException)
            {
                // сигнал уже в ожидании
            }
        }

        /// <summary>
        /// True means the wait ended on a signal, which is then consumed; false means the time ran
        /// out. With Infinite only a signal ends the wait.
        /// </summary>
        private static Task<bool> SleepAsync(TimeSpan time) => Wake.WaitAsync(time);

        private static bool IsConnected => _client?.IsConnected == true;
        #endregion

        #region цикл
        private static async Task LoopAsync()
        {
            try
            {
                while (IsConnected)
                {
                    TimeSpan next;

                    try
                    {
                        next = await AttemptAsync();
                    }
                    catch (UpdateException e)
                    {
                        EventsLogger.Warning(Log, e.Message);
                        // ReportAsync handles its own errors, so reporting here cannot break the
                        // loop.
                        await ReportAsync(LocalUpdateStage.Failed, message: e.Message);
                        next = RetryInterval;
                    }
                    catch (Exception e)
                    {
                        EventsLogger.Error(Log, e, "{EE44B2D7-39D1-4479-8A31-224B76881748}");
                        await ReportAsync(LocalUpdateStage.Failed, message: e.GetBaseException().Message);
                        next = RetryInterval;
                    }

                    // Zero skips the sleep so that the attempt is repeated at once.
                    if (next != TimeSpan.Zero)
                    {
                        await SleepAsync(next);
                    }
                }
            }
            finally
            {
                // Resetting the flag when the client disconnects lets the next Run start a new
                // loop.
                Volatile.Write(ref _running, 0);
            }
        }

        /// <returns>время до следующей попытки; <see cref="TimeSpan.Zero"/> - повторить немедленно</returns>
        private static async Task<TimeSpan> AttemptAsync()
        {
            var local = LocalServerUpdater.ParseVersion(LocalServerUpdater.GetLocalVersion());
            var info = await GetJsonAsync<Info>(_url + "/info");
            if (info == null)
            {
                throw new UpdateException($"Главный сервер {_url} не ответил на /info");
            }

            var server = LocalServerUpdater.ParseVersion(info.version);

            // If either version cannot be parsed, no update is attempted, and the loop waits for a
            // signal.
            if (local == null || server == null || local >= server)
            {
                // After Infinite the next check happens only on Run, UpdateNow or Postpone.
                await ReportAsync(LocalUpdateStage.UpToDate);
                return Infinite;
            }

            // на этом процессе был запущен установщик: до его перезапуска продолжать здесь нечего
            var target = server.ToString();
            // These fields live only in memory, so a successful restart clears them; they are
            // still set only if this process was not restarted.
            if (_installStartedVersion != null)
            {
                var waited = DateTime.UtcNow - _installStartedAt;
                if (waited < RestartTimeout)
                {
                    await ReportAsync(LocalUpdateStage.Installing, _installStartedVersion);
                    // For example, if the installer started 3 minutes ago, the next check comes in
                    // 7 minutes.
                    return RestartTimeout - waited;
                }

                // установщик запущен, а сервер не перезапустился: установка не удалась
                _failedVersion = _installStartedVersion;
                _installStartedVersion = null;
                EventsLogger.Warning(Log, $"Установщик версии {_failedVersion} запущен {RestartTimeout.TotalMinutes:0} мин назад, а сервер не перезапустился.");
            }

            // команда UpdateNow снимает метку неудачи
            if (Interlocked.Exchange(ref _forced, 0) == 1)
            {
                _failedVersion = null;
                DeleteFailedMarker();
            }

            if (_postponed)
            {
                await ReportAsync(LocalUpdateStage.Postponed, target);
                return Infinite;
            }

            // после неудачи повтора нет до новой версии или команды UpdateNow
            if (_failedVersion == target || ReadFailedMarker() == target)
            {
                await ReportAsync(LocalUpdateStage.InstallFailed, target, $"Установка версии {target} не удалась; повтор - командой «Обновить» на главном сервере");
                return Infinite;
            }

            var platform = UpdateDistributives.CurrentOs;
            var manifest = await GetManifestAsync(platform);
            // No manifest means an older main server, and the download goes ahead without checks;
            // a manifest marked unavailable stops the attempt until RetryInterval.
            if (manifest != null && !manifest.available)
            {
                throw new UpdateException($"На главном сервере нет дистрибутива для {platform}");
            }

            var server2 = LocalServerUpdater.ParseVersion(manifest?.version);

            // && binds tighter than ||, so the distributive is stale when the manifest version is
            // not newer than this server, or when its hash matches one that already gave nothing
            // new.
            if (server2 != null && server2 <= local || manifest != null && manifest.sha256 == _staleSha256)
            {
                await ReportAsync(LocalUpdateStage.DistributiveStale, target, $"Дистрибутив на главном сервере - версии {server2 ?? (object)"не новее этого сервера"}");
                return RetryInterval;
            }

            if (!await WaitProfilesClosedAsync(target))
            {
                // A signal, a disconnect or Postpone ended the wait, and the signal is already
                // consumed, so the loop runs the attempt again at once and re-checks every
                // condition.
                return TimeSpan.Zero;
            }

            if (!await AcquireSlotAsync(target))
            {
                return TimeSpan.Zero;
            }

            var installed = false;
            // Zero remains when profiles reopened or Postpone was set after the slot was granted,
            // so the attempt is repeated at once.
            TimeSpan delay = TimeSpan.Zero;
            Exception? pending = null;

            try
            {
                // Profiles may have opened or Postpone may have been set while waiting in the
                // queue, so both are checked again after the slot is granted.
                if (ProfileLauncher.ConnectedProfiles.Length == 0 && !_postponed)
                {
                    var distributive = await DownloadAsync(platform, manifest, target);

                    await ReportAsync(LocalUpdateStage.Installing, target);

                    installed = platform == "windows"
                        ? await StartWindowsInstallAsync(distributive.file, local, target)
                        : await StartLinuxInstallAsync(distributive.file, local, target);

                    if (!installed)
                    {
                        // The file is remembered by hash, so the same distributive is not
                        // downloaded again; only a different file on the main server passes the
                        // check at the top.
                        _staleSha256 = distributive.sha256;

                        // без манифеста повтор реже
                        delay = manifest == null ? LegacyStaleRetryInterval : RetryInterval;
                    }
                    else
                    {
                        _installStartedVersion = target;
                        _installStartedAt = DateTime.UtcNow;
                        // The next attempt either waits out the rest of RestartTimeout or treats
                        // the installation as failed.
                        delay = RestartTimeout;
                    }
                }
                else
                {
                    delay = TimeSpan.Zero;
                }
            }
            catch (Exception e)
            {
                // The exception is held so that the queue slot is released before it propagates.
                pending = e;
            }

            // место в очереди освобождается, если установщик не запущен
            if (!installed)
            {
                // After the installer starts, the slot is never released here; the queue place
                // stays taken until this process restarts.
                await _client!.ReleaseUpdateSlot();
            }

            if (pending != null)
            {
                // Rethrowing through ExceptionDispatchInfo keeps the original stack trace.
                ExceptionDispatchInfo.Capture(pending).Throw();
            }

            return delay;
        }

        /// <summary>
        /// Ожидание закрытия профилей этого сервера; false - ожидание прервано сигналом,
        /// отключением от главного сервера или запретом установки.
        /// </summary>
        private static async Task<bool> WaitProfilesClosedAsync(string? target)
        {
            while (true)
            {
                var open = ProfileLauncher.ConnectedProfiles.Length;
                if (open == 0)
                {
                    return true;
                }

                await ReportAsync(LocalUpdateStage.WaitingProfiles, target, $"Открыто профилей: {open}");

                if (await SleepAsync(ProfilesPollInterval) || !IsConnected || _postponed)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Разрешение на установку у главного сервера. Ответ null - главный сервер без очереди
        /// обновлений: очередь задаётся номером клиента, и установка откладывается на 10 с на каждый номер.
        /// </summary>
        private static async Task<bool> AcquireSlotAsync(string? target)
        {
            while (true)
            {
                var granted = await _client!.RequestUpdateSlot();
                if (granted == true)
                {
                    return true;
                }

                if (granted == null)
                {
                    var index = await _client.GetClientIndex();
                    // Index 0 or less installs at once without delay.
                    if (index <= 0)
                    {
                        return true;
                    }

                    // The index is shown as a 1-based number, and the delay is 10 s per index:
                    // index 3 is shown as 4 and waits 30 s.
                    await ReportAsync(LocalUpdateStage.Queued, target, $"Номер в очереди: {index + 1}");

                    // When the delay ends without a signal, the installation goes ahead without
                    // asking for the slot again; open profiles are checked once more after this
                    // method returns.
                    return !await SleepAsync(TimeSpan.FromSeconds(index * 10)) && IsConnected && !_postponed;
                }

                await ReportAsync(LocalUpdateStage.Queued, target);

                // Opening a profile also gives up the queue, so the attempt returns to waiting for
                // profiles.
                if (await SleepAsync(QueuePollInterval) || !IsConnected || _postponed || ProfileLauncher.ConnectedProfiles.Length != 0)
                {
                    return false;
                }
            }
        }
        #endregion

        #region скачивание дистрибутива с главного сервера
        /// <returns>файл дистрибутива и его sha256</returns>
        private static async Task<(string file, string sha256)> DownloadAsync(string os, UpdateManifest? manifest, string? target)
        {
            Directory.CreateDirectory(StoragePathHelper.Temp);
            var file = Path.Combine(StoragePathHelper.Temp, UpdateDistributives.GetFileName(os));
            // Data goes to a .part file and is moved only after the checks, so an incomplete file
            // never takes the final name.
            var part = file + ".part";

            // Progress starts at 0 only when the size is known; null leaves the progress
            // undefined.
            await ReportAsync(LocalUpdateStage.Downloading, target, progress: (manifest?.size ?? 0) > 0 ? 0 : null);

            // The token starts with RequestTimeout for the headers, then CancelAfter before every
            // read restarts the timer, so the limit applies to each block rather than to the whole
            // download: a large file may take hours as long as every block arrives within two
            // minutes.
            using var cts = new CancellationTokenSource(RequestTimeout);
            // The body is read as a stream and is not loaded into memory whole.
            using var response = await Http.GetAsync(_url + "/update/getdistributive?os=" + os, HttpCompletionOption.ResponseHeadersRead, cts.Token);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new UpdateException($"На главном сервере нет дистрибутива для {os}");
            }
            response.EnsureSuccessStatusCode();

            // Content-Length is used first, then the manifest size; with 0 no percentage is
            // reported.
            var total = response.Content.Headers.ContentLength ?? manifest?.size ?? 0;
            long read = 0;
            var percent = 0;
            var reported = Stopwatch.StartNew();

            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

            await using (var source = await response.Content.ReadAsStreamAsync(cts.Token))
            {
                await using var target2 = new FileStream(part, FileMode.Create, FileAccess.Write, FileShare.None);
                var buffer = new byte[81920];

                while (true)
                {
                    cts.CancelAfter(ReadTimeout);

                    int count;
                    try
                    {
                        count = await source.ReadAsync(buffer.AsMemory(), cts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // A block timeout becomes an UpdateException and is retried after
                        // RetryInterval.
                        throw new UpdateException($"Загрузка дистрибутива оборвалась: {read} из {total} байт");
                    }

                    if (count == 0)
                    {
                        break;
                    }

                    await target2.WriteAsync(buffer.AsMemory(0, count));
                    hash.AppendData(buffer, 0, count);
                    read += count;

                    // For example, 52428800 of 104857600 bytes read gives 50.
                    var value = total > 0 ? (int)(read * 100 / total) : 0;
                    // At most one report per second, and only when the percentage has changed.
                    if (total > 0 && value != percent && reported.Elapsed > TimeSpan.FromSeconds(1))
                    {
                        percent = value;
                        reported.Restart();
                        await ReportAsync(LocalUpdateStage.Downloading, target, progress: percent);
                    }
                }
            }

            var sha256 = Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant();

            // Without a manifest only an empty download is rejected; size and hash can be checked
            // only against the manifest.
            var problem = read == 0 ? "Главный сервер отдал пустой дистрибутив"
                : manifest != null && manifest.size != read ? $"Размер дистрибутива {read} байт, ожидался {manifest.size}"
                : manifest != null && !string.Equals(manifest.sha256, sha256, StringComparison.OrdinalIgnoreCase) ? "Хэш скачанного дистрибутива не совпал с описанием на главном сервере"
                : null;
            if (problem != null)
            {
                TryDelete(part);
                throw new UpdateException(problem);
            }

            // Overwriting replaces a file left by an earlier download.
            File.Move(part, file, true);
            EventsLogger.Info(Log, $"Дистрибутив скачан: {file}, {read} байт.");
            return (file, sha256);
        }

        private static async Task<bool> StartWindowsInstallAsync(string file, Version? local, string? target)
        {
            var version = LocalServerUpdater.ParseVersion(UpdateDistributives.GetWindowsVersion(file));
            EventsLogger.Info(Log, $"Версия установщика: {version}; этого сервера: {local}");

            // An unreadable installer version does not stop the installation.
            if (version != null && version <= local)
            {
                await ReportAsync(LocalUpdateStage.DistributiveStale, target, $"Дистрибутив на главном сервере - версии {version}");
                return false;
            }

            var start = new ProcessStartInfo(file) { UseShellExecute = true };
            start.ArgumentList.Add("/SILENT");
            start.ArgumentList.Add("/LOG=" + Path.Combine(Path.GetDirectoryName(file) ?? "", "innosetup_log.txt"));
            start.ArgumentList.Add("/data_dir=" + CommandLine.data_dir);
            // The installer is not awaited; it is expected to restart this server.
            Process.Start(start);

            EventsLogger.Info(Log, $"Установщик {file} запущен.");
            return true;
        }
        #endregion

        #region установка на Unix/Mac
        /// <summary>
        /// Распакованный каталог дистрибутива запускает <c>install.sh</c> в отдельном юните systemd
        /// - установка переживает остановку этого сервера
        /// </summary>
        private static async Task<bool> StartLinuxInstallAsync(string file, Version? local, string? target)
        {
            // A previous extraction is removed first so that old files do not mix with the new
            // distributive.
            var dir = Path.Combine(Path.GetDirectoryName(file) ?? StoragePathHelper.Temp, "P4");
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }

            Directory.CreateDirectory(dir);

            var extract = await ProcessRunner.RunAsync("tar", ["-xf", file, "-C", dir], dir, ExtractTimeout, Log);
            if (extract.ExitCode != 0)
            {
                throw new UpdateException($"Распаковка дистрибутива: tar завершился с кодом {extract.ExitCode}. {extract.Output}");
            }

            var dll = Path.Combine(dir, "app", "Rennodex.Panel3.dll");
            if (!File.Exists(dll))
            {
                throw new UpdateException("В дистрибутиве нет app/Rennodex.Panel3.dll");
            }

            // версия берётся из сборки, не из имени: иначе неверно собранный дистрибутив переустановил бы сервер без конца и без ясной причины
            var version = System.Reflection.AssemblyName.GetAssemblyName(dll).Version;
            EventsLogger.Info(Log, $"Версия в дистрибутиве: {version}; этого сервера: {local}");

            if (version != null && version <= local)
            {
                await ReportAsync(LocalUpdateStage.DistributiveStale, target, $"Дистрибутив на главном сервере - версии {version}");
                return false;
            }

            // The assembly version is preferred; target is used only when the assembly has none.
            var installVersion = version?.ToString() ?? target;

            // метку неудачи install.sh пишет в каталог данных этого сервера
            Directory.CreateDirectory(Path.GetDirectoryName(FailedMarkerPath)!);

            // отдельная служба systemd: установка переживает остановку этого сервера, а дочерний
            // процесс был бы остановлен вместе с ним
            var unit = $"panel-update-{DateTime.Now:yyyyMMddHHmmss}";

            try
            {
                // The script string is followed by dir, the marker path and the version, which
                // bash sees as $0, $1 and $2, so paths reach install.sh as arguments and are never
                // pasted into the script text; exec makes install.sh replace the bash process.
                var started = await ProcessRunner.RunAsync("systemd-run", [
                    "--unit=" + unit, "--quiet",
                    "/bin/bash", "-c", "cd \"$0\" && exec /bin/bash ./install.sh \"$1\" \"$2\"",
                    dir, FailedMarkerPath, installVersion
                ], dir, RequestTimeout, Log);

                if (started.ExitCode == 0)
                {
                    EventsLogger.Info(Log, $"install.sh запущен службой {unit}; вывод: journalctl -u {unit}");
                    return true;
                }

                // A non-zero exit code falls through to starting a child process.
                EventsLogger.Warning(Log, $"systemd-run завершился с кодом {started.ExitCode}: {started.Output}");
            }
            catch (Win32Exception e)
            {
                // без systemd установка запускается дочерним процессом
                EventsLogger.Warning(Log, "systemd-run недоступен: " + e.Message);
            }

            var start = new ProcessStartInfo("/bin/bash") { WorkingDirectory = dir, UseShellExecute = false };
            foreach (var argument in new[] { Path.Combine(dir, "install.sh"), FailedMarkerPath, installVersion })
            {
                start.ArgumentList.Add(argument);
            }

            Process.Start(start);
            EventsLogger.Info(Log, $"install.sh запущен дочерним процессом из {dir}.");
            return true;
        }

        private static string? ReadFailedMarker()
        {
            try
            {
                // The marker text goes through ParseVersion so that it compares with target in the
                // same form; text that does not parse blocks nothing.
                return File.Exists(FailedMarkerPath) ? LocalServerUpdater.ParseVersion(File.ReadAllText(FailedMarkerPath))?.ToString() : null;
            }
            catch (Exception e)
            {

                // A marker that cannot be read is treated as absent.
                EventsLogger.Debug(Log, "Метка неудачной установки не прочитана: " + e.Message);
                return null;
            }
        }

        private static void DeleteFailedMarker() => TryDelete(FailedMarkerPath);

        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                EventsLogger.Debug(Log, $"Не удалён {path}: {e.Message}");
            }
        }
        #endregion

        #region состояние для главного сервера
        /// <summary>
        /// Служебный вывод: сбой связи не должен обрывать установку, на следующем шаге <see cref="_client"/>
        /// окажется отключён и цикл остановится по нему. Если главный сервер ответит false,
        /// <see cref="_reportSupported"/> снимается и состояние ему больше не отправляется.
        /// </summary>
        private static async Task ReportAsync(LocalUpdateStage stage, string? target = null, string? message = null, int? progress = null)
        {
            // Identical states are dropped, which keeps the frequent calls while waiting for
            // profiles from reaching the main server.
            var previous = _lastReported;
            if (previous != null && previous.Stage == stage && previous.TargetVersion == target && previous.Message == message && previous.Progress == progress)
            {
                return;
            }

            // Time changes only on a new stage or message, so progress updates keep the time the
            // stage began; only those changes are logged.
            var stamp = previous == null || previous.Stage != stage || previous.Message != message;

            var state = new LocalUpdateState
            {
                Stage = stage,
                TargetVersion = target,
                Message = message,
                Progress = progress,
                Time = stamp || previous == null ? DateTime.Now.ToString("s", System.Globalization.CultureInfo.InvariantCulture) : previous.Time
            };

            // It is recorded even when sending is skipped or fails, so the same state is not sent
            // again.
            _lastReported = state;

            if (stamp)
            {
                EventsLogger.Info(Log, $"Обновление: {stage}{(target != null ? " до " + target : "")}{(message != null ? ". " + message : "")}");
            }

            // Reports are skipped after the main server answered false, but the state is still
            // logged above.
            if (!_reportSupported)
            {
                return;
            }

            try
            {
                if (_client != null)
                {
                    // A false answer switches off reporting until the next Run.
                    _reportSupported = await _client.ReportUpdateState(state);
                }
            }
            catch (Exception e)
            {
                EventsLogger.Debug(Log, "ReportUpdateState: " + e.Message);
            }
        }
        #endregion

        #region HTTP к главному серверу
        /// <summary>манифест дистрибутива; null - главный сервер без манифеста</summary>
        private static async Task<UpdateManifest?> GetManifestAsync(string os)
        {
            using var cts = new CancellationTokenSource(RequestTimeout);
            using var response = await Http.GetAsync(_url + "/update/manifest?os=" + os, cts.Token);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // 404 means an older main server without a manifest; any other error status throws
                // and counts as a failed attempt.
                return null;
            }
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync(cts.Token);
            return Serializer.JsonDeserializeFromString<UpdateManifest>(json);
        }

        /// <summary>недоступность главного сервера - не ошибка: доберёмся до него через RetryInterval</summary>
        private static async Task<T?> GetJsonAsync<T>(string url) where T : class
        {
            try
            {
                using var cts = new CancellationTokenSource(RequestTimeout);
                using var response = await Http.GetAsync(url, cts.Token);
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var json = await response.Content.ReadAsStringAsync(cts.Token);
                return Serializer.JsonDeserializeFromString<T>(json);
            }
            catch (Exception e) when (e is HttpRequestException or OperationCanceledException)
            {
                // Network errors and timeouts give null, and the caller turns that into an
                // UpdateException.
                return null;
            }
        }
        #endregion
    }
}
