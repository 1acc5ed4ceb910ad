/*
 * Drives a detector over a serial link with text commands, each ending in CR and answered by one
 * line. Request sends a command under a lock and waits up to a second for DataReceived to cut a
 * reply line out of the incoming bytes and signal it. The reply is then parsed into the command
 * and copied into this object's properties. On connect a thread identifies the detector, requests
 * each setup value, and then polls state, errors and signal once per interval while the link stays
 * up. Setting a setup property stores the value, and sends it at once only when connected.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.Runge.Helpers;

namespace Rennodex.VirtualChromatograph.Runge
{
    /// <summary>
    /// The RUNGE detector: ASCII commands ending in CR, one reply line (CR) to each. A reply is read
    /// into its command and copied by property name into this device (ValueCopyHelper). While
    /// connected the state, errors and signal are asked for every second; setup values written by
    /// the panel are sent as "ID:value".
    /// </summary>
    internal class Device : NotifyPropertyChanged, ILcRemoteDevice, ILcPassiveDevice
    {
        private const byte Cr = 0x0D;
        /// <summary>
        /// Both values are in milliseconds: the wait for a reply and the pause between polling
        /// rounds.
        /// </summary>
        private const int ReplyTimeout = 1000;
        private const int PollInterval = 1000;

        private readonly SerialConnection _connection;
        /// <summary>
        /// Keeps bytes that arrived after the last CR until the rest of their line comes.
        /// </summary>
        private readonly MemoryStream _received = new MemoryStream();
        private readonly object _syncRequest = new object();
        /// <summary>
        /// Signalled by DataReceived for each reply line; Request waits on it.
        /// </summary>
        private readonly AutoResetEvent _replied = new AutoResetEvent(false);
        /// <summary>
        /// The latest reply line, read by Request after the signal.
        /// </summary>
        private string _reply;

        private readonly SetupCommand _timeConstant = new TimeConstantCommand();
        private readonly SetupCommand _dataRate = new DataRateCommand();
        private readonly SetupCommand _integrationTime = new IntegrationTimeCommand();
        private readonly SetupCommand _gain = new GainCommand();
        private readonly SetupCommand _waveLength1 = new WaveLength1Command();
        private readonly SetupCommand _waveLength2 = new WaveLength2Command();
        private readonly SetupCommand _signalSource = new SignalSourceCommand();

        private string _deviceType;
        private string _manufacturer;
        private string _modelName;
        private string _serialNumber;
        private string _deviceState;
        private string _error;
        private double _signalIntensity;
        private double _referenceIntensity;
        private double _autozeroSignalIntensity;
        private double _pmtTemperature;

        public Device(SerialConnection connection)
        {
            _connection = connection;
            _connection.Connected += Connected;
            _connection.Disconnected += (sender, args) => RaisePropertyChanged(nameof(IsConnected));
            _connection.DataReceived += DataReceived;
            Parameters = new FlatParams(new object[] { this }, Id);
        }

        [IgnoreParameter]
        public string Id => DevicePlugin.Id;

        [IgnoreParameter]
        public string Name => DevicePlugin.NAME;

        [IgnoreParameter]
        public FlatParams Parameters { get; }

        [IgnoreParameter]
        public ILcConnection Connection => _connection;

        [MeasuredParameter]
        public bool IsConnected => _connection.IsConnected;

        /// <summary>
        /// Ready means only connected; no detector state is checked.
        /// </summary>
        [IgnoreParameter]
        public bool IsReady => IsConnected;

        #region Identification and state (filled from the replies)

        [MeasuredParameter]
        public string DeviceType { get => _deviceType; set => SetProperty(ref _deviceType, value); }

        [MeasuredParameter]
        public string Manufacturer { get => _manufacturer; set => SetProperty(ref _manufacturer, value); }

        [MeasuredParameter]
        public string ModelName { get => _modelName; set => SetProperty(ref _modelName, value); }

        [MeasuredParameter]
        public string SerialNumber { get => _serialNumber; set => SetProperty(ref _serialNumber, value); }

        [MeasuredParameter]
        public string DeviceState { get => _deviceState; set => SetProperty(ref _deviceState, value); }

        [MeasuredParameter]
        public string Error { get => _error; set => SetProperty(ref _error, value); }

        [MeasuredParameter]
        public double SignalIntensity { get => _signalIntensity; set => SetProperty(ref _signalIntensity, value); }

        [MeasuredParameter]
        public double ReferenceIntensity { get => _referenceIntensity; set => SetProperty(ref _referenceIntensity, value); }

        [MeasuredParameter]
        public double AutozeroSignalIntensity { get => _autozeroSignalIntensity; set => SetProperty(ref _autozeroSignalIntensity, value); }

        [MeasuredParameter]
        public double PmtTemperature { get => _pmtTemperature; set => SetProperty(ref _pmtTemperature, value); }

        #endregion

        #region Setup (written by the panel, sent to the detector)

        [ConfigParameter]
        public int TimeConstant { get => _timeConstant.Value; set => Setup(_timeConstant, value); }

        [ConfigParameter]
        public int DataRate { get => _dataRate.Value; set => Setup(_dataRate, value); }

        [ConfigParameter]
        public int IntegrationTime { get => _integrationTime.Value; set => Setup(_integrationTime, value); }

        [ConfigParameter]
        public int Gain { get => _gain.Value; set => Setup(_gain, value); }

        [ConfigParameter]
        public int WaveLength1 { get => _waveLength1.Value; set => Setup(_waveLength1, value); }

        [ConfigParameter]
        public int WaveLength2 { get => _waveLength2.Value; set => Setup(_waveLength2, value); }

        [ConfigParameter]
        public int SignalSource { get => _signalSource.Value; set => Setup(_signalSource, value); }

        private void Setup(SetupCommand command, int value, [System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            command.Value = value;
            // While disconnected, the value is only stored in the command. Setting Gain raises a
            // change of Gain through the caller's name.
            if (IsConnected) Send(command.GetSetup());
            RaisePropertyChanged(property);
        }

        #endregion

        #region ILcPassiveDevice

        /// <summary>
        /// Zeroes the detector before the run.
        /// </summary>
        public void RunMethod() => Request(new AutozeroCommand());

        public void StartAnalysis() => Request(new SignalStartCommand());

        public void StopAnalysis() => Request(new StopCommand());

        #endregion

        private void Connected(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(IsConnected));
            PanelThreadHelper.StartThread(() =>
            {
                Request(new IdentifyCommand());
                foreach (var setup in new[] { _timeConstant, _dataRate, _integrationTime, _gain, _waveLength1, _waveLength2, _signalSource })
                {
                    // A change notification follows only for setup commands that got a reply
                    // within the timeout.
                    if (Request(setup)) RaisePropertyChanged();
                }
                // The link is checked once per round of three requests and the pause, so polling
                // stops at the next round after the link drops.
                while (_connection.IsConnected)
                {
                    Request(new StatusCommand());
                    Request(new ErrorsCommand());
                    Request(new SignalCommand());
                    Thread.Sleep(PollInterval);
                }
            }, "RUNGE_Processing", true);
        }

        /// <summary>
        /// Sends a command and reads its reply line into it and into this device; false when no
        /// reply came within a second.
        /// </summary>
        private bool Request(DeviceCommand command)
        {
            // Only one command runs at a time, so the reply that comes in belongs to the command
            // just sent; the poll thread and the ILcPassiveDevice calls share this lock.
            lock (_syncRequest)
            {
                try
                {
                    // Clearing first drops a signal left by a late or unasked-for line, which
                    // would otherwise be taken as this command's reply.
                    _replied.Reset();
                    Send(command.GetRequest());
                    // When no reply comes within ReplyTimeout, the method returns false and leaves
                    // the command unparsed.
                    if (!_replied.WaitOne(ReplyTimeout)) return false;
                    command.ParseResponse(_reply);
                    command.CopyValue(this);
                    return true;
                }
                catch (Exception exception)
                {
                    // A failure to send, parse or copy is logged and reported as false, so the
                    // poll loop keeps running.
                    EventsLogger.Error(this, exception, "{3F6A1C52-7B8D-4E9F-A0B1-C2D3E4F5A6B7}");
                    return false;
                }
            }
        }

        private void Send(byte[] request) => _connection.Write(request);

        private void DataReceived(Stream stream)
        {
            lock (_received)
            {
                // New bytes go after those kept from earlier calls, and parsing then starts at the
                // front.
                var position = _received.Length;
                _received.Position = position;
                stream.CopyTo(_received);
                _received.Position = 0;
                byte[] line;
                while ((line = _received.ReadToMarker(Cr)) != null)
                {
                    // The last byte of each line is the CR and is left out; Trim takes off an LF
                    // left at the start by a CR LF ending. For example, the bytes O K CR V A give
                    // the reply OK and keep VA.
                    _reply = Encoding.ASCII.GetString(line, 0, line.Length - 1).Trim('\n', '\r');
                    _replied.Set();
                }
                // The unfinished rest becomes the whole buffer, so the next chunk continues it: VA
                // followed by L CR gives the line VAL.
                var rest = _received.ReadToEnd();
                _received.SetLength(0);
                _received.Write(rest, 0, rest.Length);
            }
        }
    }
}
