/*
 * Keeps one TCP link to the detector and turns it into typed requests and events. The constructor
 * connects, starts a background thread whose ReadLoop feeds raw bytes to a FrameProcessor, and
 * then asks for Identify and Configuration. Complete frames reach OnPacket, which raises an event
 * for each periodic frame and otherwise checks whether the frame answers the id a pending Request
 * waits for. Request, and through it Query, Command and every helper, holds a lock while it writes
 * one frame and waits on an AutoResetEvent. _expected and _answer are therefore shared between one
 * caller and the reader thread at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Rennodex.Logger;
using Rennodex.Msd.Communication.Frames;
using FrameProcessor = Rennodex.Panel.Common.Helpers.FrameProcessor;

namespace Rennodex.Msd.Communication.Connections
{
    /// <summary>
    /// Host and port to connect to; ToString gives "host:port", which also names the reader thread.
    /// </summary>
    public class ConnectionInfo
    {
        public string Hostname { get; set; }
        public int Port { get; set; }

        public ConnectionInfo()
        {
        }

        public ConnectionInfo(string hostname, int port)
        {
            Hostname = hostname;
            Port = port;
        }

        public override string ToString()
        {
            return Hostname + ":" + Port;
        }
    }

    /// <summary>
    /// The detector's TCP connection: frames of 106's FrameProcessor, one request at a time answered by a
    /// frame of its id or by Ack/Nack with its id; the periodic frames come as events.
    /// </summary>
    public class TypedConnection : IDisposable
    {
        /// <summary>
        /// Default wait for an answer, in milliseconds; ROM uploads pass 60000 instead.
        /// </summary>
        private const int AnswerTimeout = 3000;

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly FrameProcessor _frameProcessor = new FrameProcessor();
        private readonly ILogWriter _log;
        private readonly Thread _thread;
        /// <summary>
        /// Serializes requests so that only one _expected and one _answer are in use; other callers
        /// queue on it.
        /// </summary>
        private readonly object _requestLock = new object();
        private readonly AutoResetEvent _answered = new AutoResetEvent(false);
        /// <summary>
        /// Set by Request and read by OnPacket on the reader thread to pick the answer out of the
        /// incoming frames.
        /// </summary>
        private FrameId _expected;
        private byte[] _answer;
        /// <summary>
        /// Volatile because Dispose sets it on one thread while ReadLoop reads it on the reader
        /// thread.
        /// </summary>
        private volatile bool _isDisposed;

        public FrameContext Context { get; } = new FrameContext();
        public IdentifyReadable Identify { get; private set; }
        public ConfigurationReadable Configuration { get; private set; }
        /// <summary>
        /// UTC time of the last chunk read from the socket, updated on every read rather than on
        /// every frame.
        /// </summary>
        public DateTime LastReceived { get; private set; }

        public event Action<DiagnosticReadable> DiagnosticReaded;
        public event Action<AlarmsReadable> AlarmsReaded;
        public event Action<AlertsReadable> AlertsReaded;
        public event Action<DirectInputReadable> DirectInputReaded;
        public event Action<ProxyReadable> ProxyReaded;
        public event Action<ElectDataReadable> ElectDataReaded;
        public event Action Disconnected;
        /// <summary>
        /// Raised before the start of an analysis is sent.
        /// </summary>
        public event Action AnalysisStarting;

        public TypedConnection(ConnectionInfo info, ILogWriter log)
        {
            _log = log;
            _client = new TcpClient();
            // Waits at most 5 seconds for the connection; on timeout the client is disposed and a
            // SocketException with TimedOut is thrown. A failed connect surfaces from Wait as an
            // AggregateException.
            if (!_client.ConnectAsync(info.Hostname, info.Port).Wait(5000))
            {
                _client.Dispose();
                throw new SocketException((int)SocketError.TimedOut);
            }
            _stream = _client.GetStream();
            LastReceived = DateTime.UtcNow;
            // The handler is set before the thread starts, so no frame can arrive without one.
            _frameProcessor.PacketReaded = OnPacket;
            _thread = new Thread(ReadLoop) { IsBackground = true, Name = "MSD " + info };
            _thread.Start();

            // These queries come after the thread starts because their answers return only through
            // ReadLoop and OnPacket. If Identify gets no answer, Configuration is not asked and
            // Context keeps its default IdentifyReadable.
            Identify = Query<IdentifyReadable>(FrameId.Identify);
            if (Identify != null)
            {
                Context.Identify = Identify;
                Configuration = Query<ConfigurationReadable>(FrameId.Configuration);
            }
        }

        public bool IsConnected
        {
            // TcpClient.Connected reflects the last socket operation, so a link that dropped
            // silently can still read as connected until the next read or write.
            get { return !_isDisposed && _client.Connected; }
        }

        private void ReadLoop()
        {
            var buffer = new byte[4096];
            try
            {
                while (!_isDisposed)
                {
                    // Read blocks until bytes arrive; a count of 0 means the remote side closed
                    // the stream.
                    var count = _stream.Read(buffer, 0, buffer.Length);
                    if (count <= 0) break;
                    LastReceived = DateTime.UtcNow;
                    _frameProcessor.Read(new ArraySegment<byte>(buffer, 0, count));
                }
            }
            catch (Exception ex)
            {
                // Dispose closes the client, which makes a blocked Read throw; the flag keeps that
                // expected error out of the log.
                if (!_isDisposed) _log.Error(ex);
            }
            // Raised after a remote close, after an error and also after Dispose.
            Disconnected?.Invoke();
        }

        private void OnPacket(ArraySegment<byte> packet)
        {
            // A packet needs at least the id byte and two CRC bytes; shorter ones are dropped.
            if (packet.Count < 3) return;
            // The last two bytes are the CRC.
            var id = (FrameId)packet.Array[packet.Offset];
            // The body is everything between the id and the CRC: a 6-byte packet gives a 3-byte
            // body that starts at offset 1.
            var body = new ArraySegment<byte>(packet.Array, packet.Offset + 1, packet.Count - 3);
            if (!Log.ExcludedReadableFrameIds.Contains((byte)id))
            {
                _log.Debug("READ {0} [{1}]", id, body.Count);
            }
            try
            {
                // Periodic frames raise their event on the reader thread and never complete a
                // request.
                switch (id)
                {
                    case FrameId.Diagnostic:
                        DiagnosticReaded?.Invoke(FrameBodyExtension.FromBytes<DiagnosticReadable>(body));
                        return;
                    case FrameId.ElectData:
                        ElectDataReaded?.Invoke(FrameBodyExtension.FromBytes<ElectDataReadable>(body));
                        return;
                    case FrameId.Alarms:
                        AlarmsReaded?.Invoke(FrameBodyExtension.FromBytes<AlarmsReadable>(body));
                        return;
                    case FrameId.Alerts:
                        AlertsReaded?.Invoke(FrameBodyExtension.FromBytes<AlertsReadable>(body));
                        return;
                    case FrameId.DirectInput:
                        DirectInputReaded?.Invoke(FrameBodyExtension.FromBytes<DirectInputReadable>(body));
                        return;
                    case FrameId.Proxy:
                        ProxyReaded?.Invoke(FrameBodyExtension.FromBytes<ProxyReadable>(body));
                        return;
                }
                // Ack and Nack carry the id of the command they answer as their first body byte.
                // For example, the packet [0, 9, crc, crc] gives answerId Method (9) and completes
                // a pending SendMethod. An Ack with an empty body keeps Ack as its id.
                var answerId = id == FrameId.Ack || id == FrameId.Nack ? (body.Count > 0 ? (FrameId)body.Array[body.Offset] : id) : id;
                // Frames for any other id are dropped, including an answer that arrives after its
                // request timed out and a request for another id has started.
                if (answerId == _expected)
                {
                    // The stored answer is the id byte followed by the body, without the CRC, so
                    // callers test answer[0].
                    _answer = new[] { (byte)id }.Concat(body).ToArray();
                    _answered.Set();
                }
            }
            catch (Exception ex)
            {
                // A body that fails to parse is logged and dropped, and the reader thread goes on.
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Sends the frame and waits for its answer: the whole payload (id first), or null when none came.
        /// </summary>
        public byte[] Request(FrameId id, IFrameBody body, int timeout = AnswerTimeout)
        {
            // Once disposed, returns null without sending.
            if (_isDisposed) return null;
            lock (_requestLock)
            {
                // The old answer is cleared and _expected is changed before Reset, so a signal
                // left by an earlier late answer is cleared before this frame is written and
                // cannot be taken for this one.
                _answer = null;
                _expected = id;
                _answered.Reset();
                var frame = _frameProcessor.CreatePacket(body.ToBytes(id));
                try
                {
                    _stream.Write(frame.Array, frame.Offset, frame.Count);
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    return null;
                }
                // The lock stays held for the whole wait, so a slow or missing answer delays every
                // other request by up to this timeout.
                if (!_answered.WaitOne(timeout))
                {
                    _log.Error("No answer to {0}", id);
                    return null;
                }
                return _answer;
            }
        }

        /// <summary>
        /// Only an answer frame of the same id counts; a Nack or an Ack gives default(T), which is
        /// null for the class bodies used here. For example, Counters answered by [1, 13] fails
        /// because answer[0] is 1.
        /// </summary>
        public T Query<T>(FrameId id, IFrameBody request = null) where T : IFrameBody, new()
        {
            var answer = Request(id, request);
            if (answer == null || answer[0] != (byte)id) return default(T);
            return FrameBodyExtension.FromBytes<T>(new ArraySegment<byte>(answer, 1, answer.Length - 1));
        }

        /// <summary>
        /// A command: true when the detector acknowledged it.
        /// </summary>
        public bool Command(FrameId id, IFrameBody body = null, int timeout = AnswerTimeout)
        {
            // Only Ack gives true; Nack, a timeout, a closed connection or a frame with the
            // command's own id give false.
            var answer = Request(id, body, timeout);
            return answer != null && answer[0] == (byte)FrameId.Ack;
        }

        public bool Start()
        {
            return StartAnalysis(false);
        }

        public bool StartAnalysis(bool isWaiting)
        {
            // Raised before the command is sent, whatever its outcome, including when the detector
            // refuses it.
            AnalysisStarting?.Invoke();
            return Command(FrameId.Start, new ValueBody<bool>(isWaiting));
        }

        public bool Stop()
        {
            return Command(FrameId.Stop);
        }

        public bool SendMethod(byte[] method)
        {
            return Command(FrameId.Method, new BytesBody(method));
        }

        public bool SendConfiguration(ConfigurationReadable configuration, bool save)
        {
            // A null configuration sends the defaults of ConfigurationWritable, all of them zero.
            var body = new ConfigurationWritable().CopyFrom(configuration);
            if (!Command(FrameId.SendConfiguration, body)) return false;
            // Configuration changes only after the detector acknowledged the new values. With save
            // false the result is true here; with save true it is SaveConfiguration's result.
            Configuration = body;
            return !save || SaveConfiguration();
        }

        public bool SaveConfiguration()
        {
            return Command(FrameId.SaveConfiguration);
        }

        public VacuumCounters QueryCounters()
        {
            return Query<VacuumCounters>(FrameId.Counters);
        }

        public bool ResetCounters(VacuumCounters counters)
        {
            return Command(FrameId.ResetCounters, counters);
        }

        public bool SetDac(DacChannel channel, double value)
        {
            return Command(FrameId.Dac, new DacBody { Channel = channel, Value = value });
        }

        public bool SetDigital(DigitalState on)
        {
            // Switches the given lines on and switches none off.
            return SetDigital(on, DigitalState.None);
        }

        public bool SetDigital(DigitalState on, DigitalState off)
        {
            return Command(FrameId.Digital, new DigitalBody { On = on, Off = off });
        }

        public bool OpenValves(VacuumValves valves)
        {
            return Command(FrameId.Valves, new ValueBody<uint>((uint)valves));
        }

        public bool SendProxy(byte[] bytes)
        {
            return Command(FrameId.ProxyWrite, new ProxyReadable { Bytes = bytes });
        }

        /// <summary>
        /// Passes a query to the turbo pump and returns its answer, or null.
        /// </summary>
        public byte[] QueryPump(byte[] bytes)
        {
            // Null when no answer came, because ?. meets the null that Query returns.
            return Query<ProxyReadable>(FrameId.PumpQuery, new ProxyReadable { Bytes = bytes })?.Bytes;
        }

        public VacuumHardware QueryVacuumHardware()
        {
            return Query<VacuumHardware>(FrameId.VacuumHardware);
        }

        public string QueryVacuumVersion()
        {
            return Query<VersionReadable>(FrameId.VacuumVersion)?.Version;
        }

        public VersionReadable QueryVacuumLoader()
        {
            return Query<VersionReadable>(FrameId.VacuumLoader);
        }

        public byte[] ReadFlashPage(ushort page)
        {
            return Query<ProxyReadable>(FrameId.FlashRead, new ValueBody<ushort>(page))?.Bytes;
        }

        public bool WriteFlashPage(ushort page, IEnumerable<byte> bytes)
        {
            // ToArray enumerates the sequence once, here, before sending; a null sequence throws
            // ArgumentNullException.
            return Command(FrameId.FlashWrite, new FlashPageBody { Page = page, Bytes = bytes.ToArray() });
        }

        public bool ClearAlarms(AlarmsState alarms)
        {
            return Command(FrameId.ClearAlarms, new AlarmsReadable { State = new FlagsState<AlarmsState>(alarms) });
        }

        public bool ClearAlerts(Alerts alerts)
        {
            return Command(FrameId.ClearAlerts, new AlertsReadable { State = alerts });
        }

        public bool ChangeIp(string hostname, string address, string mask, string gate)
        {
            return Command(FrameId.ChangeIp, new TextsBody(hostname, address, mask, gate));
        }

        public bool ChangeSerialId(string oldSerialId, string newSerialId)
        {
            return Command(FrameId.ChangeSerialId, new TextsBody(oldSerialId, newSerialId));
        }

        public bool SendMainRom(byte[] bytes)
        {
            // A 60-second wait, which covers the whole ROM image.
            return Command(FrameId.MainRom, new BytesBody(bytes), 60000);
        }

        public bool SendVacuumRom(byte[] bytes)
        {
            return Command(FrameId.VacuumRom, new BytesBody(bytes), 60000);
        }

        public bool ExitRom()
        {
            return Command(FrameId.ExitRom);
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            // Set first, so a second call returns at once and ReadLoop treats the coming read
            // failure as expected; errors from Close are ignored.
            _isDisposed = true;
            try
            {
                _client.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
