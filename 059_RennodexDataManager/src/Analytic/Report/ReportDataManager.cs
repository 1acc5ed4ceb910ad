using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Analytic4.DBClient;
using Rennodex.Converter.Logger;
using Rennodex.DataManager.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

namespace Rennodex.DataManager.Analytic.Report
{
    /// <summary>
    /// Единственный источник результатов измерений: клиент для A4 (БД напрямую, версия 4.1) или сокет сообщений о расчётах и метод обработки.
    /// </summary>
    public class ReportDataManager
    {
        public const string PathSplitter = "\0";
        public const string NameSplitter = " / ";

        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

        public static ReportDataManager Instance { get; } = new();

        /// <summary>
        /// Latest parsed results per watched project. Written only by the refresh loop, read from
        /// any thread through the indexer.
        /// </summary>
        private readonly ConcurrentDictionary<string, ExportData[]> _results = new();
        /// <summary>
        /// Last raw JSON per project. An identical response skips parsing and raises no
        /// ResultUpdated, so subscribers hear only real changes.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _raw = new();
        /// <summary>
        /// Projects ever requested through the indexer. Entries are never removed, so a project
        /// stays watched for the life of the instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _watched = new();

        private readonly AutoResetEvent _wake = new(false);
        /// <summary>
        /// 1 when a full reload of every watched project is pending; set by RequestReload and
        /// cleared only by the refresh loop.
        /// </summary>
        private int _reloadRequested;
        /// <summary>
        /// Filled by the socket callback and drained only by the refresh loop, so the callback
        /// never blocks on network calls.
        /// </summary>
        private readonly ConcurrentQueue<A4SCalcMessage> _calcs = new();

        private const string DefaultMsgUrl = "http://msg:8080/ws/pnl";
        private static readonly TimeSpan ProcessedTimeout = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Адрес A4-REPORT. 4.2 берёт его из report_url, а если адрес не задан, собирает из хоста других адресов 4.2.
        /// </summary>
        public static string ReportUrl
        {
            get
            {
                var url = ChromatogramUploader.ReportUrl;

                if (!string.IsNullOrEmpty(url))
                    return url.TrimEnd('/');

                var authority = Authority(ChromatogramUploader.DBUrl) ?? Authority(ChromatogramUploader.AnalyticUrl) ?? Authority(ChromatogramUploader.AuthUrl);
                
                if (authority != null)
                    return authority + "/api/a4r/v1";

                return null;
            }
        }

        /// <summary>
        /// Результаты проекта A4. Проект запоминается, и его список подбирается заново каждый раз, когда приходит сообщение о расчёте,
        /// отнесённое к этому проекту.
        /// </summary>
        public ExportData[] this[string project]
        {
            get
            {
                if (string.IsNullOrEmpty(project))
                    return null;

                // The first read of a project returns null and only queues a load; results appear
                // after the refresh loop fetches them and raises ResultUpdated.
                Watch(project);

                return _results.TryGetValue(project, out var results) ? results : null;
            }
        }

        /// <summary>
        /// Вызывается, когда результаты проекта обновились, для каждого проекта не чаще обновления его списка.
        /// Обработчик вызывается из фонового потока и не должен опираться на поток окна или просмотра.
        /// </summary>
        public event Action<string> ResultUpdated;

        private void Watch(string project)
        {
            // TryAdd succeeds for only one caller per project, so concurrent first reads request a
            // single reload.
            if (!_watched.TryAdd(project, true))
                return;

            RequestReload();
        }

        /// <summary>
        /// Однопотоковый цикл работы со списком результатов:
        /// просыпается по сигналу, берёт из очереди все сообщения о расчётах, отнесённые к просмотренным проектам,
        /// и запускает обработку по методу для вычисленных хроматограмм, затем перезагружает результаты.
        /// </summary>
        private void Refresh()
        {
            while (true)
            {
                // AutoResetEvent merges several Set calls made before the wait into one wake-up.
                // The loop therefore drains the whole queue and reads the flag on every pass
                // rather than once per signal.
                _wake.WaitOne();

                // The flag is taken and cleared in one step. A request arriving after this line
                // sets it again and signals, so it is handled on the next pass.
                var reload = Interlocked.Exchange(ref _reloadRequested, 0) != 0;
                var calculated = new HashSet<string>();

                // Messages are processed before reloading so the fetched results already include
                // the method processing.
                while (_calcs.TryDequeue(out var calc))
                {
                    if (ProcessByMethod(calc))
                        calculated.Add(calc.projId);
                }

                // A full reload covers every watched project, including those in calculated, so
                // the per-project reload is needed only without one.
                if (reload)
                    Reload(_watched.Keys.ToArray());
                else if (calculated.Count > 0)
                    Reload(calculated);
            }
        }

