/*
 * Presents two SinglePumpDevice instances to the host as one pump. Most commands are forwarded to
 * both pumps, and their raw Rx/Tx traffic is re-raised with the pump's list index. Per-pump
 * packets are grouped into aggregate packet objects: pump 0 alone feeds the "I" info, state and
 * diagnostic-result packets, pump 1 alone feeds the "II" ones, and the config, mode, calibration
 * and compressibility packets take both. A ProgramManager holds both pumps' mode packets and asks,
 * by pump index, for packets to be sent. Changes on the two state packets are turned into total
 * flow, per-pump flow percentages A and B, and mean pressure.
 */
using Rennodex.GCEmulator.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Pump;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using NotifyPropertyChanged = Rennodex.VirtualChromatograph.Common.Helpers.NotifyPropertyChanged;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Resources = Rennodex.VirtualChromatograph.Rennodex.Properties.Resources;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    public class Device : NotifyPropertyChanged,
        ILcDevice, ILcDiagnosticsLogSupport, ILcRemoteDevice,
        ILcPassiveDevice, ILcPurgeSupport, ILcDiagnosticSupport, ILcStandBySupport, ILcProgrammableDevice,
        ILcLeakControlDevice, ILcExtStartDevice
    {
        /// <summary>
        /// Index 0 is the pump reported as A and index 1 as B. IsReady, the ProgramManager wiring
        /// and the Take(1)/Skip(1) packet split all need exactly two entries in this order.
        /// </summary>
        private List<SinglePumpDevice> _devices;
        private readonly InfoPacketI _infoPacketI;
        private readonly InfoPacketII _infoPacketII;
        private readonly ConfigPacket _configPacket;
        private readonly ModeIPacket _modeIPacket;
        private readonly ModeIIPacket _modeIIPacket;
        private readonly ModeIIIPacket _modeIIIPacket;
        private readonly InitPacket _initPacket;
        private readonly StatePacketI _statePacketI;
        private readonly StatePacketII _statePacketII;
        private readonly DiagnosticConfigPacket _diagnosticConfigPacket;
        private readonly DiagnosticResultPacketI _diagnosticResultPacketI;
        private readonly DiagnosticResultPacketII _diagnosticResultPacketII;
        private readonly CommandPacket _commandPacket;
        private readonly CommandCalibrationPacket _commandCalibrationPacket;
        private readonly CompressibilityCompensationPacket _compressibilityCompensationPacket;
        private readonly ProgramManager _programManager;

        public Device()
        {
            _devices = new List<SinglePumpDevice>
            {
                new SinglePumpDevice(),
                new SinglePumpDevice()
            };
            // Each pump's traffic events are hooked so that this device can re-raise them under
            // its own identity.
            _devices.ProcessAll(d =>
            {
                d.Rx += DeviceRx;
                d.Tx += DeviceTx;
            });
            // The connection receives a new array holding the same two pump objects.
            Connection = new Connection(_devices.ToArray());

            // Take(1) picks pump 0 and Skip(1) picks pump 1, so each "I"/"II" pair splits the two
            // pumps' packets into one object per pump.
            _infoPacketI = new InfoPacketI(_devices.Take(1).Select(d => d._infoPacket).ToArray());
            _infoPacketII = new InfoPacketII(_devices.Skip(1).Select(d => d._infoPacket).ToArray());
            _configPacket = new ConfigPacket(_devices.Select(d => d._configPacket).ToArray());
            _modeIPacket = new ModeIPacket(_devices.Select(d => d._modeIPacket).ToArray());
            _modeIIPacket = new ModeIIPacket(_devices.Select(d => d._modeIIPacket).ToArray());
            _modeIIIPacket = new ModeIIIPacket(_devices.Select(d => d._modeIIIPacket).ToArray());
            _statePacketI = new StatePacketI(_devices.Take(1).Select(d => d._statePacket).ToArray());
            _statePacketII = new StatePacketII(_devices.Skip(1).Select(d => d._statePacket).ToArray());
            _diagnosticConfigPacket = new DiagnosticConfigPacket(_devices.Select(d => d._diagnosticConfigPacket).ToArray());
            _diagnosticResultPacketI = new DiagnosticResultPacketI(_devices.Take(1).Select(d => d._diagnosticResultPacket).ToArray());
            _diagnosticResultPacketII = new DiagnosticResultPacketII(_devices.Skip(1).Select(d => d._diagnosticResultPacket).ToArray());
            _commandCalibrationPacket = new CommandCalibrationPacket(_devices.Select(d => d._commandCalibrationPacket).ToArray());
            _compressibilityCompensationPacket = new CompressibilityCompensationPacket(_devices.Select(d => d._compressibilityCompensationPacket).ToArray());
            // The first three mode packets belong to pump 0 and the last three to pump 1. The
            // index passed with NeedSendPackets selects the target in _devices.
            _programManager = new ProgramManager(
                _devices[0]._modeIPacket, _devices[0]._modeIIPacket, _devices[0]._modeIIIPacket,
                _devices[1]._modeIPacket, _devices[1]._modeIIPacket, _devices[1]._modeIIIPacket);
            _programManager.NeedSendPackets += ProgramManagerNeedSendPackets;
            _programManager.PropertyChanged += ProgramManagerPropertyChanged;

            // Every object whose parameters are exposed is listed here together with this device,
            // under the plugin's Id.
            Parameters = new FlatParams(new object[]
            {
                this,
                _infoPacketI,
                _infoPacketII,
                _configPacket,
                _modeIPacket,
                _modeIIPacket,
                _modeIIIPacket,
                _statePacketI,
                _statePacketII,
                _diagnosticConfigPacket,
                _diagnosticResultPacketI,
                _diagnosticResultPacketII,
                _commandCalibrationPacket,
                _compressibilityCompensationPacket,
                _programManager
            }, Id);

            // These subscriptions are made last, after all aggregate packets exist, so the
            // handlers can read both state packets.
            _statePacketI.PropertyChanged += StatePropertyChanged;
            _statePacketII.PropertyChanged += StatePropertyChanged;
            _infoPacketI.PropertyChanged += InfoPropertyChanged;
            _infoPacketII.PropertyChanged += InfoPropertyChanged;
        }

        private void InfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Serial is joined from both pumps, so any info change is reported as a change of
            // Serial, whatever property changed.
            RaisePropertyChanged(new string[] { nameof(Serial) });
        }

        /// <summary>
        /// The pump's own message is replaced by its list index, and the sender is replaced by this
        /// device.
        /// </summary>
        private void DeviceTx(ILcDiagnosticsLogSupport arg1, System.ArraySegment<byte> arg2, string arg3)
        {
            var d = arg1 as SinglePumpDevice;
            Tx?.Invoke(this, arg2, string.Format("Index: {0}", _devices.IndexOf(d)));
        }

        private void DeviceRx(ILcDiagnosticsLogSupport arg1, System.ArraySegment<byte> arg2, string arg3)
        {
            var d = arg1 as SinglePumpDevice;
            Rx?.Invoke(this, arg2, string.Format("Index: {0}", _devices.IndexOf(d)));
        }

        private void ProgramManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ProgramChanged?.Invoke(this);
        }

        /// <summary>
        /// i must be 0 or 1. Packets go to that pump one at a time, in the order given.
        /// </summary>
        private void ProgramManagerNeedSendPackets(IEnumerable<IPacket> packets, int i)
        {
            foreach(var p in packets)
            {
                _devices[i]?.SendPacket(p);
            }
        }

        /// <summary>
        /// Flow and pressure are handled separately by property name. For example, flows of 1.5 and
        /// 0.5 give a Flow of 2.0, an A of 75 and a B of 25. Pressures of 10 and 14 give a Pressure
        /// of 12.
        /// </summary>
        private void StatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == FlowPropertyName)
            {
                Flow = _statePacketI.Flow + _statePacketII.Flow;
                // With zero total flow, 0 * 100 / 0 would give NaN, so both shares are set to 0
                // instead.
                if (Flow == 0)
                {
                    A = 0;
                    B = 0;
                }
                else
                {
                    A = _statePacketI.Flow * 100 / Flow;
                    B = _statePacketII.Flow * 100 / Flow;
                }
            }

            if(e.PropertyName == PressurePropertyName)
            {
                Pressure = (_statePacketI.Pressure + _statePacketII.Pressure) / 2;
            }
        }
        
        /// <summary>
        /// Total flow of both pumps. In this class only StatePropertyChanged writes it.
        /// </summary>
        [MeasuredParameter(Alias = FlowPropertyName)]
        public double Flow
        {
            get { return _Flow; }
            set
            {
                SetProperty(ref _Flow, value, FlowPropertyName);
            }
        }
        /// <summary>
        /// The same constant is compared with the state packets' change names, so their flow
        /// property must have this exact name.
        /// </summary>
        public const string FlowPropertyName = "Flow";
        private double _Flow;

        [MeasuredParameter(Alias = PressurePropertyName)]
        public double Pressure
        {
            get { return _pressure; }
            set { SetProperty(ref _pressure, value, PressurePropertyName); }
        }
        /// <summary>
        /// Also used to match the state packets' pressure change notifications.
        /// </summary>
        public const string PressurePropertyName = "Pressure";
        private double _pressure;
        
        /// <summary>
        /// Pump 0's share of the total flow, in percent.
        /// </summary>
        [MeasuredParameter(Alias = APropertyName)]
        public double A
        {
            get { return _a; }
            set { SetProperty(ref _a, value, APropertyName); }
        }
        public const string APropertyName = "A";
        private double _a;

        /// <summary>
        /// Pump 1's share of the total flow, in percent. A and B add up to 100 when there is flow.
        /// </summary>
        [MeasuredParameter(Alias = BPropertyName)]
        public double B
        {
            get { return _b; }
            set { SetProperty(ref _b, value, BPropertyName); }
        }
        public const string BPropertyName = "B";
        private double _b;

        /// <summary>
        /// This shares the plugin's constant, so Parameters and the plugin carry the same
        /// identifier.
        /// </summary>
        public string Id => DevicePlugin.ID;
        public string Name => Resources.MultiplePumpDevicePlugin_Name;

        public FlatParams Parameters { get; set; }

        /// <summary>
        /// Sent to pump 0 first, then to pump 1. The same holds for the other forwarding commands
        /// below.
        /// </summary>
        public void StartAnalysis()
        {
            _devices.ProcessAll(d => d.StartAnalysis());
        }

        public void StopAnalysis()
        {
            _devices.ProcessAll(d => d.StopAnalysis());
        }

        public void RunMethod()
        {
            _devices.ProcessAll(d => d.RunMethod());
        }

        /// <summary>
        /// Reading this property has side effects. It refreshes both disconnect warnings, and when
        /// exactly one pump is disconnected it stops the one still connected. For example, if A is
        /// connected and B is not, A is stopped, and the result is still the AND of both pumps'
        /// readiness.
        /// </summary>
        public bool IsReady
        {
            get
            {
                ADisconnected = !_devices[0].Connection.IsConnected;
                BDisconnected = !_devices[1].Connection.IsConnected;
                if (ADisconnected != BDisconnected)
                {
                    _devices
                        .Where(d => d.Connection.IsConnected)
                        .ProcessAll(d => d.Stop());
                }

                return _devices.All(d => d.IsReady);
            }
        }

        public ILcConnection Connection { get; private set; }

        /// <summary>
        /// Pump serials 101 and 102, for example, give "101; 102".
        /// </summary>
        public string Serial => string.Join("; ", _devices.Select(d => d.Serial));

        /// <summary>
        /// Rx and Tx are raised with this device as the sender.
        /// </summary>
        public event System.Action<ILcDiagnosticsLogSupport, System.ArraySegment<byte>, string> Rx;

        public event System.Action<ILcDiagnosticsLogSupport, System.ArraySegment<byte>, string> Tx;

        /// <summary>
        /// Only pumps whose last reported flow is above zero are purged. StopPurge, by contrast,
        /// goes to both.
        /// </summary>
        public void Purge()
        {
            _devices
                .Where(d => d._statePacket.Flow > 0)
                .ProcessAll(d => d.Purge());
        }

        public void StopPurge()
        {
            _devices.ProcessAll(d => d.StopPurge());
        }

        public void Diagnostic()
        {
            _devices.ProcessAll(d => d.Diagnostic());
        }

        public void StandBy()
        {
            _devices.ProcessAll(d => d.StandBy());
        }

        public void Stop()
        {
            _devices.ProcessAll(d => d.Stop());
        }

        /// <summary>
        /// Taken from the program manager on each read.
        /// </summary>
        public double AnalysisTime => _programManager.GetAnalysisTime();

        /// <summary>
        /// Raised for any property change of the program manager, whatever the property.
        /// </summary>
        public event System.Action<ILcProgrammableDevice> ProgramChanged;

        /// <summary>
        /// A handler added here is attached to each pump directly, so it can run once for each
        /// pump's event. Removing it detaches it from both pumps.
        /// </summary>
        public event System.Action<ILcLeakControlDevice> OnLeakDetected
        {
            add
            {
                _devices.ProcessAll(d => d.OnLeakDetected += value);
            }
            remove
            {
                _devices.ProcessAll(d => d.OnLeakDetected -= value);
            }
        }

        /// <summary>
        /// Subscription is passed to both pumps, the same way as OnLeakDetected.
        /// </summary>
        public event System.EventHandler OnExternalStart
        {
            add
            {
                _devices.ProcessAll(d => d.OnExternalStart += value);
            }
            remove
            {
                _devices.ProcessAll(d => d.OnExternalStart -= value);
            }
        }

        /// <summary>
        /// In this class, only the IsReady getter writes this value and BDisconnected.
        /// </summary>
        public const string ADisconnectedPropertyName = "ADisconnected";
        private bool _aDisconnected = false;
        [WarningParameter(Alias = ADisconnectedPropertyName)]
        public bool ADisconnected
        {
            get { return _aDisconnected; }
            set { SetProperty(ref _aDisconnected, value, ADisconnectedPropertyName); }
        }

        public const string BDisconnectedPropertyName = "BDisconnected";
        private bool _bDisconnected = false;
        [WarningParameter(Alias = BDisconnectedPropertyName)]
        public bool BDisconnected
        {
            get { return _bDisconnected; }
            set { SetProperty(ref _bDisconnected, value, BDisconnectedPropertyName); }
        }

        private readonly object _syncReceive = new object();
        private byte[] _bufferTale = new byte[0];

        /// <summary>
        /// This is 2, the pumps created in the constructor.
        /// </summary>
        public int Count => _devices.Count;

        private string _aName = "A";
        [ConfigParameter(Alias = "AName")]
        public string AName
        {
            get { return _aName; }
            set { SetProperty(ref _aName, value, "AName"); }
        }


        /// <summary>
        /// Config parameter with the default "B", reported under the alias "BName".
        /// </summary>
        private string _bName = "B";
        [ConfigParameter(Alias = "BName")]
        public string BName
        {
            get { return _bName; }
            set { SetProperty(ref _bName, value, "BName"); }
        }
    }
}
