/*
 * Drives the eluent generator over a TCP connection. Outgoing packets are serialized, framed by
 * PacketDecoder and written. Incoming bytes are reassembled, split into packets and deserialized
 * into the shared packet objects. On connect it sends the info packet and starts a one-second
 * keepalive, and parameter changes reported by FlatParams are written back as the packet that
 * changed. StartAnalysis and StopAnalysis send command packets and reset ProgramManager; while
 * started, each stage-time tick advances the program, which resends the config packet.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Properties;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.Rennodex.EluentGen
{
    internal class Device : ILcDiagnosticsLogSupport, ILcRemoteDevice, INotifyPropertyChanged, ILcDiagnosticSupport,
        IStageTimeSubscriber
    {
        private readonly PacketSerializer _packetSerializer;
        private readonly IsAlivePacket _isAlivePacket = new IsAlivePacket();
        private readonly FlatParams _parameters;
        private readonly TcpConnection _connection;
        private bool _started;
        private readonly InfoPacket _infoPacket = new InfoPacket();
        private readonly ConfigPacket _configPacket = new ConfigPacket();
        private readonly StatePacket _statePacket = new StatePacket();
        private readonly StartDiagnosticPacket _startDiagnosticPacket = new StartDiagnosticPacket();
        private readonly DiagnosticPacket _diagnosticPacket = new DiagnosticPacket();
        private Timer _isAliveTimer;
        private ProgramManager _programManager;

        public Device()
        {
            // The serializer and FlatParams get the same packet instances, so values decoded from
            // the device land in the objects the parameters are read from.
            _packetSerializer = new PacketSerializer(_infoPacket, _configPacket, _statePacket, _startDiagnosticPacket,
                _diagnosticPacket);
            _programManager = new ProgramManager(_configPacket);
            // Parameters are read-only, keyed by the plugin Id, and include the program manager's
            // I_Cell table besides the packet fields.
            _parameters = new FlatParams(
                new object[] {_infoPacket, _configPacket, _statePacket, _startDiagnosticPacket, _diagnosticPacket}.Concat(
                    new[] {_programManager}), Id, isReadonly: true);
            _parameters.ParameterChanged += ParameterChanged;
            _connection = new TcpConnection {Ip = new IPAddress(new byte[] {10, 10, 10, 128}), Port = 4242};
            _connection.Connected += Connected;
            _connection.Disconnected += Disconnected;
            _connection.DataReceived += DataReceived;
        }

        /// <summary>
        /// Bytes left after the last complete frame of one read; they are prepended to the next
        /// read so a packet split across reads is kept.
        /// </summary>
        private byte[] _bufferTale = new byte[0];
        private readonly object _syncReceive = new object();
        private readonly object _syncWrite = new object();

        private void DataReceived(Stream stream)
        {
            lock (_syncReceive)
            {
                // Detached while decoding so property changes made by deserialized packets are not
                // echoed back to the device by ParameterChanged; the finally block reattaches it
                // on every path.
                _parameters.ParameterChanged -= ParameterChanged;
                try
                {
                    // …читываем данные из потока

                    var buf = new byte[stream.Length];
                    stream.Read(buf, 0, buf.Length);

                    // объедин€ем остаток предыдущей читки
                    buf = _bufferTale.Concat(buf).ToArray();

                    var ms = new MemoryStream(buf);

                    StreamHelper.SeekTo(ms, 192);
                    // data holds the complete frames found; whatever follows them stays in the
                    // stream and becomes the new tail.
                    var data = StreamHelper.ReadFrames(ms, 193);

                    _bufferTale = StreamHelper.ReadToEnd(ms);

                    // With no complete frame the tail is kept and Rx is not raised.
                    if (data.Length == 0) return;

                    RaiseRx(this, new ArraySegment<byte>(data));

                    // разбираем пакеты

                    var decodePackets = PacketDecoder.DecodePacket(new MemoryStream(data));

                    foreach (var package in decodePackets)
                    {
                        // Each packet is decoded on its own, so a bad packet is logged and the
                        // rest are still applied.
                        try
                        {
                            var reader = new BinaryReader(new MemoryStream(package.ToArray()));

                            _packetSerializer.Deserialize(reader);
                        }
                        catch (Exception exc1)
                        {
                            EventsLogger.Error(this, exc1, "{84C3EB78-F39B-43D5-BC06-A85389842143}");
                        }
                    }
                }
                catch (Exception exc)
                {
                    EventsLogger.Error(this, exc, "{E9ADA2D8-157E-4CF0-93F3-DE1B845DC9F6}");
                }
                finally
                {
                    _parameters.ParameterChanged += ParameterChanged;
                }
            }
        }

        private void Disconnected(object sender, EventArgs e)
        {
            _isAliveTimer.Dispose();
        }

        private void Connected(object sender, EventArgs e)
        {
            WritePacket(_infoPacket);

            // Due time 0 sends the first keepalive at once, then one every 1000 ms until
            // Disconnected disposes the timer.
            _isAliveTimer = PanelThreadHelper.CreateTimer(IsAlive);

            // проверка присутстви€ устройства раз в секунду
            _isAliveTimer.Change(0, 1000);
        }

        private void IsAlive()
        {
            WritePacket(_isAlivePacket);
        }

        private void ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            // A program table change has already pushed its first current into the config packet,
            // so the config packet is what gets sent.
            if (sender is ProgramManager)
            {
                // отправл€ем стартовый ток
                WritePacket(_configPacket);
                return;
            }

            var packet = sender as IPacket;

            if (packet == null)
                return;

            WritePacket(packet);
        }

        /// <summary>
        /// Serializes the packet, frames it with PacketDecoder.EncodePacket, writes it and reports
        /// the bytes through Tx; any failure is logged and swallowed, so callers such as the timer
        /// get no exception.
        /// </summary>
        private void WritePacket(IPacket packet)
        {
            try
            {
                using (var ms = new MemoryStream())
                using (var writer = new BinaryWriter(ms))
                {
                    _packetSerializer.Serialize(writer, packet);

                    var data = PacketDecoder.EncodePacket(ms);

                    // The keepalive timer and user actions can call this from different threads;
                    // the lock keeps their writes to the connection from interleaving.
                    lock (_syncWrite) _connection.Write(data);

                    RaiseTx(this, new ArraySegment<byte>(data));
                }
            }
            catch (Exception exc)
            {
                EventsLogger.Error(this, exc, "{d41922f6-23b4-4c5e-b2ee-0199287fdbcd}");
            }
        }

        
        public event PropertyChangedEventHandler PropertyChanged;

        public string Id
        {
            get { return DevicePlugin.Id; }
        }

        public string Name
        {
            get { return Resources.EluentGenerator_Name; }
        }

        public FlatParams Parameters
        {
            get { return _parameters; }
        }

        public void StartAnalysis()
        {
            // Both StartAnalysis and StopAnalysis reset the program to its first step, so the next
            // run begins from the starting current.
            WritePacket(new CommandPacket {Command = 0});
            _started = true;
            _programManager.Reset();
        }

        public void StopAnalysis()
        {
            WritePacket(new CommandPacket {Command = 1});
            _started = false;
            _programManager.Reset();
        }

        public void RunMethod()
        {
        }

        public bool IsReady
        {
            // Ready only while the last received state packet reported error code 0; before any
            // arrives the byte defaults to 0, so it reads as ready.
            get { return _statePacket.ErrorCode == 0; }
        }

        #region ILcRemoteDevice

        public ILcConnection Connection
        {
            get { return _connection; }
        }

        public string Serial
        {
            get { return _infoPacket.Serial.ToString() ?? ""; }
        }
        #endregion

        #region ILcDiagnosticsLogSupport
        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Rx;
        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Tx;

        protected virtual void RaiseRx(ILcDiagnosticsLogSupport arg1, ArraySegment<byte> arg2)
        {
            var handler = Rx;
            // The third argument of Rx and Tx is passed as null.
            if (handler != null) handler(arg1, arg2,null);
        }

        protected virtual void RaiseTx(ILcDiagnosticsLogSupport arg1, ArraySegment<byte> arg2)
        {
            var handler = Tx;
            if (handler != null) handler(arg1, arg2, null);
        }
        #endregion
        #region ILcDiagnosticSupport
        public void Diagnostic()
        {
            WritePacket(_startDiagnosticPacket);
        }
        #endregion

        public void StageTmeChanged(double minutes)
        {
            // Stage-time ticks are ignored before StartAnalysis and after StopAnalysis.
            if (!_started)
                return;

            _programManager.ChangeStep(minutes);
            
        }
    }
}