        /// <summary>
        /// Обработка по методу: расчёт перезапускается из сообщения без проверки его технических полей.
        /// </summary>
        private bool ProcessByMethod(A4SCalcMessage message)
        {
            EventsLogger.Warning(this, $"Обработка хроматограммы {message.id} проекта {message.projId} по методу");
            // _processed is touched only from the refresh thread, which is why a plain Dictionary
            // is used without locking.
            ForgetExpired();

            // Messages for the same project and chromatogram within ProcessedTimeout share this
            // key and are processed once; an already processed one still counts as calculated, so
            // its project is reloaded.
            var key = $"{message.projId}\0{message.id}";

            if (_processed.ContainsKey(key))
                return true;

            try
            {
                bool succeeded;

                // Version 4.1 goes through the database client, other versions through the
                // calculation client; a missing client means no processing and no reload for this
                // message.
                if (ChromatogramUploader.Is4_1)
                {
                    if (_dbClient == null)
                        return false;

                    var response = _dbClient.RecalcDataPack(new A4S_RecalcDataPackArgs
                    {
                        projId = message.projId,
                        id = message.id,
                        reportId = MethodReportId.ToString(CultureInfo.InvariantCulture),
                    }).GetAwaiter().GetResult();

                    succeeded = Succeeded(message, response);
                }
                else
                {
                    if (_calcClient == null)
                        return false;

                    var result = _calcClient.ProcessByMethod(message.projId, message.id, Array.Empty<int>(), null, MethodReportId, "ru");

                    succeeded = Succeeded(message, result);
                }

                // Only a successful run is remembered, so a failed chromatogram is tried again on
                // its next message.
                if (succeeded)
                    _processed[key] = DateTime.UtcNow;

                return succeeded;
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, $"{{5E0C3A9B-7F21-4D6E-8B14-C2A9F03D7E68}} Обработка хроматограммы {message.id} проекта {message.projId} по методу завершилась исключением");
                return false;
            }
        }

        private bool Succeeded<T>(A4SCalcMessage message, Response<T> response)
        {
            if (response.IsSuccessful)
                return true;

            EventsLogger.Warning(this, $"Обработка хроматограммы {message.id} проекта {message.projId} по методу прошла неудачно: {RequestLog.Describe(response)}");
            
            return false;
        }

        /// <summary>
        /// Обработанные по методу хроматограммы по проекту и идентификатору хроматограммы, поэтому сообщения,
        /// которые пришли в течение ProcessedTimeout по одной хроматограмме, обрабатываются по методу один раз.
        /// </summary>
        private readonly Dictionary<string, DateTime> _processed = new();

        private void ForgetExpired()
        {
            var now = DateTime.UtcNow;

            // Keys are copied into an array first because the dictionary cannot be changed while
            // it is being enumerated. An entry is dropped once it is at least 2 minutes old.
            foreach (var item in _processed.Where(p => now - p.Value >= ProcessedTimeout).Select(p => p.Key).ToArray())
                _processed.Remove(item);
        }

