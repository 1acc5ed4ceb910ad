using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Rennodex.GCEmulator.Communication;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.GCEmulator.DumpForwarding
{
    /// <summary>
    /// Компонент для имитации управляющего компьютера
    /// </summary>
    [Serializable]
    public class DumpForwarding : NotifyPropertyChanged
    {
        #region Открытые св-ва

        /// <summary>
        /// Имя связанного файла с журналом сообщений
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { SetProperty(ref _fileName, value, "FileName"); }
        }

        /// <summary>
        /// Начало интересуемого фрагмента журнала
        /// </summary>
        public int StreamStart
        {
            get { return _streamStart; }
            set { SetProperty(ref _streamStart, value, "StreamStart"); }
        }

        /// <summary>
        /// Окончание интересуемого фрагмента журнала
        /// </summary>
        public int StreamStop
        {
            get { return _streamStop; }
            set { SetProperty(ref _streamStop, value, "StreamStop"); }
        }

        /// <summary>
        /// Признак активности транспортного уровня
        /// </summary>
        [XmlIgnore]
        public bool IsActual
        {
            get { return _isActual; }
            private set { SetProperty(ref _isActual, value, "IsActual"); }
        }

        /// <summary>
        /// Признак активности компонента
        /// </summary>
        [XmlIgnore]
        public bool IsWorking { get { return _workThread != null && _workThread.IsAlive; } }

        /// <summary>
        /// Запуск компонента
        /// </summary>
        public void Start()
        {
            // IsActual is set before the thread starts so the Work loop sees it true on its first
            // check.
            IsActual = true;
            _server.Open();

            _workThread = new Thread(Work) { IsBackground = true };
            _workThread.Start();
        }

        /// <summary>
        /// Порт хоста
        /// </summary>
        public int Port
        {
            get { return _server.Port; }
            set
            {
                _server.Port = value;
                RaisePropertyChanged("Port");
            }
        }

        /// <summary>
        /// Процент заполнения считанного потока данных
        /// </summary>
        [XmlIgnore]
        public double ProgressPosition
        {
            get { return _progressPosition; }
            set
            {
                // The value is truncated to a whole percent before scaling, so 37.9 on a 1000-byte
                // log seeks to byte 370; the lock keeps this seek from interleaving with a chunk
                // read in Work.
                lock (this)
                    _stream.Position = ((int)value * _stream.Length) / 100;

                // A null property name makes the change notification cover every property, not
                // only this one.
                SetProperty(ref _progressPosition, value, null);
            }
        }

        /// <summary>
        /// Остановка транспортного уровня
        /// </summary>
        public void Stop()
        {
            IsActual = false;
            _server.Close();
        }

        #endregion

        #region Сработка потока, обеспечивающего использование данных связанного файла с журналом

        /// <summary>
        /// Сработка потока, обеспечивающего использование данных связанного файла с журналом
        /// </summary>
        private void Work()
        {
            // If the file is missing the thread ends at once, so IsWorking turns false while the
            // server stays open.
            if (!File.Exists(FileName)) return;
            byte[] bin;
            using (var source = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The whole log is read into memory once; later replay and seeking work only on
                // this copy.
                bin = new byte[source.Length];
                source.Read(bin, 0, bin.Length);
            }

            var buffer = new byte[150];
            lock (this)
                _stream = new MemoryStream(bin);

            // Stop only clears this flag; the loop finishes its current chunk and then disposes
            // the stream.
            while (_isActual)
            {
                lock (this)
                {
                    // With no clients nothing is read, so the replay position stays put until
                    // someone connects.
                    if (_server.Clients.Count == 0)
                    {
                        Thread.Sleep(10); //Повтор работы потока не раньше 10 мс
                        continue;
                    }

                    // A new chunk is read only after the previous one has been taken.
                    if (!_packetQueue.IsEmpty)
                    {
                        Thread.Sleep(1); //Повтор работы потока не раньше 1 мс
                        continue;
                    }

                    // Chunks are at most 150 bytes; the last one before the end of the log may be
                    // shorter.
                    var len = _stream.Read(buffer, 0, buffer.Length);

                    lock (_packetQueue)
                        _packetQueue.Enqueue(buffer.Take(len).ToArray());

                    // Replay wraps to the start at end of log, so the log is sent in an endless
                    // loop.
                    if (_stream.Position >= _stream.Length)
                        _stream.Position = 0;

                    // Example: position 300 of a 1200-byte log gives 25 percent; the field is set
                    // directly so the setter does not seek again.
                    _progressPosition = 100d * _stream.Position / _stream.Length;
                    RaisePropertyChanged("ProgressPosition");
                    Thread.Sleep(1); //Повтор работы потока не раньше 1 мс
                }
            }

            _stream.Dispose();
        }
        #endregion

        #region Обработчики событий класса

        /// <summary>
        /// Обработчик события запроса данных
        /// <param name="stream">Ссылка на передаваемый поток</param>
        /// </summary>
        private void ServerNeedData(Stream stream)
        {
            lock (_packetQueue)
            {
                // While paused, chunks stay queued and are not dropped, so replay resumes where it
                // stopped.
                if (_packetQueue.Count == 0 || IsQuite) return;
                byte[] buffer;
                _packetQueue.TryDequeue(out buffer);

                if (buffer == null) return;
                stream.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Обработчик события появления нового клиента
        /// <param name="sender">Объект, порождающий событие</param>
        /// <param name="clientstream">Ссылка на передаваемый поток</param>
        /// </summary>
        private void ServerClientConnected(object sender, ClientStream clientstream)
        {
            lock (this)
            {
                // Before the first Start the stream does not exist yet, and after Stop it is
                // disposed, so nothing is reset then.
                if (_stream == null || !_stream.CanRead) return;
                // Every new client rewinds replay to the start and drops queued chunks, which also
                // affects clients already connected.
                _stream.Position = 0;
                _packetQueue.Clear();
            }
        }
        #endregion

        #region Служебные функции (Serialize, Deserialize)
        /// <summary>
        /// Метод сериализация командных сообщений в XML
        /// </summary>
        public void Serialize()
        {
            var serializer = new XmlSerializer(typeof(DumpForwarding));
            var sb = new StringBuilder();
            using (TextWriter writer = new StringWriter(sb))
            {
                serializer.Serialize(writer, this);
            }

            // Only the XML text is stored here; it is written to disk by Settings.Default.Save.
            Properties.Settings.Default.DumpSettings = sb.ToString();
        }

        /// <summary>
        /// Метод десериализация командных сообщений из XML
        /// </summary>
        public static DumpForwarding Deserialize(string source)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(DumpForwarding));
                using (TextReader reader = new StringReader(source))
                {
                    return (DumpForwarding)serializer.Deserialize(reader);
                }
            }
            catch
            {
                // Any unreadable or outdated settings text falls back to defaults instead of
                // failing startup.
                return new DumpForwarding();
            }
        }
        #endregion

        #region Закрытые св-ва
        private string _fileName;
        private int _streamStart;
        private int _streamStop;
        private bool _isActual;
        private Thread _workThread;
        private static DumpForwarding _instance;
        private readonly MultithreadedServer _server;
        private double _progressPosition;
        private MemoryStream _stream;
        private bool _isQuite;
        private readonly ConcurrentQueue<byte[]> _packetQueue = new ConcurrentQueue<byte[]>();
        #endregion

        #region Синглтон

        #region Конструктор
        /// <summary>
        /// Конструктор класса
        /// </summary>
        private DumpForwarding()
        {
            _server = new MultithreadedServer();
            _server.Ip = IPAddress.Any;
            // Port here reads the server's own current value, so the server keeps its default
            // port.
            _server.Port = Port;
            _server.NeedData += ServerNeedData;
            _server.OnClientConnected += ServerClientConnected;
        }
        #endregion

        /// <summary>
        /// Ссылка на синглтон
        /// </summary>
        public static DumpForwarding Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                // Created on first access from saved settings; the XAML DataContext makes this
                // happen when the control loads.
                _instance = string.IsNullOrEmpty(Properties.Settings.Default.DumpSettings) ? 
                    new DumpForwarding() : 
                    Deserialize(Properties.Settings.Default.DumpSettings);

                return _instance;
            }
        }
        #endregion

        #region IsQuite

        /// <summary>
        /// Признак того, что трансляция тестовых данных временно прекращена
        /// </summary>
        public bool IsQuite
        {
            get { return _isQuite; }

            set { SetProperty(ref _isQuite, value, IsQuitePropertyName); }
        }

        /// <summary>
        /// Имя свойства признака временного прекращения трансляции тестовых данных
        /// </summary>
        public static string IsQuitePropertyName = "IsQuite";
        #endregion

        /// <summary>
        /// Признак соединения с системой
        /// </summary>
        public bool IsConnectionWorking { get { return _server.IsWorking; } }
    }
}
