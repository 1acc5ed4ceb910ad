/*
 * Replays a recorded device log over a TCP server, sending each recorded portion after the same
 * delay it had when recorded, scaled by a playback speed. Public methods called from other threads
 * only set flags, seek targets and settings under _sync. The Work thread reads those flags and
 * calls Play, which paces records from ReadNext against a Stopwatch and moves on to later log
 * files through GetSegments. Position, byte and portion counters are updated with Interlocked so
 * they can be read without the lock. Sent also keeps a short queue of text previews for GetFrames.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.GCEmulator.Communication;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    // Исполняет лог с учетом времени: записи посылаются с задержками,
    // так программа опроса проходит цикл точно так же, как с реальным устройством.
    public class LogPlayer
    {
        /// <summary>
        /// If the next log file starts more than this after the current one ends, the gap is
        /// skipped during playback and starts a new interval in GetIntervals.
        /// </summary>
        static readonly TimeSpan MaxGap = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Milliseconds of each idle or paused sleep, and the longest single sleep while waiting
        /// for a record.
        /// </summary>
        const int IdleInterval = 20;

        // Доспать меньше - уступить квант процессора, остаток времени - догнать в цикле.
        static readonly TimeSpan SpinInterval = TimeSpan.FromMilliseconds(2);

        public const double MinSpeed = 0.1;
        public const double MaxSpeed = 64;

        /// <summary>
        /// Only the newest 200 previews are kept; older ones are dropped from the queue head.
        /// </summary>
        const int MaxFrames = 200;
        /// <summary>
        /// Each preview shows at most the first 96 bytes of a portion.
        /// </summary>
        const int FrameTextLength = 96;

        readonly string _folder;
        readonly MultithreadedServer _server = new MultithreadedServer();
        readonly object _sync = new object();

        // Участки записи (интервалы по файлам) и папка к ним относительно лога.
        readonly LogInterval[] _ranges;

        /// <summary>
        /// Open reader for the file being played; ReadNext may replace it with the next file in
        /// time order.
        /// </summary>
        PlayerLogReader _reader;
        /// <summary>
        /// Set by ReadNext when it switched files, so Play can decide whether to skip the gap
        /// between files.
        /// </summary>
        bool _logChanged;

        /// <summary>
        /// Records timed before this are skipped by ReadNext; Play sets it from its from argument.
        /// </summary>
        DateTime _from;
        /// <summary>
        /// Where playback begins on connect, on loop and after Stop; also the target of Play after
        /// Finished.
        /// </summary>
        DateTime _start;
        // Записи начиная с этой даты не выводятся - участок
        DateTime? _end;
        double _speed;
        bool _bLoop = true;
        bool _bPaused;
        bool _bStopped;
        bool _bRestart;
        /// <summary>
        /// Pending seek target, consumed by Work; a non-null value also makes a running Play return
        /// false.
        /// </summary>
        DateTime? _seek;
        /// <summary>
        /// DateTime ticks of the current playback position, read and written only through
        /// Interlocked.
        /// </summary>
        long _positionTicks;
        /// <summary>
        /// Volatile because State reads it without taking _sync.
        /// </summary>
        volatile LogPlayerState _state;
        long _sentBytes;
        long _sentPortions;

        /// <summary>
        /// Preview queue for GetFrames, guarded by locking on the queue itself.
        /// </summary>
        readonly Queue<LogPlayerFrame> _frames = new Queue<LogPlayerFrame>();
        long _frameSeq;

        /// <summary>
        /// Activity curves cached by file name, duration and bucket width, guarded by locking on
        /// the dictionary.
        /// </summary>
        readonly Dictionary<string, LogPlayerActivity> _activity = new Dictionary<string, LogPlayerActivity>();

        /// <summary>
        /// Windows multimedia timer calls; Work requests a 1 ms timer resolution so short
        /// Thread.Sleep calls are closer to their requested length.
        /// </summary>
        [DllImport("winmm.dll")]
        static extern uint timeBeginPeriod(uint milliseconds);

        [DllImport("winmm.dll")]
        static extern uint timeEndPeriod(uint milliseconds);

        /// <summary>
        /// Throws InvalidDataException when the file's header cannot be read as a player log.
        /// </summary>
        LogPlayer(string fileName, DateTime start, double speed, int port, LogInterval[] ranges)
        {
            Log = PlayerLog.ReadHeader(fileName) ?? throw new InvalidDataException("Файл " + fileName + " - не лог плеера");
            _ranges = ranges ?? new LogInterval[0];
            // Если участок выбран, то выбранный лог может оказаться и не за тем днем
            _folder = Path.GetDirectoryName(fileName);
            if (_ranges.Length > 0)
            {
                var folder = _folder;
                // With ranges given, segments are searched from four directory levels above the
                // file; for a/b/c/d/e/f.plog that is a. With fewer parent levels folder becomes
                // null and the file's own folder is kept.
                for (int i = 0; i < 4 && folder != null; folder = Path.GetDirectoryName(folder), i++) { }
                if (folder != null) _folder = folder;
            }
            // A start before the log's own start is raised to the log's start.
            _start = start > Log.Start ? start : Log.Start;
            _positionTicks = _start.Ticks;
            _speed = ClampSpeed(speed);

            _server.Ip = IPAddress.Any;
            _server.Port = port;

            _server.OnClientConnected += (sender, client) =>
            {
                // Disables Nagle buffering on the client socket, so small portions are sent
                // without waiting to be combined.
                client.Client.NoDelay = true;
                // Подключились - играть сначала, а не там, где остановились
                lock (_sync)
                    _bRestart = true;
            };
        }

        /// <summary>
        /// Opens the server before starting the playback thread; playback itself only begins once
        /// Work sees a connected client.
        /// </summary>
        public static LogPlayer Run(string fileName, DateTime start, double speed, int port, LogInterval[] ranges = null)
        {
            var player = new LogPlayer(fileName, start, speed, port, ranges);

            player._server.Open();
            PanelThreadHelper.StartThread(player.Work, "LogPlayer", true, ApartmentState.Unknown);

            EventsLogger.Info("LogPlayer",
                $"Плеер запущен: порт {port}, лог {fileName}, начало {start:s}, скорость {player._speed}");

            return player;
        }

        public PlayerLogHeader Log { get; }

        public int Port => _server.Port;
        public LogPlayerState State => _state;
        /// <summary>
        /// A DateTime built from the Interlocked tick counter, so it can be read without _sync.
        /// </summary>
        public DateTime Position => new DateTime(Interlocked.Read(ref _positionTicks));

        public DateTime Start { get { lock (_sync) return _start; } }
        public DateTime? End { get { lock (_sync) return _end; } }
        public double Speed { get { lock (_sync) return _speed; } }
        public bool Loop { get { lock (_sync) return _bLoop; } }
        public long SentBytes => Interlocked.Read(ref _sentBytes);
        public long SentPortions => Interlocked.Read(ref _sentPortions);
        public ClientStream[] Clients
        {
            get
            {
                // If the client collection changes while it is being copied, an empty array is
                // returned instead of the exception.
                try
                {
                    return _server.Clients.ToArray().Where(client => client != null).ToArray();
                }
                catch (InvalidOperationException)
                {
                    return new ClientStream[0];
                }
            }
        }

        // Логи, из которых плеер берет записи: того же типа, с того же аппарата и, если выбран
        // участок, только тех файлов, что подходят к нему.
        public PlayerLogHeader[] GetSegments()
        {
            return GetLogs(_folder, Log.Type, Log.Ip).Where(l => InRanges(l, _ranges)).ToArray();
        }

        static bool InRanges(PlayerLogHeader log, LogInterval[] ranges)
        {
            // Strict overlap: a log 10:00-11:00 does not match a range 11:00-12:00, because its
            // End is not after the range Start. No ranges matches every log.
            return ranges == null || ranges.Length == 0 ||
                   ranges.Any(r => log.Start < r.End && log.End > r.Start);
        }

        // "2021-10-30T09:30:00/2021-10-30T11:00:00,..."
        public static LogInterval[] ParseRanges(string text)
        {
            var result = new List<LogInterval>();
            foreach (var one in (text ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = one.Split('/');
                // Pieces that are not two parseable times separated by '/' are skipped silently; a
                // range ending at 11:00:00 is stored with End 11:00:01.
                if (parts.Length == 2
                    && DateTime.TryParse(parts[0], CultureInfo.InvariantCulture, DateTimeStyles.None, out var start)
                    && DateTime.TryParse(parts[1], CultureInfo.InvariantCulture, DateTimeStyles.None, out var end))
                {
                    // Конец включительно: "09:30 - 12:00" это записи до 12:00:01
                    result.Add(new LogInterval { Start = start, End = end.AddSeconds(1) });
                }
            }
            return result.ToArray();
        }

        public static string FormatRanges(LogInterval[] ranges)
        {
            return string.Join(",", (ranges ?? new LogInterval[0])
                                    .Select(r => r.Start.ToString("s", CultureInfo.InvariantCulture) + "/" +
                                                 r.End.ToString("s", CultureInfo.InvariantCulture)));
        }

        public LogPlayerFrame[] GetFrames(long afterSeq, int count)
        {
            lock (_frames)
            {
                var frames = _frames.Where(f => f.Seq > afterSeq).ToArray();
                // Keeps only the newest count frames newer than afterSeq: with 10 new frames and
                // count 3, the last 3 are returned.
                return frames.Length > count ? frames.Skip(frames.Length - count).ToArray() : frames;
            }
        }

        // Корзины байтов, пришедших от аппарата за каждые bucketSeconds секунд каждого лога.
        public LogPlayerActivity[] GetActivity(double bucketSeconds)
        {
            // Widths below 1 second, and NaN, become 1 second.
            if (!(bucketSeconds >= 1)) bucketSeconds = 1;

            var list = new List<LogPlayerActivity>();
            lock (_activity)
            {
                foreach (var log in GetSegments())
                {
                    // The duration is part of the key, so a log whose duration changed is read
                    // again; other keys for the same file are then removed.
                    var key = $"{log.FileName}|{log.Duration.Ticks}|{bucketSeconds}";
                    if (!_activity.TryGetValue(key, out var curve))
                    {
                        curve = ReadActivity(log, bucketSeconds);
                        // A log that failed to read is neither cached nor returned, so the next
                        // call tries it again.
                        if (curve == null)
                            continue;
                        // От ширины корзины лог другой - прошлый этого ключа больше не нужен
                        foreach (var stale in _activity.Keys.Where(k => k.StartsWith(log.FileName + "|")).ToArray())
                            _activity.Remove(stale);
                        _activity[key] = curve;
                    }
                    list.Add(curve);
                }
            }
            return list.ToArray();
        }

        static LogPlayerActivity ReadActivity(PlayerLogHeader log, double bucketSeconds)
        {
            try
            {
                // One bucket per started interval, at least one: 125 s with 60 s buckets gives 3
                // buckets.
                var buckets = new int[Math.Max(1, (int)Math.Ceiling(log.Duration.TotalSeconds / bucketSeconds))];
                using (var reader = new PlayerLogReader(log.FileName))
                {
                    while (reader.Read() is { } record)
                    {
                        /// <summary>
                        /// Only Direction 0 records are counted, the same records that playback
                        /// sends.
                        /// </summary>
                        if (record.Direction != 0)
                            continue;
                        /// <summary>
                        /// Record times are offsets from the log start; records beyond the last
                        /// bucket are dropped.
                        /// </summary>
                        int bucket = (int)(record.Time.TotalSeconds / bucketSeconds);
                        if (bucket >= 0 && bucket < buckets.Length)
                            buckets[bucket] += record.Data.Length;
                    }
                }
                return new LogPlayerActivity { Start = log.Start, BucketSeconds = bucketSeconds, Buckets = buckets };
            }
            catch (IOException)
            {
                return null;
            }
        }

        public void Play()
        {
            // After Finished, playing again first seeks back to _start; otherwise it only clears
            // pause and stop.
            lock (_sync)
            {
                // Доиграл до конца - нажали "Пуск", так снова с начала лога
                if (_state == LogPlayerState.Finished)
                    _seek = _start;
                _bPaused = false;
                _bStopped = false;
            }
        }

        public void Pause()
        {
            lock (_sync)
                _bPaused = true;
        }

        /// <summary>
        /// Seeking to _start while paused makes Play position at the start and report Stopped until
        /// Play is called.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                _bPaused = true;
                _bStopped = true;
                _seek = _start;
            }
        }

        public void Seek(DateTime time)
        {
            // Clamped to the span of the current segments before taking the lock.
            time = Clamp(time);

            // With no clients, the time becomes the new start and the position moves at once; an
            // end at or before it is dropped. With clients, Work picks up _seek, and stop is
            // cleared while pause is kept, so the state then shows Paused.
            lock (_sync)
            {
                // Без клиентов прошлую позицию держим стоящей - seek не нужен
                if (_server.Clients.Count == 0)
                {
                    _start = time;
                    if (_end != null && _end <= time)
                        _end = null;
                    Interlocked.Exchange(ref _positionTicks, time.Ticks);
                    return;
                }
                _seek = time;
                _bStopped = false;
            }
        }

        public void SetStart(DateTime time)
        {
            time = Clamp(time);

            lock (_sync)
            {
                _start = time;
                if (_end != null && _end <= time)
                    _end = null;

                if (_server.Clients.Count == 0)
                    Interlocked.Exchange(ref _positionTicks, time.Ticks);
            }
        }

        public void SetRange(DateTime start, DateTime end)
        {
            // Both ends are clamped, reversed ends are swapped, and equal ends leave no end at
            // all.
            start = Clamp(start);
            end = Clamp(end);
            if (end < start)
            {
                var t = end;
                end = start;
                start = t;
            }

            lock (_sync)
            {
                _start = start;
                _end = end > start ? end : null;

                if (_server.Clients.Count == 0)
                    Interlocked.Exchange(ref _positionTicks, start.Ticks);
            }
        }

        public void SetEnd(DateTime? time)
        {
            if (time != null)
                time = Clamp(time.Value);

            // A null time, or one not after _start, clears the end; the lifted comparison with
            // null is false.
            lock (_sync)
                _end = time > _start ? time : null;
        }

        public void SetSpeed(double speed)
        {
            lock (_sync)
                _speed = ClampSpeed(speed);
        }

        public void SetLoop(bool loop)
        {
            lock (_sync)
                _bLoop = loop;
        }

        /// <summary>
        /// NaN, zero and negative speeds become 1; others are limited to 0.1..64, so 100 becomes
        /// 64.
        /// </summary>
        static double ClampSpeed(double speed)
        {
            if (!(speed > 0))
                return 1;
            return Math.Min(Math.Max(speed, MinSpeed), MaxSpeed);
        }

        /// <summary>
        /// Limits a time to the earliest segment start and latest segment end; with no segments the
        /// time is returned unchanged.
        /// </summary>
        DateTime Clamp(DateTime time)
        {
            var segments = GetSegments();
            if (segments.Length == 0)
                return time;

            var start = segments[0].Start;
            var end = segments.Max(l => l.End);

            if (time < start)
                return start;
            return time > end ? end : time;
        }

        #region Static helpers for the log player form

        // Лог, из которого начнет играть - того же типа и аппарата и ближнего к дате
        public static string FindLog(string type, string ip, DateTime start, LogInterval[] ranges = null)
        {
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(ip))
                return null;

            // The first log, in start order, whose End is after start; it may begin later than
            // start. Null when nothing matches or type or ip is empty.
            return GetLogs(DiagnosticLog.BinaryLogFolder, type, ip)
                   .Where(l => InRanges(l, ranges))
                   .FirstOrDefault(l => start < l.End)?.FileName;
        }

        // Участки записи по аппаратам и типам - какие даты есть в логах.
        // Логи одного дня подряд - один участок.
        public static LogInterval[] GetIntervals(string type = null, string ip = null)
        {
            var result = new List<LogInterval>();
            foreach (var day in GetLogs(DiagnosticLog.BinaryLogFolder, type, ip)
                                .Where(l => !l.IsEmpty)
                                .GroupBy(l => Path.GetDirectoryName(l.FileName)))
            {
                LogInterval interval = null;
                foreach (var log in day)
                {
                    // Logs of one directory arrive in start order. 09:00-10:00 followed by
                    // 10:00:03-11:00 merge into 09:00-11:00, while one starting at 10:00:06 begins
                    // a new interval; logs in different directories are never merged.
                    if (interval != null && log.Start <= interval.End + MaxGap)
                    {
                        if (log.End > interval.End)
                            interval.End = log.End;
                    }
                    else
                    {
                        interval = new LogInterval { Type = log.Type, Ip = log.Ip, Start = log.Start, End = log.End };
                        result.Add(interval);
                    }
                }
            }
            return result.OrderBy(i => i.Type).ThenBy(i => i.Ip).ThenBy(i => i.Start).ToArray();
        }

        /// <summary>
        /// Recursively reads every .plog header under root, drops files whose header is null,
        /// filters case-insensitively by type and ip (an empty filter matches all), and sorts by
        /// start.
        /// </summary>
        static PlayerLogHeader[] GetLogs(string root, string type, string ip)
        {
            if (!Directory.Exists(root))
                return Array.Empty<PlayerLogHeader>();

            return Directory.EnumerateFiles(root, "*.plog", SearchOption.AllDirectories)
                            .Select(PlayerLog.ReadHeader)
                            .Where(l => l != null)
                            .Where(l => string.IsNullOrEmpty(type) || string.Equals(l.Type, type, StringComparison.OrdinalIgnoreCase))
                            .Where(l => string.IsNullOrEmpty(ip) || string.Equals(l.Ip, ip, StringComparison.OrdinalIgnoreCase))
                            .OrderBy(l => l.Start)
                            .ToArray();
        }

        #endregion

        /// <summary>
        /// Returns the next Direction 0 record at or after _from with its absolute time. At the end
        /// of a file it opens the next segment starting later and continues there; when none exists
        /// it returns null with DateTime.MaxValue.
        /// </summary>
        PlayerLogRecord ReadNext(out DateTime time)
        {
            while (true)
            {
                var record = _reader.Read();
                if (record == null)
                {
                    // Лог кончился - играет следующий по порядку со своей даты.
                    var current = _reader.Header;
                    var next = GetSegments().FirstOrDefault(l => l.Start > current.Start);
                    if (next == null)
                    {
                        // Конец записанного
                        time = DateTime.MaxValue;
                        return null;
                    }

                    _reader.Dispose();
                    _reader = new PlayerLogReader(next.FileName);
                    _logChanged = true;

                    EventsLogger.Info("LogPlayer", "Плеер открыл лог " + next.FileName);
                    continue;
                }

                // Absolute time is the header start plus the record's offset.
                time = _reader.Header.Start + record.Time;

                // Ответы до старта плеера не проигрываем - это и есть "Старт на"
                if (record.Direction != 0 || time < _from)
                    continue;

                return record;
            }
        }

        void Work()
        {
            // The 1 ms timer resolution is requested only on Windows and only counted when the
            // call returns 0, so timeEndPeriod is called only to match a successful request.
            var hasPeriod = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) &&
                            timeBeginPeriod(1) == 0;

            try
            {
                DateTime? from = null;
                while (true)
                {
                    // No clients takes priority over a reconnect, which takes priority over a
                    // pending seek; with none of these, from stays null and the thread idles.
                    lock (_sync)
                    {
                        // Все уже отключились - снова ждать того, кто подключится
                        if (_server.Clients.Count == 0)
                        {
                            _bRestart = false;
                            _seek = null;
                            from = null;
                            _state = LogPlayerState.Waiting;
                            Interlocked.Exchange(ref _positionTicks, _start.Ticks);
                        }
                        else if (_bRestart)
                        {
                            // Переподключился - игра с начала
                            _bRestart = false;
                            _seek = null;
                            _bPaused = false;
                            _bStopped = false;
                            from = _start;
                            // A new connection also resets the sent counters.
                            Interlocked.Exchange(ref _sentBytes, 0);
                            Interlocked.Exchange(ref _sentPortions, 0);
                        }
                        else if (_seek != null)
                        {
                            from = _seek;
                            _seek = null;
                        }
                    }

                    if (from == null)
                    {
                        Thread.Sleep(IdleInterval);
                        continue;
                    }

                    // Compared after the pass, so a looping pass that sent nothing sleeps instead
                    // of restarting at once.
                    var sentBefore = Interlocked.Read(ref _sentPortions);
                    var finished = Play(from.Value);
                    from = null;

                    if (finished)
                    {
                        lock (_sync)
                        {
                            // Пока тянули из лога, клиент могли отключить или попросили перемотку
                            if (_bRestart || _seek != null)
                                continue;

                            // Looping replays from _start; otherwise the state stays Finished
                            // until Play seeks back.
                            if (_bLoop)
                                from = _start;
                            else
                                _state = LogPlayerState.Finished;
                        }

                        if (from == null)
                            EventsLogger.Info("LogPlayer", "Плеер доиграл до конца логов или участка");
                        else if (Interlocked.Read(ref _sentPortions) == sentBefore)
                            Thread.Sleep(IdleInterval);
                    }
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error("LogPlayer", ex, "{6E0B5D8A-3C47-4F2E-9A51-B8D27C4E1F36}");
            }
            finally
            {
                if (hasPeriod)
                    timeEndPeriod(1);
            }
        }

        // Возвращает true, если сыграло до конца (или участка), false - оборвано перемоткой/переподключением/отключением
        bool Play(DateTime from)
        {
            // Segments are in start order, so this is the first file not ending before from; with
            // none, the pass counts as finished.
            var segment = GetSegments().FirstOrDefault(l => from < l.End);
            if (segment == null)
                // От этого времени логов нет - ждать перемотки
                return true;

            _reader?.Dispose();
            _reader = new PlayerLogReader(segment.FileName);
            _logChanged = false;
            _from = from;

            var record = ReadNext(out var recordTime);
            // Playback time starts at from, or at the file start if from is earlier.
            var firstTime = from > _reader.Header.Start ? from : _reader.Header.Start;
            var sentTime = firstTime;
            double speed = 0;
            var watch = new Stopwatch();

            Interlocked.Exchange(ref _positionTicks, firstTime.Ticks);

            while (record != null)
            {
                TimeSpan wait;
                bool paused;
                lock (_sync)
                {
                    // Checked before every wait, so a seek, reconnect or disconnect interrupts at
                    // most one short sleep.
                    if (_bRestart || _seek != null || _server.Clients.Count == 0)
                        return false;

                    // The end only stops a pass that started before it, so a seek beyond the end
                    // plays on.
                    if (_end != null && from < _end && recordTime > _end)
                    {
                        // Участок сыграл
                        Interlocked.Exchange(ref _positionTicks, _end.Value.Ticks);
                        return true;
                    }

                    paused = _bPaused;
                    _state = paused ? (_bStopped ? LogPlayerState.Stopped : LogPlayerState.Paused) : LogPlayerState.Playing;

                    if (!paused)
                    {
                        // Новая скорость меняет расчет от точки, где она изменилась
                        if (!watch.IsRunning || speed != _speed)
                        {
                            // Re-anchors timing at the current position when playback begins,
                            // resumes or changes speed, so earlier elapsed time is not rescaled.
                            speed = _speed;
                            sentTime = firstTime;
                            watch.Restart();
                        }
                    }
                }

                if (paused)
                {
                    // Resetting the watch makes the next unpaused pass re-anchor, so time spent
                    // paused does not advance the position.
                    watch.Reset();
                    Thread.Sleep(IdleInterval);
                    continue;
                }

                // Следующий лог начался намного позже - паузу между логами не ждать
                if (_logChanged && _reader.Header.Start - firstTime > MaxGap)
                {
                    // When the newly opened file starts more than 5 s after the current position,
                    // the position jumps to its start instead of waiting out the gap.
                    sentTime = _reader.Header.Start;
                    watch.Restart();
                }
                _logChanged = false;

                // Current log time is the anchor plus elapsed real time times speed.
                firstTime = sentTime + TimeSpan.FromTicks((long)(watch.Elapsed.Ticks * speed));
                // The published position never runs ahead of the record still waiting to be sent.
                Interlocked.Exchange(ref _positionTicks, (firstTime < recordTime ? firstTime : recordTime).Ticks);

                // Real time left before the record is due: at speed 2 a record 1 s of log time
                // ahead gives 500 ms.
                wait = TimeSpan.FromTicks((long)((recordTime - firstTime).Ticks / speed));
                // Longer waits sleep at most 20 ms, stopping 2 ms early; the last 2 ms are spun,
                // so each record goes out close to its due time.
                if (wait > SpinInterval)
                {
                    Thread.Sleep((int)Math.Min((wait - SpinInterval).TotalMilliseconds, IdleInterval));
                    continue;
                }
                if (wait > TimeSpan.Zero)
                {
                    Thread.SpinWait(50);
                    continue;
                }

                // Sent only once wait is zero or negative, so late records go out immediately one
                // after another.
                _server.Write(new ArraySegment<byte>(record.Data));
                Sent(record, recordTime);
                record = ReadNext(out recordTime);
            }

            return true;
        }

        /// <summary>
        /// Counts the portion, then queues a preview: the first 96 bytes, bytes outside printable
        /// ASCII 32..126 shown as '.', trailing dots removed.
        /// </summary>
        void Sent(PlayerLogRecord record, DateTime time)
        {
            Interlocked.Add(ref _sentBytes, record.Data.Length);
            Interlocked.Increment(ref _sentPortions);

            var text = new StringBuilder(Math.Min(record.Data.Length, FrameTextLength));
            for (int i = 0; i < record.Data.Length && i < FrameTextLength; i++)
            {
                var b = record.Data[i];
                text.Append(b < 32 || b >= 127 ? '.' : (char)b);
            }

            lock (_frames)
            {
                // Sequence numbers start at 1 and only grow, so GetFrames callers can pass the
                // last number they saw.
                _frames.Enqueue(new LogPlayerFrame { Seq = ++_frameSeq, Time = time, Length = record.Data.Length, Text = text.ToString().TrimEnd('.') });
                while (_frames.Count > MaxFrames)
                    _frames.Dequeue();
            }
        }
    }
}