        private void Reload(IEnumerable<string> projects)
        {
            foreach (var project in projects)
            {
                try
                {
                    // Blocks on the fetch; Fetch returns null instead of throwing for HTTP and
                    // network failures, which keeps the old results.
                    var raw = Fetch(project).Result;

                    if (raw == null)
                        continue;

                    // An unchanged body leaves results untouched and notifies no one.
                    if (_raw.TryGetValue(project, out var previous) && previous == raw)
                        continue;

                    // The raw text is stored before the parsed array; both are replaced even when
                    // parsing yields an empty array.
                    _raw[project] = raw;
                    _results[project] = Parse(raw);

                    RaiseResultUpdated(project);
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e,
                        "{1D4B9A07-3C5E-4A18-9E62-8F0C7B5D2A91}");
                }
            }
        }

        /// <summary>
        /// Каждый подписчик вызывается со своей защитой: исключение первого не должно сорвать уведомления
        /// остальных и остановить цикл перезагрузки результатов вместе с ним.
        /// Подписчики отвечают за свой собственный переход в поток обработки интерфейса.
        /// </summary>
        private void RaiseResultUpdated(string project)
        {
            // The invocation list is taken once, so subscribers added or removed during
            // notification do not affect this pass.
            var subscribers = ResultUpdated?.GetInvocationList();

            if (subscribers == null)
                return;

            foreach (Action<string> subscriber in subscribers)
            {
                try
                {
                    subscriber(project);
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e,
                        "{F27A9C05-6B13-4D8E-B4C1-93E0D57A2B68} Подписчик ResultUpdated проекта " + project);
                }
            }
        }

        /// <summary>
        /// Адрес сокета сообщений о расчётах.
        /// Берётся из msg_url (или адреса по умолчанию) с заменой pnl на calc и схемы http(s) на ws(s).
        /// </summary>
        public static string CalcUrl
        {
            get
            {
                var address = CommandLine.msg_url;

                if (string.IsNullOrEmpty(address))
                    address = DefaultMsgUrl;

                if (!Uri.TryCreate(address.Replace("pnl", "calc"), UriKind.Absolute, out var uri))
                    return null;

                var builder = new UriBuilder(uri);

                if (builder.Scheme == Uri.UriSchemeHttp)
                    builder.Scheme = "ws";
                else if (builder.Scheme == Uri.UriSchemeHttps)
                    builder.Scheme = "wss";

                return builder.Uri.ToString();
            }
        }

        private readonly A4CalcClient _calcClient;
        private readonly DBClientWrapper _dbClient;
        private readonly CalcListener _calcListener;

        /// <summary>
        /// Report id sent for processing by method to both the database client and the calculation
        /// client.
        /// </summary>
        private const int MethodReportId = -55555;

        private A4CalcClient CreateCalcClient()
        {
            var url = ChromatogramUploader.ReportUrl;

            if (string.IsNullOrEmpty(url))
            {
                EventsLogger.Info(this, "Результаты измерений не будут обновляться по расчётам: не задан report_url в командной строке панели");
                return null;
            }

            try
            {
                var client = new A4CalcClient();
                client.SetSetupHeaders(AuthClientWrappers.Instance[ChromatogramUploader.AuthUrl].FillHeaders);
                client.SetupUrl(url);

                return client;
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, $"{{3A8E51C2-96D4-4F07-B2E3-7C1D05A9F846}} Клиент обработки по методу не создан");
                return null;
            }
        }

        private DBClientWrapper CreateDbClient()
        {
            var url = ReportUrl;

            if (string.IsNullOrEmpty(url))
                return null;

            try
            {
                return new DBClientWrapper(url);
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, $"{{C46F2D93-0B7A-4E85-A1D6-58E9B3F02C74}} Клиент базы для обработки по методу не создан");
                return null;
            }
        }

        /// <summary>
        /// Сокет сообщений о расчётах: сообщения по просматриваемым проектам, кроме отчётных, ставятся в очередь обработки по методу,
        /// а подключение сокета вызывает перезагрузку результатов.
        /// </summary>
        private CalcListener CreateCalcListener()
        {
            var address = CalcUrl;

            if (address == null)
            {
                EventsLogger.Info(this, "Результаты измерений не будут обновляться: не удалось получить адрес сервера сообщений из msg_url");
                return null;
            }

            try
            {
                var listener = new CalcListener(address);

                listener.CalcExecuted += message =>
                {
                    // Report messages are skipped so the results of a report do not trigger
                    // processing again.
                    if (message.report == true)
                        return;

                    // Only watched projects are queued; messages for other projects are dropped
                    // here.
                    if (string.IsNullOrEmpty(message.projId) || !_watched.ContainsKey(message.projId))
                        return;

                    _calcs.Enqueue(message);
                    _wake.Set();
                };
                
                // Every connect, reconnect included, reloads all watched projects, because
                // messages sent while the socket was down are lost.
                listener.Connected += RequestReload;

                return listener;
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, $"{{8D1B7E40-2F69-4C3A-95E8-B0A4C6172D5F}} Сокет сообщений о расчётах {address} не создан");
                return null;
            }
        }

        /// <summary>
        /// Перезагрузка не по конкретному сообщению: после (пере)подключения сообщения могли пропасть.
        /// Сбрасывается из цикла через Interlocked, поэтому сигнал из обратного вызова сокета не теряется между проверками флага.
        /// </summary>
        private void RequestReload()
        {
            Interlocked.Exchange(ref _reloadRequested, 1);
            _wake.Set();
        }
        
        private ReportDataManager()
        {
            // Clients are created before the thread starts, since the loop reads them without
            // synchronisation.
            _calcClient = CreateCalcClient();
            _dbClient = CreateDbClient();
            
            PanelThreadHelper.StartThread(Refresh, nameof(ReportDataManager), true);
            
            // The listener is created after the refresh thread starts, so a message or connect
            // arriving at once is picked up by a loop that is already running.
            _calcListener = CreateCalcListener();
        }

        /// <summary>
        /// Чтение report/store?project из A4-REPORT.
        /// </summary>
        private static async Task<string> Fetch(string project)
        {
            if (string.IsNullOrEmpty(project))
                return null;

            var reportUrl = ReportUrl;

            if (string.IsNullOrEmpty(reportUrl))
            {
                EventsLogger.Info(typeof(ReportDataManager), "Результаты измерений недоступны: не задан ни report_url, ни db_url в командной строке панели");
                return null;
            }

            // The project is escaped, so names with spaces, '&' or '=' stay one query value.
            var requestUrl = reportUrl + "/report/store?project=" + Uri.EscapeDataString(project);

            try
            {
                using var response = await Http.GetAsync(requestUrl);

                if (!response.IsSuccessStatusCode)
                {
                    // The error body is read only to log it alongside the status.
                    var error = await response.Content.ReadAsStringAsync();

                    EventsLogger.Warning(typeof(ReportDataManager),
                        $"Результаты измерений проекта {project} не получены: {RequestLog.Describe("GET " + requestUrl, (int)response.StatusCode, response.ReasonPhrase, error)}");
                    
                    return null;
                }

                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                EventsLogger.Error(typeof(ReportDataManager), e, $"{{7B2F6C10-5D84-4E3A-B1C9-04E7A8D63F52}} Результаты измерений проекта {project} не получены: GET {requestUrl}");
                return null;
            }
        }

        /// <summary>
        /// Разбор JSON результатов; пустой или некорректный ответ даёт пустой массив.
        /// </summary>
        private static ExportData[] Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return Array.Empty<ExportData>();

            try
            {
                // The literal "null" deserialises to null and also gives an empty array, so
                // callers never receive null from Parse.
                return JsonSerializer.Deserialize<ExportData[]>(json) ?? Array.Empty<ExportData>();
            }
            catch
            {
                return Array.Empty<ExportData>();
            }
        }

        public object GetValue(string project, string path, int occurrence = 1)
        {
            return FindValue(this[project], path, occurrence);
        }

        /// <summary>
        /// Значение показателя, только если совпало условие фильтра.
        /// </summary>
        public bool TryGetValue(string project, string path, int occurrence, string filterPath, string filterValue, out object value)
        {
            var results = this[project];

            value = null;

            if (!FilterMatches(results, filterPath, filterValue, occurrence))
                return false;

            value = FindValue(results, path, occurrence);

            return true;
        }

        /// <summary>
        /// Совпадает ли значение по пути фильтра с ожидаемым; без пути фильтра условие считается выполненным.
        /// Если по пути найдено одно значение, сравнивается оно, иначе значение с номером occurrence.
        /// </summary>
        public static bool FilterMatches(ExportData[] results, string filterPath, string filterValue, int occurrence = 1)
        {
            if (string.IsNullOrEmpty(filterPath))
                return true;

            var found = FindParams(results, filterPath);

            if (found.Length == 0)
                return false;

            // A single match is always used whatever occurrence is; with several, occurrence picks
            // one, and values below 1 mean the first.
            var index = found.Length == 1 ? 0 : Math.Max(occurrence, 1) - 1;

            if (index >= found.Length)
                return false;

            return SameValue(Display(ToValue(found[index].Value)), filterValue);
        }

        /// <summary>
        /// Сравнение без учёта регистра и с приведением булевых к "1"/"0". Числа сравниваются по значению:
        /// "0.5" и "0.50", "0" и "0.0" равны; в ожидаемом значении допускается запятая.
        /// </summary>
        private static bool SameValue(string actual, string expected)
        {
            var a = FlagAsNumber(actual?.Trim() ?? string.Empty);
            var b = FlagAsNumber(expected?.Trim() ?? string.Empty);

            // Only the expected value may use a decimal comma; actual values come from Display in
            // invariant form. "1,5" equals 1.5.
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var left)
                && double.TryParse(b.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var right))
            {
                // Numeric equality: "0.50" and "0.5" match, and "true" against "1" matches after
                // FlagAsNumber.
                return left.Equals(right);
            }

            return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// "true"/"false" приводятся к "1"/"0".
        /// </summary>
        private static string FlagAsNumber(string text)
        {
            return bool.TryParse(text, out var flag) ? Display(flag) : text;
        }

        public async Task<ExportData[]> Load(string project)
        {
            return Parse(await Fetch(project));
        }

        /// <summary>
        /// Отбрасывает суффикс «@номер» хроматограммы.
        /// </summary>
        public static string StripChromatogramNumber(string id)
        {
            if (string.IsNullOrEmpty(id))
                return id;

            var at = id.LastIndexOf('@');

            // An '@' at position 0 or at the end, e.g. "@" or "abc@", leaves the id unchanged.
            if (at <= 0 || at == id.Length - 1)
                return id;

            for (var i = at + 1; i < id.Length; i++)
            {
                if (!char.IsDigit(id[i]))
                    return id;
            }

            // "A@12" gives "A"; "A@1x" stays as it is because the suffix is not all digits.
            return id.Substring(0, at);
        }

        /// <summary>
        /// Имя параметра без номера хроматограммы; имена вида «@число» считаются пустыми.
        /// </summary>
        public static string StripParamName(string name)
        {
            var stripped = StripChromatogramNumber(name);

            if (string.IsNullOrEmpty(stripped))
                return stripped;

            // A name like "@@7" passes StripChromatogramNumber unchanged, since '@' sits at index
            // 1; trimming then shows only digits, so it counts as unnamed.
            var trimmed = stripped.TrimStart('@');

            if (trimmed.Length > 0 && trimmed.All(char.IsDigit))
                return string.Empty;

            return stripped;
        }

        /// <summary>
        /// Значение параметра по пути; occurrence — номер совпадения, начиная с 1.
        /// </summary>
        public static object FindValue(ExportData[] results, string path, int occurrence = 1)
        {
            var found = FindParams(results, path);

            var index = Math.Max(occurrence, 1) - 1;

            if (index >= found.Length)
                return null;

            return ToValue(found[index].Value);
        }

        /// <summary>
        /// Параметры по пути «синдром \0 таблица \0 [имя \0] ключ»; номера хроматограмм в сравнении не учитываются.
        /// </summary>
        private static ExportParam[] FindParams(ExportData[] results, string path)
        {
            if (results == null || string.IsNullOrEmpty(path))
                return Array.Empty<ExportParam>();

            // Path segments are stripped the same way as the data, so a path saved with
            // chromatogram numbers still matches.
            var segments = path.Split(PathSplitter).Select(StripChromatogramNumber).ToArray();

            if (segments.Length < 3)
                return Array.Empty<ExportParam>();

            // Only the first syndrome and first table that match are searched; further
            // chromatograms with the same ids are not reached here.
            var result = results.FirstOrDefault(r => StripChromatogramNumber(r?.Id) == segments[0]);
            var table = result?.Tables?.FirstOrDefault(t => StripChromatogramNumber(t?.Id) == segments[1]);

            if (table?.Params == null)
                return Array.Empty<ExportParam>();

            // A three-part path is allowed only for unnamed params, and a four-part path only for
            // params with that name; segments between the name and the last one are ignored.
            var name = segments.Length > 3 ? StripParamName(segments[2]) ?? string.Empty : string.Empty;
            var key = segments.Last();

            return table.Params.Where(p => p != null
                && StripChromatogramNumber(p.Key) == key
                && (StripParamName(p.Name) ?? string.Empty) == name).ToArray();
        }

        /// <summary>
        /// Обходит все ветки результата проекта: для каждого синдрома, таблицы и параметра получает путь вида
        /// «синдром \0 таблица \0 [имя параметра \0] ключ параметра». Если в ответе несколько хроматограмм одного проекта,
        /// совпадающие пути сводятся в один с несколькими значениями. Номера хроматограмм отбрасываются.
        /// </summary>
        public static ReportLeaf[] EnumerateLeaves(ExportData[] results)
        {
            var leaves = new List<ReportLeaf>();
            var index = new Dictionary<string, ReportLeaf>();

            foreach (var data in results ?? Array.Empty<ExportData>())
            {
                if (data == null)
                    continue;

                var syndromeId = StripChromatogramNumber(data.Id) ?? string.Empty;
                // An empty or missing display name falls back to the id.
                var syndromeName = StripChromatogramNumber(data.Name) is { Length: > 0 } n ? n : syndromeId;

                foreach (var table in data.Tables ?? Array.Empty<ExportTable>())
                {
                    if (table == null)
                        continue;

                    var tableId = StripChromatogramNumber(table.Id) ?? string.Empty;
                    var tableName = StripChromatogramNumber(table.Name) is { Length: > 0 } m ? m : tableId;

                    foreach (var param in table.Params ?? Array.Empty<ExportParam>())
                    {
                        if (param?.Key == null)
                            continue;

                        var key = StripChromatogramNumber(param.Key);
                        var name = StripParamName(param.Name);

                        var pathParts = string.IsNullOrEmpty(name)
                            ? new[] { syndromeId, tableId, key }
                            : new[] { syndromeId, tableId, name, key };

                        var nameParts = string.IsNullOrEmpty(name)
                            ? new[] { syndromeName, tableName, key }
                            : new[] { syndromeName, tableName, name, key };

                        var path = string.Join(PathSplitter, pathParts);
                        var value = Display(ToValue(param.Value));

                        // A repeated path, e.g. the same param from two chromatograms, adds a
                        // value to the existing leaf in order of appearance rather than creating a
                        // second leaf.
                        if (index.TryGetValue(path, out var existing))
                        {
                            existing.Values = existing.Values.Append(value).ToArray();
                        }
                        else
                        {
                            var leaf = new ReportLeaf
                            {
                                Path = path,
                                Name = string.Join(NameSplitter, nameParts),
                                Values = new[] { value },
                            };

                            index[path] = leaf;
                            leaves.Add(leaf);
                        }
                    }
                }
            }

            return leaves.ToArray();
        }

        private static object ToValue(JsonElement? element)
        {
            if (!element.HasValue)
                return null;

            switch (element.Value.ValueKind)
            {
                case JsonValueKind.Number:
                    // Numbers that don't fit a double come back as null.
                    return element.Value.TryGetDouble(out var numeric) ? numeric : null;
                case JsonValueKind.String:
                    return element.Value.GetString();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static string Display(object value)
        {
            return value switch
            {
                null => null,
                double number => number.ToString(CultureInfo.InvariantCulture),
                bool flag => flag ? "1" : "0",
                _ => value.ToString(),
            };
        }

        private static string Authority(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.GetLeftPart(UriPartial.Authority) : null;
        }
    }

    /// <summary>
    /// Один параметр результата проекта вместе с путём, по которому он лежит.
    /// Если запрос вернул несколько хроматограмм одного проекта, одному пути может соответствовать несколько значений.
    /// </summary>
    public class ReportLeaf
    {
        public string Path { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Все значения по пути — по одному на каждую хроматограмму проекта, где этот параметр есть.
        /// </summary>
        public string[] Values { get; set; } = Array.Empty<string>();

        /// <summary>
        /// First value only; null when the leaf has none.
        /// </summary>
        public string Value => Values.Length > 0 ? Values[0] : null;
    }
}
