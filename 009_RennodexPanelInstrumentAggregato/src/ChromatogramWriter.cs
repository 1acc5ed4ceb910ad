/*
 * Records one chromatogram on the analysis server while a run is in progress. On construction it
 * builds the injection description from the sample info, the instruments and the active
 * aggregator's configuration. It wraps that description in a locally saved ChromatogramWrapper and
 * creates a named system mutex for it. It then collects the active session channels and opens read
 * streams over each channel's Y and X sample files. Start queues a pool work item that registers
 * the chromatogram on the server and then starts a thread that, every three seconds, sends new
 * samples, resends the injection if it changed and posts progress messages. Dispose stops that
 * loop, closes the files and saves the final local state, with _trouble, Wrapper and
 * _channelBundles shared between all these paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Analytic4.DBClient;
using Analytic4.Model;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.MsdQ3;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    /// <summary>
    /// Класс для сохранения хроматограмм в асинхронном режиме в формате A4 с использованием сервиса A4S
    /// </summary>
    public class ChromatogramWriter : IDisposable
    {
        // ссылки на поток, который обновляет информацию на сервере
        private Thread? _updateThread;
        // Сессионные каналы хромтаограммы (собираются из параметров инструмента)
        private SessionChannels? _sessionChannels;
        // активные сессионные каналы
        private SessionChannel[]? _activeSessionChannels;
        // описание хромтаограммы
        internal ChromatogramWrapper? Wrapper;
        // Параметры инструментов
        private readonly IEnumerable<Param> _params;
        // Пересылка сообщения с информацией о создании хроматограммы
        private bool _createMessagePosted;
        // Признак проблем при работе с сервером
        private bool _trouble;
        // Что-то вроде блокировки хроматограммы
        private Mutex? _mutex;

        // сессия, в которой создаётся хроматограмма
        private readonly AggregatorSession _session;

        // пакет анализа
        private readonly IAnalysisPackage? _package;

        // клиент сервера хроматограмм
        internal readonly DBClientWrapper _client;

        /// <summary>
        /// Начальный канал
        /// </summary>
        private readonly StartChannel _startChannel;
        /// <summary>
        /// Информация об испытании
        /// </summary>
        private readonly IAnalysisSampleInfo? _sampleInfo;
        /// <summary>
        /// Время анализа пробы
        /// </summary>
        private readonly double _analysisTime;
        /// <summary>
        /// Проект
        /// </summary>
        public string Project { get; }
        /// <summary>
        /// Идентификатор хроматограммы на сервере (-1, если она ещё не создана)
        /// </summary>
        public int Chromatogram => Wrapper?.Chromatogram?.id ?? -1;
        /// <summary>
        /// Инструменты испытания
        /// </summary>
        private readonly IEnumerable<KeyValuePair<InstrumentInfo, IInstrument>> _instruments;
        /// <summary>
        /// One bundle per recorded channel, each pairing the session channel, its A4 description
        /// and read streams over its Y and X sample files; AddChannel appends here and the update
        /// loop reads from here.
        /// </summary>
        private readonly List<ChannelBundle> _channelBundles = new();

        /// <summary>
        /// Признак активности потока обновления
        /// </summary>
        private bool _work = true;

        // Синхронизация создания хроматограммы на сервере
        private readonly object _createChromatogramSync = new();
        // Синхронизация изменения и отправки информации о хроматограмме
        private readonly object _injectionSync = new();
        // Хроматограмма создаётся на сервере
        private bool _chromatogramCreating;
        // Запись запущена
        private bool _isRecording;

        /// <summary>
        /// Отправляет результат опроса инструментов на сервер
        /// </summary>
        /// <param name="params">Параметры инструментов</param>
        /// <param name="session">Сессия аналитика</param>
        /// <param name="package">Задание на анализ</param>
        /// <param name="startChannel">Начальный канал</param>
        /// <param name="instruments">Инструменты, подключённые к хроматографу</param>
        public ChromatogramWriter(IEnumerable<Param> @params, AggregatorSession session, IAnalysisPackage? package, StartChannel startChannel, IEnumerable<KeyValuePair<InstrumentInfo, IInstrument>> instruments)
        {
            // The constructor does all local setup; the server is not touched until Start is
            // called.
            EventsLogger.Debug(this, "Создаю ChromatogramWriter+");
            // The sample info's project wins when a package with sample info is given; otherwise
            // the session's project is used.
            Project = package?.SampleInfo == null ? session.Project : package.SampleInfo.Project;
            _params = @params;
            _session = session;
            _package = package;
            _startChannel = startChannel;
            _sampleInfo = package?.SampleInfo;
            _analysisTime = startChannel.AnalysisTime;
            _instruments = instruments;
            // Every instrument is subscribed to OnDataCorrupted so that a disconnect marks this
            // chromatogram as rejected; Dispose undoes this with UnSubscribeInstrument.
            _instruments.ProcessAll(SubscribeInstrument);
            _client = new DBClientWrapper(ChromatogramUploader.DBUrl);
            // If building the chromatogram throws before the wrapper is assigned, Wrapper stays
            // null and Start later does nothing; the error is logged and _trouble is set.
            CreateChromatogram(Project, _sampleInfo);
        }

        /// <summary>
        /// Создаёт мьютекс для выбранной хроматограммы
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private static Mutex CreateChromatogramMutex(string id) => new(false, "Global\\" + id);

        /// <summary>
        /// Проверяет, создана ли хроматограмма с именем id
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool CheckInRecord(string path)
        {
            // Only the last path segment is used, so a directory path ending in the wrapper id
            // matches the mutex that CreateChromatogramMutex created for it.
            string id = Path.GetFileName(path);
            try
            {
                // The mutex is created not owned and serves only as a named marker, so its
                // existence alone means a writer still has the chromatogram open.
                if (!Mutex.TryOpenExisting("Global\\" + id, out var r)) return false;
                // The handle opened for the check is released at once, so the check itself does
                // not keep the name alive.
                r.Dispose();
                return true;
            }
            catch (Exception)
            {
                // Any failure to open, such as lacking rights to an existing mutex, is counted as
                // "still recording".
                return true;
            }
        }

        /// <summary>
        /// Запускает поток сохранения хроматографической информации
        /// </summary>
        public void Start()
        {
            // With SCHEDULER_FREE set, no server work is started and _isRecording stays false.
            if (EnvironmentVariables.SCHEDULER_FREE) return;
            if (Wrapper == null) return;
            // Server registration runs on a pool thread so Start returns immediately; the update
            // thread is only started after that first creation attempt has returned.
            PanelThreadHelper.QueueUserWorkItem(() =>
                {
                    CreateChromatogramOnServer(Project, Wrapper!);
                    _updateThread = PanelThreadHelper.StartThread(UpdateChannels, "UpdateChannels");
                }
            );
            EventsLogger.Debug(this, "ChromatogramWriter Создан-");
            // This flag is set as soon as the work is queued, before the server has answered.
            _isRecording = true;
        }
        /// <summary>
        /// Raised from the update thread on every pass once the server has assigned an id, with the
        /// project and that id.
        /// </summary>
        public event Action<ChromatogramWriter, string, int>? OnServerUpdate;

        /// <summary>
        /// Частота отправки проб в сервер сбора данных.
        /// </summary>
        private const int UpdateInterval = 3000;
        /// <summary>
        /// Поток, отправляющий пробы в сервер сбора данных.
        /// </summary>
        private async void UpdateChannels()
        {

            // The loop ends only when Dispose clears _work; because each pass ends with a 3000 ms
            // sleep, it can take up to that long to notice.
            while (_work)
            {
                try
                {
                    // Создаём хроматограмму на сервере
                    if (!Wrapper!.Chromatogram.id.HasValue && Wrapper.Chromatogram != null)
                        CreateChromatogramOnServer(Project, Wrapper);
                    // ожидаем установления соединения
                    if (!Wrapper.Chromatogram.id.HasValue)
                    {
                        // Until the server returns an id, each pass only retries creation and
                        // waits, so samples pile up in the files and are sent later from their
                        // stored positions.
                        Thread.Sleep(UpdateInterval);
                        continue;
                    }

                    // The rest of the pass runs only when the chromatogram has a server id.
                    OnServerUpdate?.Invoke(this, Project, Chromatogram);

                    // отсылает новые данные по каналам
                    if (Wrapper.Chromatogram.id.HasValue && _channelBundles.Count > 0)
                        UpdateChannels(_channelBundles);

                    // The injection is checked on every pass, even when no channel data was sent.
                    UpdateInjectionIfChanged();
                    //  Отправляем сообщения обновления информации о хроматографе
                    if (!_createMessagePosted)
                    {
                        // The first pass with a server id announces the creation once; every later
                        // pass sends a Tik carrying the total analysis time and the elapsed stage
                        // minutes.
                        EventsLogger.Debug(this, "Inform CreateChromatogramOnServer!!!");
                        CommonMsg.SendRecMessage(new PanelRec
                            {
                                packId = Wrapper.Metadata.Pack.Id,
                                projId = Project,
                                injId = Wrapper.Chromatogram.id,
                                operation = PanelOperation.CreateChromatogramOnServer
                            }
                        );
                        // The flag is set only after the send returned, so a throwing send is
                        // repeated as a creation message on the next pass.
                        _createMessagePosted = true;
                    }
                    else
                    {
                        CommonMsg.SendRecMessage(new PanelRec
                        {
                            packId = Wrapper.Metadata.Pack.Id,
                            projId = Project,
                            injId = Wrapper.Chromatogram.id,
                            operation = PanelOperation.Tik,
                            total = _analysisTime,
                            time = _startChannel.Time.TotalMinutes
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Errors never stop the loop; they are logged and set _trouble, which Dispose
                    // writes into the metadata as ServerTroublesHappens.
                    _trouble = true;
                    EventsLogger.Error(this, ex, "{9C9A5EE1-E3B1-436F-8924-1AB793291F5D}");
                }

                Thread.Sleep(UpdateInterval);
            }
        }

        // Снимок последней успешно отправленной на сервер хроматограммы (сериализованной в JSON),
        // чтобы не отправлять лишние запросы, если информация о хроматограмме не менялась.
        private string? _lastInjectionSnapshot;

        /// <summary>
        /// Отправляет информацию о хроматограмме на сервер <b>только</b> если она изменилась
        /// с момента последней успешной отправки (или если это первая отправка).
        /// Сравнивает текущее состояние хроматограммы со снимком из
        /// <see cref="_lastInjectionSnapshot"/> и обновляет его только после успешного ответа сервера.
        /// </summary>
        private void UpdateInjectionIfChanged()
        {
            // This lock is shared with InstrumentDataCorrupted, so the passport cannot be cleared
            // here while that handler is editing it.
            lock (_injectionSync)
            {
                // The passport is taken out for both the snapshot and the send, so changes to
                // passport fields alone never trigger a resend from this method.
                var savedPassport = Wrapper!.Chromatogram.passport;
                // Не отправляем passport вместе с инъекцией
                Wrapper.Chromatogram.passport = null;
                try
                {
                    var snapshot = Serializer.JsonSerializeToString(Wrapper.Chromatogram);
                    // The finally block still restores the passport on this early return.
                    if (snapshot == _lastInjectionSnapshot)
                        return;

                    EventsLogger.Warning(this, "UpdateInjection");
                    // The call blocks on .Result; if it throws, the old snapshot is kept and the
                    // next pass tries again.
                    ResponseProcessor.Process(_client.UpdateInjection(Project, Wrapper.Chromatogram).Result, true);
                    // The snapshot is only updated once the send has returned.
                    _lastInjectionSnapshot = snapshot;
                }
                finally
                {
                    // The passport is restored whether the method returned early, sent
                    // successfully or threw.
                    Wrapper.Chromatogram.passport = savedPassport;
                }
            }
        }

        /// <summary>
        /// Обновляет каналы хроматограммы на сервере
        /// </summary>
        /// <param name="channels">Список каналов</param>
        private void UpdateChannels(IList<ChannelBundle> channels)
        {
            // Reading each bundle moves its streams to the end of file, so on success the next
            // pass reads only the samples written since; a bundle that fails to prepare yields a
            // null entry.
            var chs = channels.Select(PrepareChannelSamples).ToArray();
            // All channels go to the server in one bundle request, which blocks until it is
            // answered.
            var result = _client.UpdateSamplesBundle(Project, Wrapper!.Chromatogram.id!.Value, chs).Result;
            // On failure the server may return, in the SkpBundleY and SkpBundleX headers,
            // semicolon-separated sample counts that it holds, one per channel in request order.
            if (result.HasException)
            {
                EventsLogger.Error(this, new Exception("Update channels bundle ERROR!"), result.WebException!.Message);
                // Without the Y header, the error is only recorded as trouble and the stream
                // positions are left where the read put them.
                if (!(result.ResponceHeaders?.TryGetValue("SkpBundleY", out var strSkpBundleY) ?? false))
                {
                    _trouble = true;
                    return;
                }

                if (!(result.ResponceHeaders?.TryGetValue("SkpBundleX", out var strSkpBundleX) ?? false))
                {
                    _trouble = true;
                    return;
                }

                // Empty header values end handling without marking trouble.
                if (string.IsNullOrEmpty(strSkpBundleY) || string.IsNullOrEmpty(strSkpBundleX)) return;

                // int.Parse throws on a non-numeric item, and the exception reaches the update
                // loop's catch.
                var skpBundleY = strSkpBundleY.Split(";").Select(s => int.Parse(s)).ToArray();
                var skpBundleX = strSkpBundleX.Split(";").Select(s => int.Parse(s)).ToArray();
                EventsLogger.Debug(this, $"SkpX={string.Join(";", skpBundleX)}; SkpY={string.Join(";", skpBundleY)}");
                for (int i = 0; i < channels.Count; i++)
                {
                    var chb = channels[i];
                    // Positions are byte offsets and each sample takes 8 bytes, so a count becomes
                    // count × 8, and negatives are clamped to 0. Example: SkpBundleY "120;0" sets
                    // channel 0's Y position to 960 and channel 1's to 0, so the next pass resends
                    // from sample 120 and from the start.
                    long correctedFilePositionX = Math.Max(skpBundleX[i] * 8, 0);
                    long correctedFilePositionY = Math.Max(skpBundleY[i] * 8, 0);
                    EventsLogger.Debug(this, $"Channel {chb.Channel.Channel.name} Change X position {chb.FileX.Position} --> {correctedFilePositionX}");
                    EventsLogger.Debug(this, $"Channel {chb.Channel.Channel.name} Change Y position {chb.FileY.Position} --> {correctedFilePositionY}");
                    chb.FileX.Position = correctedFilePositionX;
                    chb.FileY.Position = correctedFilePositionY;
                }
            }
        }

        /// <summary>
        /// Builds one channel's payload from the samples written since the last read and, on first
        /// use, creates the channel's Y and X sample arrays on the server.
        /// </summary>
        private DBV2ChannelSamples? PrepareChannelSamples(ChannelBundle channel)
        {
            // The bundle itself is the lock, so one channel is never prepared twice at once.
            lock (channel)
            {

                // The positions are captured before reading, because reading moves the streams to
                // the end of file; the captured offsets tell the server where this batch starts.
                var correctedFilePositionY = channel.FileY.Position;
                var correctedFilePositionX = channel.FileX.Position;
                var arY = CorrectDoubles(ReadDataFromFile(channel.FileY, (int)channel.FileY.Position));
                var arX = CorrectDoubles(ReadDataFromFile(channel.FileX, (int)channel.FileX.Position));

                // skp is the index of the first sample in the batch. Example: a Y position of 800
                // bytes gives skp = 100.
                var dbChanel = new DBV2ChannelSamples
                {
                    skp = (int)(correctedFilePositionY / 8),
                    skpX = channel.Channel.Channel.samples_info.extra.haveXValues ? (int)(correctedFilePositionX / 8) : null,
                    id = channel.Channel.Channel.id,
                    arX = channel.Channel.Channel.samples_info.extra.haveXValues ? arX : null,
                    arY = arY,
                };
                // Non-MSD channels report the measured actual frequency, while MSD channels report
                // their configured frequency.
                if (channel.Channel.Channel.info.detector.name != "MSD")
                    channel.Channel.Channel.samples_info.frequency = channel.SessionChannel.Info.ActualFrequency;
                else
                    channel.Channel.Channel.samples_info.frequency = channel.SessionChannel.Info.Frequency;
                var m = channel.SessionChannel.Info as MsdChannelInfo;
                // haveXValues is recomputed after the payload above was built, so the X decision
                // for this batch uses the value left by the previous call or by ToA4Channel on the
                // first call.
                channel.Channel.Channel.samples_info.extra.haveXValues = m is { IsFrequencyFloat: true };
                // MSD channels carry their scan ids; other channels get an empty array.
                channel.Channel.Channel.samples_info.extra.msdScanIds = m != null ? m.ScanIds.Cast<int>().ToArray() : [];

                try
                {
                    // Channels without an id are sent in the bundle but are neither created on the
                    // server nor counted.
                    if (channel.Channel.Channel.id != null)
                    {
                        if (!channel.YCreatedOnServer)
                        {
                            // Sending an empty Y array creates the channel on the server; this
                            // happens once per bundle and is guarded by YCreatedOnServer.
                            var result = _client.SendSamples(Project, Wrapper!.Chromatogram.id!.Value, channel.Channel.Channel.id, [], SamplesType.y).Result;
                            ResponseProcessor.Process(result, true);
                            if (result.HasException)
                            {
                                // A failed creation makes this channel's entry null in the bundle
                                // request, and the next call tries the creation again.
                                _trouble = true;
                                return null;
                            }
                            EventsLogger.Debug(this, "Channel " + channel.Channel.Channel.id + " Created");
                            channel.YCreatedOnServer = true;
                        }

                        // CountY and CountX add up the samples handed to the server per channel.
                        channel.CountY += arY.Length;

                        if (channel.Channel.Channel.samples_info.extra.haveXValues)
                        {
                            if (!channel.XCreatedOnServer)
                            {
                                var result = _client.SendSamples(Project, Wrapper!.Chromatogram.id!.Value, channel.Channel.Channel.id, [], SamplesType.x).Result;
                                if (ResponseProcessor.Process(result, true).HasException)
                                {
                                    _trouble = true;
                                    return null;
                                }
                                channel.XCreatedOnServer = true;
                            }
                            channel.CountX += arX.Length;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _trouble = true;
                    EventsLogger.Error(this, ex, "{11B364E0-062F-4361-8C90-8241AF5DDDD5}");
                }
                // The payload is returned even when creation threw, with the error recorded as
                // trouble.
                return dbChanel;
            }
        }

        /// <summary>
        ///     Заменяет неверные элементы массива.
        ///     Из-за ошибок округления при работе с зашкальными значениями могут получаться неверные числа.
        /// </summary>
        /// <param name="source">Массив с информацией, выводимой на график хроматограммы</param>
        /// <returns></returns>
        private static double[] CorrectDoubles(double[] source)
        {
            // The array is changed in place and the same instance is returned.
            for (var index = 0; index < source.Length; index++)
            {
                var value = source[index];
                // NaN becomes 0 and positive infinity becomes double.MaxValue, so the values can
                // be serialised and plotted.
                if (double.IsNaN(value)) source[index] = 0;

                if (double.IsPositiveInfinity(value)) source[index] = double.MaxValue;

                if (double.IsNegativeInfinity(value)) source[index] = double.MaxValue;
            }

            return source;
        }

        /// <summary>
        /// Читает данные из файла
        /// </summary>
        /// <param name="stream">поток данных - файл</param>
        /// <param name="offset">смещение в потоке для чтения данных</param>
        /// <returns></returns>
        private double[] ReadDataFromFile(FileStream stream, int offset)
        {
            // Reading starts at the given byte offset and runs until the position reaches the file
            // length, leaving the stream at the end of the data read.
            stream.Position = offset;
            var list = new List<double>();
            while (stream.Position < stream.Length)
                list.Add(Helper.ReadDouble(stream));

            return list.ToArray();
        }

        /// <summary>
        /// Получает массив данных из массива байтов
        /// </summary>
        /// <param name="source">Массив байт</param>
        /// <returns></returns>
        private double[] GetData(byte[] source)
        {
            // Every 8 bytes are turned into one double in the machine's byte order; BitConverter
            // throws if the last group has fewer than 8 bytes.
            var result = new List<double>();
            for (var i = 0; i < source.Length; i += 8) result.Add(BitConverter.ToDouble(source, i));
            return result.ToArray();
        }

        /// <summary>
        /// Создаёт пустую хроматограмму
        /// </summary>
        /// <param name="project">Проект</param>
        /// <param name="sampleInfo">Информация об испытании</param>
        public void CreateChromatogram(string project, IAnalysisSampleInfo? sampleInfo)
        {
            try
            {
                // The injection starts with recording = true, which Dispose turns to false.
                var injection = sampleInfo.ToChromatogram(new A4InjectionData
                {
                    recording = true,
                });
                injection.passport.analyst = A4UserHelper.GetUserName(AuthClientWrapper.User);
                injection.date = DBClientWrapper.ToA4TimeStamp(PrecisionTimeHelper.Now);
                // Ambient pressure and temperature come from the first instrument that implements
                // IEnvironmentSupport, and stay null if none does.
                injection.panel_info = new A4PanelInfo
                {
                    environment = new A4Environment
                    {
                        ambient_pressure = _instruments.Select(i => i.Value).OfType<IEnvironmentSupport>().FirstOrDefault()?.EnvironmentPressure,
                        ambient_temperature = _instruments.Select(i => i.Value).OfType<IEnvironmentSupport>().FirstOrDefault()?.EnvironmentTemperature
                    },
                    mode = ModeHelper.GetModeText(_instruments, sampleInfo!.InstrumentMethod)
                };
                FillColumn(injection);
                var aggregator = AggregatorManager.Instance.ActiveAggregator;
                // The instrument method name is placed first in the extended mode list; without an
                // active aggregator the list holds only this item.
                var methodFileName = new A4ModeConfigItem() { type = "InstrumentMethod", key = "InstrumentMethod", args = [sampleInfo.InstrumentMethod ?? ""] };
                var modeConfigEx = aggregator?.GetModeConfigEx(_package, ParamCategory.Installed | ParamCategory.Analysis) ?? new A4ModeConfig() { items = [] };
                modeConfigEx.items = [methodFileName, ..modeConfigEx.items];
                injection.panel_info.modeEx = modeConfigEx;
                injection.panel_info.config = "Coming soon...";
                injection.panel_info.configEx = aggregator?.GetModeConfigEx(_package, ParamCategory.RandomParam);
                injection.panel_info.msdEx = aggregator?.GetMsdModeEx();
                injection.panel_info.instruments = GetInstrumentInfos();
                injection.panel_info.data = new A4PanelData
                {
                    server = CommandLine.anl_url,
                    host = LocalIpHelper.GetLocalIpFor(CommandLine.anl_url),
                    os = RuntimeInformation.OSDescription,
                    version = Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString() ?? "",
                    new_version = GlobalFlagsManager.Instance["ServerVersion"] as string,
                    log_url = GetLogUrl(sampleInfo.Passport.analysis_time ?? 0),
                    panel_url = GetPanelUrl()
                };
                // The method XML is stored UTF-8 encoded and compressed, or as an empty string
                // when there is none; CreateChromatogramOnServer uploads it later.
                var instrumentMethod = ZipHelper.Compress(Encoding.UTF8.GetBytes(InstrumentMethodStorage.GetMethodXml(aggregator, sampleInfo.InstrumentMethod) ?? ""));
                Wrapper = new ChromatogramWrapper { Chromatogram = injection, InstrumentMethod = instrumentMethod };
                // The mutex is named by the wrapper id and lives until Dispose, which is what
                // CheckInRecord looks for.
                _mutex = CreateChromatogramMutex(Wrapper.Id);
                Wrapper.Metadata.Project = project;
                Wrapper.Metadata.Pack.LocalId = sampleInfo.LocalPacketId;
                Wrapper.Metadata.Pack.Name = sampleInfo.LocalPacketName;
                Wrapper.Metadata.DataPackMethodId = sampleInfo.DataPackMethodId;
                // CollectionChanged is hooked so that channels appearing later in the run are also
                // recorded, through SessionChannelsCollectionChanged.
                _sessionChannels = new SessionChannels(_params, _session);
                _sessionChannels.CollectionChanged += SessionChannelsCollectionChanged;
                // A channel is active when its settings contain its id and it is either bound to
                // no start channel (a negative number) or to this start channel; because && binds
                // tighter than ||, SCHEDULER_FREE makes every channel active.
                _activeSessionChannels = _sessionChannels.OfType<SessionChannel>()
                    .Where(s => s.Settings?.Contains(s.Id) == true && (s.Info.Channel < 0 || s.Info.Channel == _startChannel.Number) 
                                || EnvironmentVariables.SCHEDULER_FREE).ToArray();
                // The array is reinterpreted through covariance, not copied.
                var channels = _activeSessionChannels as ISessionChannel[];
                AddChannel(channels);
                // The description with its channels is saved locally before any server contact.
                Wrapper.Save();
            }
            catch (Exception ex)
            {
                // A failure here leaves the chromatogram unsent, but it is logged and recorded as
                // trouble instead of failing the constructor.
                _trouble = true;
                EventsLogger.Error(this, ex, "Не удалось создать хроматограмму!");
            }
        }

        /// <summary>
        /// Заполняет описание колонок в паспорте хроматограммы
        /// </summary>
        /// <param name="chromatogram"></param>
        private void FillColumn(A4InjectionData chromatogram)
        {
            try
            {
                // Column text already present in the passport is kept; only an empty value is
                // filled from the instruments.
                if (!string.IsNullOrEmpty(chromatogram.passport.user_fields.column)) return;
                var columnText = _instruments.GetColumnText();
                chromatogram.passport.user_fields.column = columnText;
            }
            catch (Exception ex)
            {
                // Errors here are only logged and do not set _trouble.
                EventsLogger.Error(this, ex, "Не удалось получить описание колонок");
            }
        }

        /// <summary>
        /// Возвращает публичный URL на сервер панели
        /// </summary>
        /// <returns></returns>
        private static string GetPanelUrl()
        {
            try
            {
                // The URL reuses the scheme, host and port of the chromatogram server; a missing
                // active aggregator throws and the result becomes an empty string.
                var uri = new Uri(ChromatogramUploader.DBUrl);
                return $"{uri.Scheme}://{uri.Host}:{uri.Port}/p4/scheduler/analyses?profileId={AggregatorManager.Instance.ActiveAggregator!.Profile.Id}&panelMode=normal";
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(ChromatogramWriter), ex, "{26FFC102-DBA1-475F-85CE-D82C5EA1BA41}");
                return "";
            }
        }

        /// <summary>
        /// Возвращает публичный URL на журнал аналитика
        /// </summary>
        /// <param name="analysisTime">Время анализа пробы</param>
        /// <returns></returns>
        private static string GetLogUrl(double analysisTime)
        {
            try
            {
                var now = DateTime.Now;
                // The window runs from one minute before now to analysisTime plus one minute
                // after. Example: analysisTime 30 gives now − 1 min to now + 31 min.
                return GetLogUrl(now - TimeSpan.FromMinutes(1), now + TimeSpan.FromMinutes(analysisTime + 1), "p4c") ?? "";
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(ChromatogramWriter), ex, "{BDDFA790-2BAE-46EF-9C0D-322AA1FE827E}");
                return "";
            }
        }

        public static string? GetLogUrl(DateTime from, DateTime to, string app = "p4c", bool byProfile = true, string? anlUrl = null, string? host = null)
        {
            // Without an explicit URL the analytic server URL is used; if that is empty or not
            // absolute, null is returned.
            if (string.IsNullOrEmpty(anlUrl)) anlUrl = ChromatogramUploader.AnalyticUrl;
            if (string.IsNullOrEmpty(anlUrl) || !Uri.TryCreate(anlUrl, UriKind.Absolute, out var anlUrl_)) return null;
            // t1 and t2 are Unix milliseconds; the DateTimeOffset cast treats Local and
            // Unspecified times as local time.
            var logUrl = $"{anlUrl_.Scheme}://{anlUrl_.Host}:{anlUrl_.Port}/a4/log/main?l={app}&t1={((DateTimeOffset)from).ToUnixTimeMilliseconds()}&t2={((DateTimeOffset)to).ToUnixTimeMilliseconds()}";
            var profile = byProfile ? AggregatorManager.Instance.ActiveAggregator?.Profile : null;
            // Each filter is added as its own escaped "in" parameter, first the active profile as
            // Name_Id, then the host when given.
            if (profile != null) logUrl += "&in=" + Uri.EscapeDataString("profile=" + profile.Name + "_" + profile.Id);
            if (!string.IsNullOrEmpty(host)) logUrl += "&in=" + Uri.EscapeDataString("host=" + host);
            return logUrl;
        }
        /// <summary>
        /// Возвращает информацию об инструментах хроматографа
        /// </summary>
        /// <returns></returns>
        private A4Instrument[]? GetInstrumentInfos()
        {
            // The list comes from the active aggregator's instruments, not from the instruments
            // passed to the constructor, and is null when no aggregator is active.
            var aggregator = AggregatorManager.Instance.ActiveAggregator;
            if (aggregator == null) return null;
            return aggregator.Instruments.Select(i =>
            {
                var info = i.Key;
                return new A4Instrument
                {
                    id = info.Id,
                    connection = info.ConnectionParameters.ToString(),
                    is_active = info.IsActive,
                    plugin_id = info.PluginId,
                    serial_number = info.SerialNumber,
                    start_channel = info.StartChannel,
                    version = info.Version,
                };
            }).ToArray();
        }

        /// <summary>
        ///     Обрабатывает события добавления новых сигналов
        /// </summary>
        /// <param name="sender">Кто вызвал метод</param>
        /// <param name="e">Описание изменения списка</param>
        private void SessionChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are handled; channels removed from the collection stay in the
            // chromatogram.
            if (e.NewItems != null)
            {
                var channels = e.NewItems.OfType<ISessionChannel>().ToArray();
                AddChannel(channels);
                // The wrapper is saved again so the local copy includes the new channels.
                Wrapper!.Save();
            }
        }
        /// <summary>
        /// Конвертирует сессионные каналы в вормат A4 и добавляет из в описание хроматограммы. 
        /// Запускает процесс записи сигнала в файлы.
        /// </summary>
        /// <param name="channels">Сессионные каналы</param>
        private async void AddChannel(params ISessionChannel[] channels)
        {
            // For each channel, it adds the A4 description, starts the signal writer, opens the
            // files and registers a bundle for the update loop.
            foreach (var channel in channels)
            {
                var a4Channel = new ChromatogramChannelWrapper { Channel = channel.ToA4Channel() };
                Wrapper!.Channels.Add(a4Channel);
                // Запуск процесса получения сигнала
                channel.Start(_analysisTime, Wrapper.GetDir());
                // Обертка для оптимизации работы с данными сигналов в файле.
                var bundle = new ChannelBundle(channel, a4Channel, Wrapper.Chromatogram.id,
                    new FileStream(channel.ChannelWriter.FileNameY, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
                    new FileStream(channel.ChannelWriter.FileNameX, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

                // MSD Q3 channels that are not in Q3 mode get single-ion detector info, Q3
                // channels get build info, and both get their collision energy as an extra value.
                if (bundle.SessionChannel is MsdSessionChannel m)
                {
                    if (m.MsdChannel is MsdQ3Channel q3MSDChannel)
                    {
                        if (!q3MSDChannel.IsQ3)
                        {
                            bundle.Channel.Channel.info.detector = new A4DetectorInfo
                            {
                                massNum = (int)q3MSDChannel.MassNumber,
                                name = "MSD",
                                mass = q3MSDChannel.Mass,
                                componentName = q3MSDChannel.ComponentName,
                                adds = q3MSDChannel.ComponentName,
                                componentId = q3MSDChannel.ComponentName + "@MSD@"
                            };
                        }
                        else
                        {
                            bundle.Channel.Channel.info.q3BuildInfo = new A4MSDQ3BuildInfo
                            {
                                massNum = (int)q3MSDChannel.MassNumber,
                                componentIdx = (int)q3MSDChannel.ComponentIndex,
                                preMass = q3MSDChannel.PreMass,
                                mass = q3MSDChannel.Mass,
                                componentName = q3MSDChannel.ComponentName
                            };
                        }

                        bundle.Channel.Channel.info.extra = new A4Extra
                        {
                            values = new Dictionary<string, double> { { "energy", q3MSDChannel.Energy } },
                        };
                    }
                    else if (m?.MsdChannel?.Component != null)
                    {
                        bundle.Channel.Channel.info.detector = new A4DetectorInfo
                        {
                            massNum = 0,
                            mass = m?.MsdChannel?.Component?.Mass ?? 0,
                            componentName = m?.MsdChannel?.Component?.Name,
                            componentId = $"{m?.MsdChannel?.Component?.Name}@MSD@",
                            adds = m?.MsdChannel?.Id.ToString() ?? "",
                            name = "MSD"
                        };
                    }
                }

                // From here on the update loop picks up this channel.
                _channelBundles.Add(bundle);
                // The channel list in the injection is rebuilt from all wrapped channels each
                // time, so a later UpdateInjectionIfChanged sends the new set.
                Wrapper!.Chromatogram.channels = new A4Channels
                {
                    values = Wrapper.Channels.Select(w => w.Channel).ToArray()
                };
                EventsLogger.Debug(this, $"Add session channel {channel.Info.Name}");
            }
        }
        /// <summary>
        /// Создаёт хроматограмму на сервере A4S
        /// </summary>
        /// <param name="project">проект</param>
        /// <param name="wrapper">оболочка хроматограммы</param>
        public async void CreateChromatogramOnServer(string project, ChromatogramWrapper wrapper)
        {
            var injection = wrapper.Chromatogram;
            // This unlocked check makes a concurrent caller return at once instead of waiting for
            // the running creation.
            if (_chromatogramCreating) return;
            lock (_createChromatogramSync)
            {
                try
                {
                    _chromatogramCreating = true;
                    // An id already set means the chromatogram exists; the finally block still
                    // clears the flag.
                    if (Wrapper!.Chromatogram.id != null) return;
                    //Создаём проект если его нет
                    try
                    {
                        // The project is created when the server lacks it; any failure in this
                        // step is swallowed and creation goes on.
                        var projects = _client.GetProjects().Result;
                        ResponseProcessor.Process(projects, true);
                        if (projects.items!.All(p => p.id != project))
                            ResponseProcessor.Process(_client.CreateProject(project).Result, true);
                    }
                    catch
                    {
                        // ignored
                    }

                    // Creation takes two steps, sending the injection part and then confirming it
                    // under the wrapper id; the id from the confirmation, not the first one,
                    // becomes the chromatogram id, and −1 is passed when the first step gave none.
                    var injResponse = ResponseProcessor.Process(_client.SendInjectionPart(project, injection, wrapper.Id).Result, true);
                    int? injectionId = injResponse?.item?.id;
                    var conf = ResponseProcessor.Process(_client.ConfirmSendInjectionPart(
                        project,
                        injectionId ?? -1,
                        wrapper.Id).Result, true);

                    injectionId = conf?.item?.id;

                    EventsLogger.Info(this, $"Создана хроматограмма {injectionId} в проекте {project}");
                    // The scheduler and the sample info get the new id, with −1 when none was
                    // returned.
                    AggregatorManager.Instance.ActiveAggregator!.Scheduler?.SetCurrentChromatogram(injectionId ?? -1, _package);
                    Wrapper.Chromatogram.id = injectionId;
                    _sampleInfo!.ChromatogramId = injectionId ?? -1;

                    // перед добавлением в пакет, обновить метод хроматографа для такой возможности
                    var upload = ResponseProcessor.Process(_client.UploadDeviceMethod(project, injection, Wrapper.InstrumentMethod).Result, false);

                    // Adding to the pack is awaited synchronously while the creation lock is held.
                    AddInjectionToPack(wrapper, _sampleInfo).Wait();

                    Wrapper.Save();
                    // When the project has a current chromatogram group, the new id (0 if none) is
                    // appended; a group without an id is created on the server, otherwise it is
                    // updated.
                    if (GlobalFlagsManager.Instance.CurrentChromatogramGroup.TryGetValue(project, out var g) && g is A4Group ag) {
                        ag.injection_ids = [..(ag.injection_ids ?? Array.Empty<int>()), injectionId ?? 0];
                        if (!ag.id.HasValue)
                        {
                            var result = ResponseProcessor.Process(new DBClientWrapper(ChromatogramUploader.DBUrl).SendGroup(project, ag).Result, false);
                            if (!result.HasException)
                                ag.id = result?.item?.id;
                        }
                        else
                        {
                            ResponseProcessor.Process(new DBClientWrapper(ChromatogramUploader.DBUrl).UpdateGroup(project, ag).Result, false);
                        }

                    }

                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "Не могу создать хроматограмму на сервере.");
                    _trouble = true;
                }
                finally
                {
                    _chromatogramCreating = false;
                }
            }
        }

        /// <summary>
        ///     Добавляет хроматограмму в пакет анализа на сервере (сервер 4.1+).
        ///     Если выбранный метод-пакет не принят сервером, хроматограмма
        ///     добавляется в пакет без метода-пакета.
        /// </summary>
        /// <param name="chromatogram">Хроматограмма</param>
        /// <param name="analysisSampleInfo">Описание задания</param>
        /// <returns></returns>
        private async Task AddInjectionToPack(ChromatogramWrapper chromatogram, IAnalysisSampleInfo analysisSampleInfo)
        {
            // Pack handling runs only against 4.1 servers; on others nothing is done.
            if (ChromatogramUploader.Is4_1)
            {
                // 4.1: добавляем хроматограмму в пакет через data_pack/add_injection
                if (GlobalFlagsManager.Instance.CurrentChromatogramPack
                        .GetOrAdd(Project + _sampleInfo!.LocalPacketId, s => new PackMeta
                            {
                                LocalId = _sampleInfo.LocalPacketId,
                                Name = _sampleInfo.LocalPacketName
                            }
                        ) is PackMeta metaPack)
                {
                    // The pack metadata is shared under the key project + local pack id, so
                    // chromatograms of the same local pack reuse the server pack id stored in it.
                    var response = await _client.AddInjectionToDataPack(new A4S_AddInjectionToDataPack
                    {
                        injId = chromatogram.Chromatogram.id,
                        projId = Project,
                        name = metaPack.Name,
                        methodId = chromatogram.Chromatogram.method.id,
                        dataPackMethodId = chromatogram.Metadata.DataPackMethodId,
                        id = metaPack?.Id,
                    });
                    // Only a real server rejection (an error that came with a response) triggers
                    // the retry, and only when a data-pack method was chosen.
                    if (response.HasException && !response.NoResponce)
                    {
                        // выбранный метод-пакет не принят - добавляем в пакет без метода-пакета,
                        // чтобы выполнение не прерывалось
                        if (chromatogram.Metadata.DataPackMethodId.HasValue)
                        {
                            EventsLogger.Warning(this, $"Хроматограмма {chromatogram.Chromatogram.id} проекта {Project} не принята в пакет с методом-пакетом {chromatogram.Metadata.DataPackMethodId}: добавляю без метода-пакета");
                            response = await _client.AddInjectionToDataPack(new A4S_AddInjectionToDataPack
                            {
                                injId = chromatogram.Chromatogram.id,
                                projId = Project,
                                name = metaPack!.Name,
                                methodId = chromatogram.Chromatogram.method.id,
                                dataPackMethodId = null,
                                id = metaPack?.Id
                            });
                        }
                    }
                    // The server pack id is kept in the shared metadata only on success; otherwise
                    // the error is logged and the sample info and the wrapper's pack are left
                    // unchanged.
                    if (!response.HasException && response?.item?.id != null) metaPack!.Id = response.item.id;
                    else
                    {
                        EventsLogger.Error(this, response!.WebException!, "");
                        return;
                    }

                    _sampleInfo.PackId = response.item.id;
                    // The wrapper's metadata now points to the shared pack entry, so its Id is
                    // what the update loop sends as packId.
                    chromatogram.Metadata.Pack = metaPack;
                }
            }
        }
        /// <summary>
        ///     Предоставляет методы, которые записывают значения сигналов в файлы.
        /// </summary>
        public SessionChannels? SessionChannels => _sessionChannels;
        /// <summary>
        ///     Предоставляет список активных сессионных каналов.
        /// </summary>
        public IList<SessionChannel>? ActiveSessionChannels => _activeSessionChannels;

        /// <summary>
        /// Undoes the setup in order: instrument handlers, read streams, collection handler, update
        /// loop and session channels, then finishes the local copy.
        /// </summary>
        public async void Dispose()
        {
            _instruments.ProcessAll(UnSubscribeInstrument);
            _channelBundles.ProcessAll(f =>
            {
                f.FileY?.Dispose();
                f.FileX?.Dispose();
            });
            if (_sessionChannels != null) _sessionChannels.CollectionChanged -= SessionChannelsCollectionChanged;
            // The update thread is not joined; it stops after its current sleep.
            _work = false;
            _sessionChannels?.Dispose();
            if (Wrapper == null)
            {
                // Without a wrapper there is nothing to save, so only the mutex is released.
                _mutex?.Dispose();
                return;
            }
            // The final local state shows the recording has ended and whether server errors
            // happened during it.
            Wrapper.Chromatogram.recording = false;
            Wrapper.Metadata.ServerTroublesHappens = _trouble;
            Wrapper.Metadata.Success = true;
            // The save is tried up to ten times with 100 ms pauses, and the loop stops at the
            // first success.
            for (var i = 0; i < 10; i++)
            {
                try
                {
                    Wrapper.Save();
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{0DD2BE77-50DF-42CD-A597-63B5F92F85AA}");
                    Thread.Sleep(100);
                    continue;
                }

                break;
            }

            Wrapper.Dispose();

            // The mutex is released last, so CheckInRecord reports "recording" until the final
            // save and the wrapper disposal are done.
            _mutex?.Dispose();
        }

        /// <summary>
        /// Removes the handler that SubscribeInstrument added in the constructor.
        /// </summary>
        private void UnSubscribeInstrument(KeyValuePair<InstrumentInfo, IInstrument> keyValuePair) => keyValuePair.Value.OnDataCorrupted -= InstrumentDataCorrupted;

        // Помечает хроматограмму как забракованную, добавляет в комментарий паспорта
        // сведения об отключившемся инструменте и обновляет хроматограмму на сервере.
        private void InstrumentDataCorrupted(IInstrument sender)
        {
            try
            {
                // A default KeyValuePair has a null Value, so a sender that is not one of this
                // chromatogram's instruments is ignored.
                KeyValuePair<InstrumentInfo, IInstrument> i = _instruments.FirstOrDefault(i => Equals(i.Value, sender));
                if (i.Value == null) return;
                lock (_injectionSync)
                {
                    Wrapper!.Chromatogram.passport.is_reject = true;
                    Wrapper.Chromatogram.passport.comment += $"; StageTime: {_startChannel.Time.TotalMinutes:F2} UTCTime: {PrecisionTimeHelper.Now} Instrument {i.Key.ConnectionParameters.PluginId} {new IPAddress(i.Key.ConnectionParameters.Address)}:{i.Key.ConnectionParameters.Port} disconnected";

                    // The update is sent at once because passport fields are left out of the
                    // change check in UpdateInjectionIfChanged, so the update loop would not
                    // resend them.
                    ResponseProcessor.Process(_client.UpdateInjection(Project, Wrapper.Chromatogram).Result, true);
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{0111AFEC-ADC0-416E-849F-2D9A39472868}");
            }
        }

        /// <summary>
        /// Attached for each instrument in the constructor and removed in Dispose.
        /// </summary>
        private void SubscribeInstrument(KeyValuePair<InstrumentInfo, IInstrument> keyValuePair) => keyValuePair.Value.OnDataCorrupted += InstrumentDataCorrupted;
    }
}
