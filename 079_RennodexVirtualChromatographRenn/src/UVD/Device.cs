/*
 * Drives a spectrophotometric detector over TCP and exposes its settings and readings as
 * change-notifying properties. Incoming bytes go from ConnectionDataReceived to the frame
 * processor and then to PacketReaded. PacketReaded deserializes each packet, releases any waiter
 * registered for its id, and routes signal values through the samples processor into Samples and
 * scan values into SpectrumSamples. Outgoing traffic always passes through WritePacket, which
 * serializes into one shared buffer under a lock. SendPacketWithConfirm adds a wait for a reply
 * id. An analysis either follows a timed wavelength program, advanced by StageTmeChanged, or runs
 * one range scan that ends by raising OnExternalStop.
 */
using System.Net.Sockets;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using NotifyPropertyChanged = Rennodex.VirtualChromatograph.Common.Helpers.NotifyPropertyChanged;
using SamplesProcessor = Rennodex.VirtualChromatograph.EasySep.Helpers.SamplesProcessor;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Threading;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using System.Linq;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    /// <summary>
    /// Детектор спектрофотометрический
    /// </summary>
    class Device:NotifyPropertyChanged,ILcRunConfigDevice,ILcAnalysisTimeSubscriber,
        ILcDiagnosticsLogSupport,ILcRemoteDevice,ILcPassiveDevice,ILcDevice,ILcExtStartDevice, ILcLeakControlDevice, ILcExtStopDevice, IStageTimeSubscriber
    {
        /// <summary>
        /// Соединение с устройством
        /// </summary>
        private readonly TcpConnection _connection;
        /// <summary>
        /// Сериализатор
        /// </summary>
        private readonly PacketSerializer _packetSerializer;
        /// <summary>
        /// Частота обновления значений в свойствах устройства
        /// </summary>
        private const int RefreshFrequency = 1;
        /// <summary>
        /// Частота работы устройства
        /// </summary>
        private const int DeviceFrequency = 20;

        /// <summary>
        /// Обработчик образцов
        /// </summary>
        private readonly SamplesProcessor _samplesProcessor;
        /// <summary>
        /// Пакеты
        /// </summary>
        private InfoPacket _infoPacket = new InfoPacket();
        private ConfigPacket _configPacket = new ConfigPacket();
        private WaveLengthPacket _waveLengthPacket = new WaveLengthPacket();
        private SignalPacket _signalPacket = new SignalPacket();
        private LampPacket _lampPacket = new LampPacket();
        private SvetofiltrPacket _svetofiltrPacket = new SvetofiltrPacket();
        /// <summary>
        /// IsReady requires State to equal 1, and the refresh loop turns State 2 into
        /// CalibrationRequired.
        /// </summary>
        private CalibPacket _calibPacket = new CalibPacket();
        /// <summary>
        /// Keeps the range of the last scan started, because PacketReaded compares incoming scan
        /// wavelengths against its WaveLengthII.
        /// </summary>
        private ScanPacket _scanPacket = new ScanPacket();
        private ZeroPacket _zeroPacket = new ZeroPacket();
        private DarkCCPacket _darkCcPacket = new DarkCCPacket();
        private ScanDataPacket _scanDataPacket = new ScanDataPacket();
        /// <summary>
        /// Обработчик фреймов
        /// </summary>
        private readonly FrameProcessor _frameProcessor = new FrameProcessor();
        /// <summary>
        /// Пакеты
        /// </summary>
        private readonly IPacket[] _packets;

        /// <summary>
        /// Lookup table indexed by Frequency, so Frequency must stay in 0..5. The default index 3
        /// selects 20, the same as DeviceFrequency.
        /// </summary>
        private readonly ushort[] _frequencies = new ushort[]
        {
            1,
            5,
            10,
            20,
            40,
            60
        };
        /// <summary>
        /// Обработчик программы
        /// </summary>
        private readonly ProgramProcessor _programProcessor;

        public Device()
        {
            _connection = new TcpConnection();
            _connection.Ip = IPAddress.Parse("10.10.10.120");
            _connection.Port = 4242;
            // Handlers are attached before anything opens the connection, so the first connect
            // already resets framing and requests the info packet.
            _connection.Connected += ConnectionConnected;
            _connection.Disconnected += ConnectionDisconnected;
            _connection.DataReceived2 += ConnectionDataReceived;
            // Every completed frame from the frame processor comes back through PacketReaded.
            _frameProcessor.PacketReaded = PacketReaded;

            // The serializer and the parameter list both receive these same packet instances, and
            // MapParams subscribes to four of them.
            _packets = new IPacket[] {
                _infoPacket,
                _configPacket,
                _waveLengthPacket,
                _signalPacket,
                _lampPacket,
                _svetofiltrPacket,
                _calibPacket,
                _scanPacket,
                _zeroPacket,
                _darkCcPacket,
                _scanDataPacket
            };
            _packetSerializer = new PacketSerializer(_packets);

            // The parameter set holds the device object followed by every packet, under the device
            // Id "UVD".
            Parameters = new FlatParams(Enumerable.Concat(new object[]{
                this
            },_packets.OfType<object>()), Id);

            // Field initializers have already run, so FrequncyPrepared reads _frequencies[3] and
            // the processor starts at 20.
            _samplesProcessor = new SamplesProcessor(10, DeviceFrequency, FrequncyPrepared);
            _samplesProcessor.SamplesReaded = SamplesReaded;
            _programProcessor = new ProgramProcessor();
            _programProcessor.OnProgramItem += OnProgramItem;
            // Runs after the packets exist because it subscribes to their Updated events.
            MapParams();
            // A pool thread that never ends. Once a second it rewrites DeuteriumLamp from
            // DeuteriumLampAssigned (so it only ever holds 0 or 1) and CalibrationRequired from
            // the calibration state. Both setters notify unconditionally, so listeners see these
            // changes every second.
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                while (true)
                {
                    DeuteriumLamp = DeuteriumLampAssigned ? (byte)1 : (byte)0;
                    CalibrationRequired = _calibPacket.State == 2;
                    Thread.Sleep(1000);
                }
            });
        }

        /// <summary>
        /// A zero, when asked, is sent after the wavelength change so it applies to the step that
        /// starts now.
        /// </summary>
        private void OnProgramItem(ProgramItem programItem)
        {
            // The local value is set before the packet is sent, so IsReady and the out-of-norm
            // warning follow the new step at once.
            CurrentWaveLength = (short)programItem.WaveLength;
            WritePacket(new WaveLengthPacket()
            {
                WaveLength = (short)programItem.WaveLength
            });
            if (programItem.Zero)
            {
                WritePacket(_zeroPacket);
            }
        }


        /// <summary>
        /// Процедура выполняется, когда пересчитаны новые образцы
        /// </summary>
        /// <param name="samples">Пересчитанные образцы</param>
        private void SamplesReaded(float[] samples)
        {
            Samples = samples;
        }
        /// <summary>
        /// Точки излучения
        /// </summary>
        /// <remarks>Не пересчитанные (из интерфейсов)</remarks>
        public const string InternalSamplesPropertyName = "InternalSamples";
        private float[] _internalSamples = new float[1];
        /// <summary>
        /// Точки излучения
        /// </summary>
        /// <remarks>Не пересчитанные (из интерфейсов)</remarks>
        public float[] InternalSamples
        {
            get
            {
                return _internalSamples;
            }
            set
            {
                _internalSamples = value;
                RaisePropertyChanged(InternalSamplesPropertyName);
                // Raw points are handed on after the notification. The samples processor later
                // returns resampled data through SamplesReaded into Samples.
                _samplesProcessor.WriteSamples(value);
            }
        }

        /// <summary>
        /// Длина волны
        /// </summary>
        public const string CurrentWaveLengthPropertyName = "CurrentWaveLength";

        private short _currentWaveLength = 0;

        /// <summary>
        /// Длина волны
        /// </summary>
        [MeasuredParameter(Alias = "CurrentWaveLength")]
        public short CurrentWaveLength
        {
            get
            {
                return _currentWaveLength;
            }
            set
            {
                // IsReady is notified too, because it depends on the wavelength being above zero.
                SetProperty(ref _currentWaveLength, value, CurrentWaveLengthPropertyName, "IsReady");
                // Only a wavelength of exactly zero counts as out of norm, which matches the
                // CurrentWaveLength > 0 test in IsReady.
                CurrentWaveLengthOutOfNorm = value == 0;
            }
        }
        /// <summary>
        /// Длина волны вышла за пределы нормы
        /// </summary>
        public const string CurrentWaveLengthOutOfNormPropertyName = "CurrentWaveLengthOutOfNorm";
        private bool _currentWaveLengthOutOfNorm = false;
        /// <summary>
        /// Длина волны вышла за пределы нормы
        /// </summary>
        [WarningParameter(Alias = "CurrentWaveLength")]
        public bool CurrentWaveLengthOutOfNorm
        {
            get
            {
                return _currentWaveLengthOutOfNorm;
            }
            set
            {
                _currentWaveLengthOutOfNorm = value;
                RaisePropertyChanged(CurrentWaveLengthOutOfNormPropertyName);
            }
        }

        public const string SpectrumSamplesPropertyName = "SpectrumSamples";
        private float[] _spectrumSamples = new float[1];
        [MeasuredParameter(Alias = "SpectrumSignal")]
        public float[] SpectrumSamples
        {
            get
            {
                return _spectrumSamples;
            }
            set
            {
                SetProperty(ref _spectrumSamples, value, SpectrumSamplesPropertyName);
            }
        }
        /// <summary>
        /// Количество данных на 1 скан
        /// </summary>
        [ConfigParameter(Alias = "SpectrumSignalCountPerScan")]
        public int SpectrumSignalCountPerScan
        {
            get
            {
                // Example: start 190, stop 400, resolution 2 gives (400 - 190) / 2 = 105 points,
                // with integer division dropping any remainder.
                return (SpectrumSignalEndScan- SpectrumSignalStartScan) / ScanResolution;
            }
        }
        /// <summary>
        /// Начало измерений в нм
        /// </summary>
        [ConfigParameter(Alias = "SpectrumSignalStartScan")]
        public ushort SpectrumSignalStartScan
        {
            get
            {
                return StartWaveLength;
            }
        }
        /// <summary>
        /// Конец измерений в нм
        /// </summary>
        [ConfigParameter(Alias = "SpectrumSignalEndScan")]
        public ushort SpectrumSignalEndScan
        {
            get
            {
                return StopWaveLength;
            }
        }

        
        /// <summary>
        /// Длина волны начала измерений
        /// </summary>
        public const string StartWaveLengthPropertyName = "StartWaveLength";
        private ushort _startWaveLength;
        /// <summary>
        /// Длина волны начала измерений
        /// </summary>
        [ModeParameter(Alias = "StartWaveLength")]
        public ushort StartWaveLength
        {
            get
            {
                return _startWaveLength;
            }
            set
            {
                // The derived scan properties are notified with it because their getters read
                // StartWaveLength.
                SetProperty(ref _startWaveLength, value, StartWaveLengthPropertyName, new[] { "SpectrumSignalStartScan", "SpectrumSignalCountPerScan" });
            }
        }
        /// <summary>
        /// Длина волны конца измерений
        /// </summary>   
        public const string StopWaveLengthPropertyName = "StopWaveLength";
        private ushort _stopWaveLength;
        /// <summary>
        /// Длина волны конца измерений
        /// </summary>
        [ModeParameter(Alias = "StopWaveLength")]
        public ushort StopWaveLength
        {
            get
            {
                return _stopWaveLength;
            }
            set
            {
                SetProperty(ref _stopWaveLength, value, StopWaveLengthPropertyName, new[] { "SpectrumSignalEndScan", "SpectrumSignalCountPerScan" });
            }
        }

        /// <summary>
        /// Разрешение при сканировании
        /// </summary>
        public const string ScanResolutionPropertyName = "ScanResolution";
        private byte _scanResolution = 1;
        /// <summary>
        /// Разрешение при сканировании
        /// </summary>
        [ModeParameter(Alias = "ScanResolution")]
        public byte ScanResolution
        {
            get
            {
                return _scanResolution;
            }
            set
            {
                // Values below 1 are clamped to 1, so the divisor in SpectrumSignalCountPerScan is
                // never zero.
                SetProperty(ref _scanResolution, Math.Max(value,(byte)1), ScanResolutionPropertyName, new[] {"SpectrumSignalCountPerScan" });
            }
        }

        /// <remarks>Образцы сигнала, полученные после пересчета с учетом частоты Frequency</remarks>
        public const string SamplesPropertyName = "Samples";
        private float[] _samples = new float[1];
        /// <remarks>Образцы сигнала, полученные после пересчета с учетом частоты Frequency</remarks>
        [MeasuredParameter(Alias = "Signal")]
        public float[] Samples
        {
            get
            {
                return _samples;
            }
            set
            {
                _samples = value;
                RaisePropertyChanged(SamplesPropertyName);
            }
        }

        [ConfigParameter(Alias = "Freq")]
        public int FrequncyPrepared
        {
            get
            {
                // Converts the Frequency index into a rate. For example, index 0 gives 1 and index
                // 5 gives 60.
                return this._frequencies[Frequency];
            }
        }

        public const string FrequencyPropertyName = "Frequency";
        private int _frequency = 3;
        [ConfigParameter(Alias = "Frequency")]
        public int Frequency
        {
            get
            {
                return _frequency;
            }
            set
            {
                SetProperty(ref _frequency, value, FrequencyPropertyName, "FrequncyPrepared");
                // The index is stored and notified first, and then the samples processor receives
                // the looked-up rate.
                _samplesProcessor.SetFrequency(_frequencies[value]);
            }
        }

        /// <summary>
        /// Обработчик пакетов
        /// </summary>
        /// <param name="data"></param>
        private void PacketReaded(ArraySegment<byte> data)
        {
            var logData = data;
            // The raw frame is logged before parsing, so undecodable packets still show in the
            // diagnostics log.
            if (Rx != null)
            {
                Rx(this, logData, "");
            }

            // The stream is bounded to the segment, so deserialization cannot read past this
            // packet.
            using (var memoryStream = new MemoryStream(data.Array, data.Offset, data.Count))
            {
                var packet = _packetSerializer.Deserialize(new BinaryReader(memoryStream));

                ManualResetEvent responseReceivedEvent;
                // When the serializer yields null, the packet is logged and otherwise dropped.
                if (packet != null)
                {
                    // Releases a SendPacketWithConfirm call that is waiting for this packet id.
                    if (_responses.TryGetValue(packet.Id, out responseReceivedEvent))
                    {
                        responseReceivedEvent.Set();
                    }

                    // A signal packet carries one absorbance value, which becomes a one-point
                    // InternalSamples array for resampling.
                    var scanDataPacket = packet as SignalPacket;
                    if (scanDataPacket != null)
                    {
                        InternalSamples = new[] { scanDataPacket.Abs };
                    }

                    // A scan data packet carries one point of the spectrum, and SpectrumSamples is
                    // replaced rather than appended.
                    var signalPacket = packet as ScanDataPacket;
                    if (signalPacket != null)
                    {
                        SpectrumSamples = new float[] { signalPacket.Abs };
                        // Example: for a scan of 200 to 400, the point at 400 raises
                        // OnExternalStop. Every later point at 400 or above raises it again.
                        if (signalPacket.WaveLength >= _scanPacket.WaveLengthII)
                        {
                            OnExternalStop?.Invoke(this,EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Обработчик входящих данных
        /// </summary>
        /// <param name="data"></param>
        private void ConnectionDataReceived(Client sender, ArraySegment<byte> data)
        {
            // Raw TCP chunks go to the frame processor, which reports completed packets back
            // through PacketReaded.
            _frameProcessor.Read(data);
        }

        /// <summary>
        /// Соединение с устройством закрыто
        /// </summary>
        private void ConnectionDisconnected(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Соединение с устройством открыто
        /// </summary>
        private void ConnectionConnected(object sender, EventArgs e)
        {
            // Framing state is cleared before the first request so bytes left from an earlier
            // connection cannot corrupt the new stream.
            _frameProcessor.Reset();
            WritePacket(_infoPacket);
        }

        /// <summary>
        /// Идентификатор устройства
        /// </summary>
        public string Id
        { 
            get
            {
                return "UVD";
            }
        }

        /// <summary>
        /// Название устройства
        /// </summary>
        public string Name
        {
            get
            {
                return "Спектрофотометрический детектор 2.840.088";
            }
        }

        /// <summary>
        /// Параметры подключенные к устройству
        /// </summary>
        public FlatParams Parameters { get; set; }

        /// <summary>
        /// При запуске анализа
        /// </summary>
        public void StartAnalysis()
        {
            // Resampling restarts for each analysis.
            _samplesProcessor.Reset();
            // DataType 0 runs a timed wavelength program and 1 runs one range scan. Any other
            // value only resets the samples processor.
            switch (DataType)
            {
                case 0: //0 – программа длин волн;
                    _waveProgram = GetProgram(Program);
                    _programProcessor.Start(_waveProgram);
                    break;
                case 1: //1 – длина волны в диапазоне
                    // The range is copied into _scanPacket here, so later edits to StartWaveLength
                    // or StopWaveLength do not move the stop point of a running scan.
                    _scanPacket.WaveLengthI = (short)StartWaveLength;
                    _scanPacket.WaveLengthII = (short)StopWaveLength;
                    _scanPacket.Mark = 1;
                     WritePacket(_scanPacket);
                    break;
            }         
        }

        /// <summary>
        /// Reads the flat array as triples of time, wavelength and zero flag. Example: {0, 254, 1,
        /// 5.5, 280, 0} gives two steps, (0, 254, zero) and (5.5, 280, no zero). A trailing partial
        /// triple still produces a step, with wavelength 0 and no zero if its fields are missing.
        /// </summary>
        private ProgramItem[] GetProgram(double[] values)
        {
            var list = new List<ProgramItem>();
            ProgramItem programItem = null;
            for (int i = 0; i < values.Length; i++)
            {
                // The position inside the triple picks the field, and each new step begins at an
                // index divisible by 3.
                switch (i % 3)
                {
                    case 0:
                        programItem = new ProgramItem();
                        programItem.Time = values[i];
                        list.Add(programItem);
                        break;
                    case 1:
                        // The cast truncates, so 254.7 becomes 254.
                        programItem.WaveLength = (ushort)values[i];
                        break;
                    case 2:
                        // Any positive value requests a zero, while 0 or a negative value does
                        // not.
                        programItem.Zero = values[i] > 0;
                        break;
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// При остановке анализа
        /// </summary>
        public void StopAnalysis()
        {
            _programProcessor.Stop();
        }

        /// <summary>
        /// Запустить программу
        /// </summary>
        public void RunMethod()
        {
            WritePacket(_configPacket);
            // Program[1] is the wavelength of the first step. The default Program always has it,
            // and a set Program needs at least two elements.
            CurrentWaveLength = (short)Program[1];
            WritePacket(new WaveLengthPacket()
            {
                WaveLength = (short)Program[1]
            });
        }

        /// <summary>
        /// Готовность к работе
        /// </summary>
        public bool IsReady
        {
            get
            {
                // Every condition must hold: connected, no calibration of either kind in progress,
                // lamp on, a nonzero wavelength and calibration state 1.
                return _connection.IsConnected 
                    && !IsCalibrationStarted
                    && !IsDarkCalibrationStarted
                    && DeuteriumLamp > 0
                    && CurrentWaveLength > 0
                    && _calibPacket.State ==  1;
            }
        }

        /// <summary>
        /// Тип присоединенного подключения 
        /// </summary>
        public ILcConnection Connection
        {
            get { return _connection; }
        }
        public string Serial
        {
            get; set;
        }
        public void SetAnalysisTime(double value)
        {
        }
        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Tx;
        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Rx;
        public event EventHandler OnExternalStart;
        public event Action<ILcLeakControlDevice> OnLeakDetected;
        public event EventHandler OnExternalStop;

        private readonly object _syncWrite = new object();
        /// <summary>
        /// Shared by every write. A serialized packet longer than 10240 bytes makes the fixed-size
        /// MemoryStream throw.
        /// </summary>
        private readonly byte[] _writeBuffer = new byte[10 * 1024];
        /// <summary>
        /// One reusable event per reply packet id, set by PacketReaded and awaited by
        /// SendPacketWithConfirm.
        /// </summary>
        private readonly ConcurrentDictionary<byte, ManualResetEvent> _responses = new ConcurrentDictionary<byte, ManualResetEvent>();

        /// <summary>
        /// Записать пакет
        /// </summary>
        /// <param name="packet"></param>
        private void WritePacket(IPacket packet)
        {
            // The shared buffer is locked so calls from several threads cannot overwrite it.
            lock (_writeBuffer)
            using (var memoryStream = new MemoryStream(_writeBuffer))
            {
                _packetSerializer.Serialize(new BinaryWriter(memoryStream), packet, 0, -1, 0);
                // Only the bytes actually written, up to the stream position, are wrapped into a
                // frame.
                var segment = _frameProcessor.CreatePacket(_writeBuffer.Take((int)memoryStream.Position));
                _connection.Write(segment);
                // The framed bytes are logged after they are sent, so Tx shows exactly what went
                // on the wire.
                if (Tx != null)
                {
                    Tx(this, segment, "");
                }
            }
        }

        /// <summary>
        /// Sends configuration first, then lamp state, then light filter state, each from the
        /// device's own packet instances.
        /// </summary>
        public void RunConfig()
        {
            WritePacket(_configPacket);
            WritePacket(_lampPacket);
            WritePacket(_svetofiltrPacket);
        }

        /// <summary>
        /// Калибровка.Команда на старт
        /// </summary>
        public const string StartCalibrationPropertyName = "StartCalibration";
        private bool _startCalibration;
        /// <summary>
        /// Калибровка.Команда на старт
        /// </summary>
        [ConfigParameter(Alias = "StartCalibration")]
        public bool StartCalibration
        {
            get
            {
                return _startCalibration;
            }
            set
            {
                // The flag holds for the whole exchange, so IsReady stays false. The setter blocks
                // its caller until the reply arrives or five minutes pass. The flag is cleared
                // whether or not a reply came.
                IsCalibrationStarted = true;
                SendPacketWithConfirm(_calibPacket,7, (int)TimeSpan.FromMinutes(5).TotalMilliseconds);
                WritePacket(_calibPacket);
                SetProperty(ref _startCalibration, value, StartCalibrationPropertyName);
                IsCalibrationStarted = false;
            }
        }

        /// <summary>
        /// Темновая калибровка.Команда на старт
        /// </summary>
        public const string StartDarkCalibrationPropertyName = "StartDarkCalibration";
        private bool _startDarkCalibration;
        /// <summary>
        /// Темновая калибровка.Команда на старт
        /// </summary>
        [ConfigParameter(Alias = "StartDarkCalibration")]
        public bool StartDarkCalibration
        {
            get
            {
                return _startDarkCalibration;
            }
            set
            {
                // Same sequence as StartCalibration, using the dark calibration packet and its own
                // reply id.
                IsDarkCalibrationStarted = true;
                SendPacketWithConfirm(_darkCcPacket, 10, (int)TimeSpan.FromMinutes(5).TotalMilliseconds);
                WritePacket(_darkCcPacket);
                SetProperty(ref _startDarkCalibration, value, StartDarkCalibrationPropertyName);
                IsDarkCalibrationStarted = false;
            }
        }


        /// <summary>
        /// Калибровка осуществляется. Флаг на сброс
        /// </summary>
        public const string IsCalibrationStartedPropertyName = "IsCalibrationStarted";
        private bool _isCalibrationStarted;
        /// <summary>
        /// Калибровка осуществляется. Флаг на сброс
        /// </summary>
        [WarningParameter(Alias = "IsCalibrationStarted")]
        public bool IsCalibrationStarted
        {
            get
            {
                return _isCalibrationStarted;
            }
            set
            {
                SetProperty(ref _isCalibrationStarted, value, IsCalibrationStartedPropertyName,
                    new[] {"IsCalibrationStartedWrong", "IsReady"});
            }
        }
        /// <summary>
        /// Темновая калибровка осуществляется. Флаг на сброс
        /// </summary>
        public const string IsDarkCalibrationStartedPropertyName = "IsDarkCalibrationStarted";
        private bool _isDarkCalibrationStarted;
        /// <summary>
        /// Темновая калибровка осуществляется. Флаг на сброс
        /// </summary>
        [WarningParameter(Alias = "IsDarkCalibrationStarted")]
        public bool IsDarkCalibrationStarted
        {
            get
            {
                return _isDarkCalibrationStarted;
            }
            set
            {
                SetProperty(ref _isDarkCalibrationStarted, value, IsDarkCalibrationStartedPropertyName, "IsReady");
            }
        }

        /// <summary>
        /// Тип данных
        /// </summary>
        public const string DataTypePropertyName = "DataType";
        private int _dataType;
        /// <summary>
        /// Тип данных
        /// </summary>
        [ConfigParameter(Alias = "DataType")]
        public int DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                // The chosen value is read only when StartAnalysis runs, not on assignment.
                SetProperty(ref _dataType, value, DataTypePropertyName);
            }
        }
        /// <summary>
        /// Выполнить ноль
        /// </summary>
        public const string ZeroPropertyName = "Zero";
        private bool _zero;
        /// <summary>
        /// Выполнить ноль
        /// </summary>
        [ConfigParameter(Alias = "Zero")]
        public bool Zero
        {
            get
            {
                return _zero;
            }
            set
            {
                // Any assignment, true or false, sends a zero command before the value is stored.
                WritePacket(_zeroPacket);
                SetProperty(ref _zero, value, ZeroPropertyName);
            }
        }

        /// <summary>
        /// Записать пакет
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="responsePacketId"></param>
        /// <param name="timeOut"></param>
        private bool SendPacketWithConfirm(IPacket packet,byte responsePacketId, int timeOut = 500)
        {
            // Serializes confirmed exchanges so two callers cannot reset and wait on the same
            // reply events at once.
            lock (_syncWrite)
            {
                // The event is armed before the packet goes out, so a reply that arrives quickly
                // is not missed.
                var writeEvent = ChargePacketWaiting(responsePacketId);
                WritePacket(packet);
                // Returns true if the reply arrived within timeOut milliseconds and false on
                // timeout.
                return writeEvent.WaitOne(timeOut);
            }
        }

        private ManualResetEvent ChargePacketWaiting(byte id)
        {
            // One event per id is created on first use and reused afterwards. Reset clears a
            // signal left over from an earlier reply.
            var waiting = _responses.GetOrAdd(id, b => new ManualResetEvent(false));
            waiting.Reset();
            return waiting;
        }

        public static string ProgramPropertyName = "Program";
        private double[] _program;
        private ProgramItem[] _waveProgram;

        /// <summary>
        /// Программа, включающая точки времени (мин), длины волн (нм.) и признаки ноля
        /// </summary>
        [ModeParameter(Alias = "Program")]
        public double[] Program
        {
            get
            {
                // With no program set, this is a single step at time 0 on the wavelength last held
                // in the wavelength packet, without a zero.
                return _program ?? new double[] { 0, _waveLengthPacket.WaveLength, 0 };
            }
            set
            {
                if (value != null && value.Length != 0)
                {
                    // The first time is forced to 0 so the program starts at the beginning of the
                    // run. This writes into the caller's array.
                    value[0] = 0;
                }
                SetProperty(ref _program, value, ProgramPropertyName);
            }
        }

        public void StageTmeChanged(double minutes)
        {
            // Each stage time tick lets the program processor check its steps, and those steps
            // arrive through OnProgramItem.
            _programProcessor.Check();
        }

        private readonly PropertyMapper _mapper = new PropertyMapper();
        private void MapParams()
        {
            _lampPacket.Updated += PacketUpdated;
            // Each map pairs a device property with a packet field through setter and getter
            // delegates. PacketUpdated invokes ToOwner on the map of the packet that changed.
            _mapper[_lampPacket].AddMap(d => DeuteriumLampAssigned = d, () => DeuteriumLampAssigned, b => _lampPacket.LampEnable = b, () => _lampPacket.LampEnable);

            _svetofiltrPacket.Updated += PacketUpdated;
            _mapper[_svetofiltrPacket].AddMap(d => LightFilterAssigned = d, () => LightFilterAssigned, b => _svetofiltrPacket.SvetofiltrEnable = b, () => _svetofiltrPacket.SvetofiltrEnable);
          
            
            _waveLengthPacket.Updated += PacketUpdated;
            _mapper[_waveLengthPacket].AddMap(d => CurrentWaveLength = d, () => CurrentWaveLength, d => _waveLengthPacket.WaveLength = d, () => _waveLengthPacket.WaveLength);

            _calibPacket.Updated += PacketUpdated;
            // The packet-side setter does nothing, so this link only carries State 2 into
            // CalibrationRequired and never writes back.
            _mapper[_calibPacket].AddMap(b=>CalibrationRequired = b,()=>CalibrationRequired, b=>{}, ()=> _calibPacket.State == 2);
        }

        private void PacketUpdated(IPacket packet)
        {
            _mapper[packet].ToOwner();

            // Program falls back to the wavelength packet's value, so its listeners are told when
            // that packet changes.
            if (packet == _waveLengthPacket)
            {
                RaisePropertyChanged(ProgramPropertyName);
            }
        }

        /// <summary>
        /// Состояния дейтериевой лампы. 0 – лампа выключена, 1 – лампа включена ,2 – выброс при разгорании лампы, 3 – лампы выключена при рабочих параметрах питания (выход за пределы от 110% до 95%)
        /// </summary>
        public const string DeuteriumLampPropertyName = "DeuteriumLamp";
        private byte _deuteriumLamp;
        /// <summary>
        /// Состояния дейтериевой лампы. 0 – лампа выключена, 1 – лампа включена ,2 – выброс при разгорании лампы, 3 – лампы выключена при рабочих параметрах питания (выход за пределы от 110% до 95%)
        /// </summary>
        [MeasuredParameter(Alias = "DeuteriumLamp")]
        public byte DeuteriumLamp
        {
            get
            {
                return _deuteriumLamp;
            }
            set
            {
                _deuteriumLamp = value;
                // Also notifies the derived warning and IsReady, which both read this value.
                RaisePropertyChanged(DeuteriumLampPropertyName, DeuteriumLampOutOfNormPropertyName, "IsReady");
            }
        }
        /// <summary>
        /// Дейтериевая лампа вышла за пределы нормы
        /// </summary>
        public const string DeuteriumLampOutOfNormPropertyName = "DeuteriumLampOutOfNorm";
        /// <summary>
        /// Дейтериевая лампа вышла за пределы нормы
        /// </summary>
        [WarningParameter(Alias = "DeuteriumLamp")]
        public bool DeuteriumLampOutOfNorm
        {
            get
            {
                // Only lamp state 0 is out of norm, and the refresh loop keeps the state at 0 or
                // 1.
                return DeuteriumLamp < 1;
            }
        }

        /// <summary>
        /// Установлена дейтериевая лампа
        /// </summary>
        /// <remarks>Если true, то устанавливается DeuteriumLamp = 1 или ошибка детектора, если дейтериевая приняла состояние true</remarks>
        public const string DeuteriumLampAssignedPropertyName = "DeuteriumLampAssigned";
        private bool _deuteriumLampAssigned;
        /// <summary>
        /// Установлена дейтериевая лампа
        /// </summary>
        /// <remarks>Если true, то устанавливается DeuteriumLamp = 1 или ошибка детектора, если дейтериевая приняла состояние true</remarks>
        [ConfigParameter(Alias = "DeuteriumLampAssigned")]
        public bool DeuteriumLampAssigned
        {
            get
            {
                return _deuteriumLampAssigned;
            }
            set
            {
                // A lamp packet is sent only when the value actually changes. DeuteriumLamp below
                // is updated on every assignment.
                if (SetProperty(ref _deuteriumLampAssigned, value, DeuteriumLampAssignedPropertyName))
                {
                    WritePacket(new LampPacket()
                    {
                        LampEnable = value
                    });
                }
                DeuteriumLamp = value ? (byte)1 : (byte)0;
            }
        }

        /// <summary>
        /// Установлен светофильтр
        /// </summary>
        public const string LightFilterAssignedPropertyName = "LightFilterAssigned";
        private bool _lightFilterAssigned;
        /// <summary>
        /// Установлен светофильтр
        /// </summary>
        [ConfigParameter(Alias = "LightFilterAssigned")]
        public bool LightFilterAssigned
        {
            get
            {
                return _lightFilterAssigned;
            }
            set
            {
                // Sends a light filter packet only when the value actually changes.
                if (SetProperty(ref _lightFilterAssigned, value, LightFilterAssignedPropertyName))
                {
                    WritePacket(new SvetofiltrPacket()
                    {
                        SvetofiltrEnable = value
                    });
                }
                // LightFilter is notified on every assignment because it mirrors this property.
                RaisePropertyChanged(LightFilterPropertyName);
            }
        }
        /// <summary>
        /// Состояние светофильтра
        /// </summary>
        public const string LightFilterPropertyName = "LightFilter";
        /// <summary>
        /// Состояние светофильтра
        /// </summary>
        [MeasuredParameter(Alias = "LightFilter")]
        public bool LightFilter
        {
            get
            {
                // Reports the assigned setting, not a value read from the device.
                return LightFilterAssigned;
            }
        }

        public const string CalibrationRequiredPropertyName = "CalibrationRequired";
        private bool _calibrationRequired;
        /// <summary>
        /// Необходима калибровка
        /// </summary>
        [WarningParameter(Alias = "CalibrationRequired")]
        public bool CalibrationRequired
        {
            get
            {
                return _calibrationRequired;
            }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                _calibrationRequired = value;
                RaisePropertyChanged(CalibrationRequiredPropertyName);
            }
        }
    }
}
