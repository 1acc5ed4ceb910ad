/*
 * Runs a virtual liquid chromatograph that bridges a TCP server and a set of attached LC devices.
 * Incoming frames from each client are decoded into commands, which are either applied to the
 * target device or held in a mode buffer until a run-method command flushes them. Device,
 * parameter and settings changes flow back the other way: each becomes a serialized packet in a
 * shared write queue, and a background loop drains that queue to the connected clients. A 200 ms
 * timer tracks the minutes elapsed in the current stage and moves the start channel between its
 * stages. Stand-by, purge, stop and leak or over-pressure alarms are spread across the devices
 * that support each capability.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.CommonPM3.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.Converter.Logger;
using Rennodex.GCEmulator.Communication;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Helpers;
using Rennodex.VirtualChromatograph.Wrappers;
using Param = Rennodex.Panel.Common.Param;

namespace Rennodex.VirtualChromatograph
{
  [Serializable]
  public class LC : IDisposable
  {
    /// <summary>
    /// Despite its name, this value is only used as the modulus that wraps the start channel's Stop
    /// counter when an analysis ends on time.
    /// </summary>
    private const int CommandsPerPacket = 10;
    /// <summary>
    /// Period of the stage timer in milliseconds, so the stage time and stage are refreshed five
    /// times a second.
    /// </summary>
    private const int TimerInterval = 200;
    private readonly CommandSerializer _commandSerializer = new CommandSerializer( );
    private readonly MultithreadedServer _server;
    /// <summary>
    /// The start channel, the command set and the settings are built-in devices that always exist.
    /// Their parameters are always sent to clients, whatever the connection state of the external
    /// devices.
    /// </summary>
    private readonly StartChannel _startChannel = new StartChannel( );
    private readonly ChromatographCommands _chromatographCommands = new ChromatographCommands( );
    private readonly ChromatographSettings _chromatographSettings = new ChromatographSettings( );
    private readonly LcDeviceFinder _finder = new LcDeviceFinder( );
    private readonly Stopwatch _stopWatch = new Stopwatch( );
    /// <summary>
    /// Holds config commands that arrive between runs, keyed by device id, device number and
    /// parameter id, so a later value for the same parameter replaces an earlier one. OnRunMethod
    /// applies and clears them.
    /// </summary>
    private readonly ConcurrentDictionary<string, Command> _modeBuffer = new ConcurrentDictionary<string, Command>( );

    /// <summary>
    /// Each connected client gets its own frame processor, so a partial frame from one client is
    /// never mixed with bytes from another.
    /// </summary>
    private readonly ConcurrentDictionary<ClientStream, FrameProcessor> _frameProcessors =
      new ConcurrentDictionary<ClientStream, FrameProcessor>( );

    private readonly object _syncReceive = new object( );

    /// <summary>
    /// Config parameters with these ids bypass the mode buffer and are applied as soon as they
    /// arrive.
    /// </summary>
    private static readonly string[] ModeParamsExceptions = new[] {"Command", "SetupPacket.Command", "RunMethod", "Start", "Stop", "C"};
    private readonly ParamWriter _paramWriter = new ParamWriter( );
    /// <summary>
    /// Not started until the first run-method command, so IsReady stays false for any enabled
    /// device set until a method has run and five seconds have passed.
    /// </summary>
    private readonly Stopwatch _runMethodWatch = new Stopwatch( );

    private readonly ILcDevice[] _internalDevices;
    private readonly ObservableCollection<LcDeviceWrapper> _lcDevices;
    private readonly ConcurrentDictionary<string, ILcDevice> _deviceDictionary = new ConcurrentDictionary<string, ILcDevice>( );
    /// <summary>
    /// Created lazily by StandByKick and disposed once stand-by fires or becomes inactive; null
    /// means no countdown is running.
    /// </summary>
    private Timer _standByTimer;
    private readonly Timer _stageTimer;
    /// <summary>
    /// Null while no client needs data. WriteCommand creates it once a client is connected, and the
    /// disconnect handler can drop it after the last client leaves.
    /// </summary>
    private ConcurrentQueue<byte[]> _writeQueue;
    private MemoryStream _writeStream = new MemoryStream( 1024 );
    /// <summary>
    /// Set after OnStop has stopped the pumps so repeated stop requests do nothing; OnRunMethod
    /// clears it.
    /// </summary>
    private bool _pumpsStopped;
    /// <summary>
    /// The two alarm flags allow each alarm to fire only once per method run; OnRunMethod clears
    /// them.
    /// </summary>
    private bool _leakDetectedRised;
    private bool _overPressureRised;
    private bool _isSequenceStarted;
    private readonly FrameProcessor _defaultFrameProcessor = new FrameProcessor( );
    private readonly DiagnosticLogHelper _diagnosticLogHelper = new DiagnosticLogHelper( );

    public LC( )
    {
      _stopWatch.Start( );
      _startChannel.OnStart += OnStartAnalysis;
      _startChannel.OnStop += OnStopAnalysis;
      _startChannel.OnRunMethod += OnRunMethod;
      _startChannel.StageChanged += OnStageChanged;
      _chromatographCommands.OnReSendData += OnResendData;
      _chromatographCommands.OnPurge += OnPurge;
      _chromatographCommands.OnStopPurge += OnStopPurge;
      _chromatographCommands.OnPurgeDetector += OnPurgeDetector;
      _chromatographCommands.OnStopPurgeDetector += OnStopPurgeDetector;
      _chromatographCommands.OnStop += OnStop;
      _chromatographCommands.OnStandBy += OnStandBy;
      _chromatographCommands.OnDiagnostic += OnDiagnostic;
      _chromatographCommands.OnRunConfig += OnRunConfig;
      _chromatographCommands.OnSequenceStarted += OnSequenceStarted;
      _chromatographCommands.OnSequenceStopped += OnSequenceStopped;
      _chromatographCommands.SaveConfig += OnSaveConfig;
      _chromatographCommands.OnReboot += OnReboot;
      _chromatographSettings.StandByChanged += StandBySettingsChanged;
      // Built-in devices are searched before the external ones in GetDevice and are sent first by
      // GetAllCommands.
      _internalDevices = new ILcDevice[]
                           {
                             _startChannel,
                             _chromatographCommands,
                             _chromatographSettings
                           };

      _chromatographSettings.Parameters.CommandChanged += CommandChanged;
      _startChannel.Parameters.CommandChanged += CommandChanged;
      _startChannel.AnalysisTimeChanged += AnalysisTimeChanged;
      _startChannel.CorrectAnalysisTime += CorrectAnalysisTime;

      _lcDevices = new ObservableCollection<LcDeviceWrapper>( );
      _lcDevices.CollectionChanged += DevicesCollectionChanged;

      // Listens on every local interface at port 2010.
      _server = new MultithreadedServer
      {
        Ip = IPAddress.Any,
        Port = 2010
      };

      _server.DataReceived += ServerDataReceived;
      _server.OnClientConnected += ServerClientConnected;
      _server.OnClientDisconnected += ServerClientDisconnected;
      _server.OnStart += ServerOnStart;
      _server.OnStop += ServerOnStop;
      // The timer starts ticking at once, before the server runs; UpdateStage keeps the stage at
      // Off until the server is working.
      _stageTimer = new Timer(TimerTick);
      _stageTimer.Change(0, TimerInterval);
    }

    private void ServerOnStop(object sender, EventArgs e)
    {
    }

    private void ServerOnStart(object sender, EventArgs e)
    {
      // Sender loop that lasts as long as the server works. Each pass drains the current queue to
      // the clients, then sleeps 1 ms, so packets written on any thread go out in queue order.
      PanelThreadHelper.QueueUserWorkItem(
        ( ) =>
          {
            while (_server.IsWorking)
            {
              try
              {
                if (_server.Clients.Count == 0) continue;
                // Reads the field into a local because the disconnect handler may set it to null
                // while this loop is draining it.
                var queue = _writeQueue;
                if (queue == null) continue;
                while (queue.TryDequeue(out var packet))
                {
                  _server.Write(
                    new ArraySegment<byte>(packet));
                }
              }
              catch (Exception ex)
              {
                EventsLogger.Error(
                  this,
                  ex,
                  "{49837343-5CCB-4CAE-906F-190A3CF51B1C}");
              }
              finally
              {
                Thread.Sleep(1);
              }
            }
          });
    }

    private void OnReboot( )
    {
      // Reboot, save-config and run-config requests go only to devices that implement the matching
      // interface; all other devices ignore them.
      LcDevices
        .Select(d => d.LcDevice)
        .OfType<IPM3Device>( )
        .ProcessAll(d => { d.Reboot( ); });
    }

    private void OnSaveConfig( )
    {
      LcDevices
        .Select(d => d.LcDevice)
        .OfType<IPM3Device>( )
        .ProcessAll(d => { d.SaveConfig( ); });
    }

    private void OnRunConfig(object sender, EventArgs e)
    {
      LcDevices
        .Select(device => device.LcDevice)
        .OfType<ILcRunConfigDevice>( )
        .ProcessAll(d => { d.RunConfig( ); });
    }

    /// <summary>
    /// While a sequence runs, StandByKick disposes any stand-by countdown. When the sequence stops,
    /// a new countdown can begin.
    /// </summary>
    private void OnSequenceStopped(object sender, EventArgs e)
    {
      _isSequenceStarted = false;
      StandByKick( );
    }

    private void OnSequenceStarted(object sender, EventArgs e)
    {
      _isSequenceStarted = true;
      StandByKick( );
    }

    /// <summary>
    /// Invoked by a client's frame processor for each complete packet. It decodes the packet and
    /// runs every command on a task, waiting up to one second for each.
    /// </summary>
    private void PacketReaded(ArraySegment<byte> data)
    {
      if (data.Array == null) return;
      // Takes the first Count minus two bytes of the underlying array, so the packet's last two
      // bytes are never decoded. The segment's Offset is not applied.
      var datalist = _commandSerializer
        .ReadCommands(data.Array.Take(data.Count - 2))
        .ToArray( );
      foreach (var command in datalist)
      {
        var taskFactory = new TaskFactory( );
        var task = taskFactory.StartNew(( ) =>
                {
                  try
                  {
                    // Most config commands are only buffered here, so device settings change at
                    // the next run method rather than in the middle of a run.
                    if (command.Param.Type == ParamType.Config &&
                        ModeParamsExceptions.All(e => command.Param.Id != e))
                    {
                      // Example key: device id "P", number 2 and param "Flow" give "P2Flow".
                      _modeBuffer[
                          command.Device.Id
                          + command.Device.Number.ToString( )
                          + command.Param.Id] =
                        command;
                      // Analysis time is the exception: during an analysis it takes effect
                      // immediately and is also kept in the buffer for the next run.
                      if (command.Param.Id == "AnalysisTime" &&
                          _startChannel.Stage == Stage.Analysis)
                        ProcessCommand(command);
                      return;
                    }
                    ProcessCommand(command);
                  }
                  catch (Exception ex)
                  {
                    EventsLogger.Error(this, ex, "{65CB7DB5-44D8-498B-B358-B63EDEB1C6EE}");
                  }
                });
        // A timed-out command is logged, but its task keeps running, and the loop moves on to the
        // next command.
        if (!task.Wait(1000)) EventsLogger.Debug(this, "Command {0} TimedOut", command);
      }
    }

    /// <summary>
    /// Lengthens the analysis time so it covers every device program. For example, a requested 10
    /// with programs of 12 and 8 gives 12. With no programmable devices the requested time is
    /// returned unchanged.
    /// </summary>
    private double CorrectAnalysisTime(double time)
    {
      var programDevices = LcDevices.Select(dw => dw.LcDevice)
        .OfType<ILcProgrammableDevice>( )
        .ToArray( );
      if (programDevices.Length == 0) return time;
      return Math.Max(programDevices.Max(d => d.AnalysisTime), time);
    }

    private void OnStageTimeChanged(double minutes)
    {
      LcDevices
        .Select(lc => lc.LcDevice)
        .OfType<IStageTimeSubscriber>( )
        .ProcessAll(d => { d.StageTmeChanged(minutes); });
    }

    /// <summary>
    /// Devices receive the stage as its integer value. The stage clock then restarts, so CST
    /// measures time within the new stage.
    /// </summary>
    private void OnStageChanged(Stage obj)
    {
      LcDevices
        .Select(lc => lc.LcDevice)
        .OfType<ILcChromatographStageSubscriber>( )
        .ProcessAll(dev => dev.SetStage((int)obj));
      ResetStageTime( );
    }

    private void StandBySettingsChanged(object sender, EventArgs e)
    {
      StandByKick( );
    }

    private void AnalysisTimeChanged(double time)
    {
      foreach (var device in LcDevices.Where(d => d.LcDevice is ILcAnalysisTimeSubscriber))
      {
        ((ILcAnalysisTimeSubscriber)device.LcDevice).SetAnalysisTime(time);
      }
    }

    private void OnDiagnostic(object sender, EventArgs e)
    {
      foreach (var device in LcDevices
        .Select(device => device.LcDevice)
        .OfType<ILcDiagnosticSupport>( ))
      {
        device.Diagnostic( );
      }
    }

    /// <summary>
    /// Stops every stand-by capable device once. Later calls return early until OnRunMethod clears
    /// _pumpsStopped.
    /// </summary>
    private void OnStop(object sender, EventArgs e)
    {
      if (_pumpsStopped) return;
      foreach (var device in LcDevices
        .Select(device => device.LcDevice)
        .OfType<ILcStandBySupport>( ))
      {
        device.Stop( );
      }

      _pumpsStopped = true;
    }

    /// <summary>
    /// Starts, restarts or cancels the one-shot stand-by countdown. The settings timeout is in
    /// minutes; for example, 1.5 gives 1.5 × 60 × 1000 = 90000 ms, and the period of 0 means the
    /// timer fires once.
    /// </summary>
    private void StandByKick( )
    {
      // With stand-by switched off, or while a sequence runs, any pending countdown is cancelled.
      if (!_chromatographSettings.IsStandByActive || _isSequenceStarted)
      {
        if (_standByTimer != null)
        {
          _standByTimer.Dispose( );
          _standByTimer = null;
        }

        return;
      }
      // Once the stage is Ready, a running countdown is left alone. In every other stage, each
      // call resets it to the full timeout, so in practice stand-by counts from when the stage
      // became Ready.
      if (_startChannel.Stage == Stage.Ready && _standByTimer != null) return;
      if (_standByTimer == null) _standByTimer = new Timer(state => OnStandBy(null, null));
      _standByTimer.Change(
        (int)(_chromatographSettings.StandByTimeOut * 60 * 1000f),
        0);
    }

    /// <summary>
    /// Fires only from Ready. It switches the stage to Dfps, which UpdateStage does not override,
    /// and then puts every stand-by capable device into stand-by.
    /// </summary>
    private void OnStandBy(object sender, EventArgs e)
    {
      if (_startChannel.Stage != Stage.Ready) return;
      _startChannel.Stage = Stage.Dfps;
      foreach (var device in LcDevices
        .Select(device => device.LcDevice)
        .OfType<ILcStandBySupport>( ))
      {
        device.StandBy( );
      }
      _standByTimer?.Dispose( );
      _standByTimer = null;
    }

    private void OnPurge(object sender, EventArgs e)
    {
      // The purge state flags live in the settings device, which sends them to clients through its
      // CommandChanged event.
      _chromatographSettings.IsPurged = 1;
      foreach (var device in LcDevices
        .Select(device => device.LcDevice)
        .OfType<ILcPurgeSupport>( ))
      {
        device.Purge( );
      }
    }

    private void OnStopPurge(object sender, EventArgs e)
    {
      _chromatographSettings.IsPurged = 0;
      foreach (var device in LcDevices
        .Select(device => device.LcDevice)
        .OfType<ILcPurgeSupport>( ))
      {
        device.StopPurge( );
      }
    }

    private void OnStopPurgeDetector(object sender, EventArgs e)
    {
      _chromatographSettings.IsDetectorPurged = 0;
      foreach (var device in LcDevices
        .Select(device => device.LcDevice)
        .OfType<ILcPurgeDetectorSupport>( ))
      {
        device.StopPurge( );
      }
    }

    private void OnPurgeDetector(object sender, EventArgs e)
    {
      // A detector purge request is ignored during an analysis. Stopping a detector purge is
      // allowed at any time.
      if (_startChannel.Stage == Stage.Analysis) return;
      _chromatographSettings.IsDetectorPurged = 1;
      foreach (var device in LcDevices
        .Select(device => device.LcDevice)
        .OfType<ILcPurgeDetectorSupport>( ))
      {
        device.Purge( );
      }
    }

    /// <summary>
    /// Runs every 200 ms. CST holds the minutes since the last ResetStageTime and is passed to
    /// stage-time subscribers before the stage is re-evaluated.
    /// </summary>
    private void TimerTick(object state)
    {
      var elapsed = _stopWatch.Elapsed.TotalMinutes;
      _startChannel.CST = elapsed;
      OnStageTimeChanged(elapsed);
      UpdateStage( );
    }

    /// <summary>
    /// Stage order of precedence: Off when the server is down, then Analysis until its time runs
    /// out, then Dfps, which holds until a start, stop or run method replaces it, and otherwise
    /// Ready or NotReady from IsReady.
    /// </summary>
    private void UpdateStage( )
    {
      if (!_server.IsWorking)
      {
        _startChannel.Stage = Stage.Off;
        return;
      }
      // Called on every tick, so the stand-by countdown follows settings, sequence and stage
      // changes within 200 ms.
      StandByKick( );
      if (_startChannel.Stage == Stage.Analysis)
      {
        // CST and AnalysisTime are compared in minutes. When the time runs out, the stage becomes
        // NotReady and the Stop counter advances by one, wrapping from 9 to 0.
        if (_startChannel.CST > _startChannel.AnalysisTime)
        {
          _startChannel.Stage = Stage.NotReady;
          _startChannel.Stop = (_startChannel.Stop + 1) % CommandsPerPacket;
          ResetStageTime( );
        }
        return;
      }
      if (_startChannel.Stage == Stage.Dfps) return;
      _startChannel.Stage = IsReady
                              ? Stage.Ready
                              : Stage.NotReady;
    }

    /// <summary>
    /// Clients ask for a full resend. Buffered mode commands are discarded rather than applied, and
    /// then the full state is sent again.
    /// </summary>
    private void OnResendData(object sender, EventArgs e)
    {
      _modeBuffer.Clear( );
      SendAllCommands( );
    }

    private void OnStartAnalysis(object sender, EventArgs e)
    {
      // A start that arrives without ExternalStartEventArgs is handed to a connected autosampler
      // and the method returns. The analysis stage is entered only when a later external start
      // arrives while the stage is Ready.
      if (!(e is ExternalStartEventArgs))
      {
        EventsLogger.Debug(this, "External start");
        var device =
          LcDevices.FirstOrDefault(w => w.LcDevice is
                                          ILcAutosamplerDevice);
        if (device != null && device.Connection.IsConnected)
        {
          ((ILcPassiveDevice)device.LcDevice).StartAnalysis( );
          return;
        }
      }
      EventsLogger.Debug(this, "Start");
      ResetStageTime( );
      _startChannel.Stage = Stage.Analysis;
      // The stage is switched before the devices are started. The devices start in parallel on a
      // worker thread, so this handler does not wait for them. Every non-autosampler device is
      // cast to ILcPassiveDevice, so each one must implement it.
      PanelThreadHelper.QueueUserWorkItem(
        ( ) =>
          {
            Parallel.ForEach(
              LcDevices
                .Where(d => !(d.LcDevice is ILcAutosamplerDevice)),
              wrapper => { ((ILcPassiveDevice)
                  wrapper.LcDevice).StartAnalysis( ); });
          });
    }

    private void OnStopAnalysis(object sender, EventArgs e)
    {
      PanelThreadHelper.QueueUserWorkItem(
        ( ) =>
          {
            Parallel.ForEach(
              LcDevices
                .Where(d => !(d.LcDevice is ILcAutosamplerDevice)),
              wrapper => ((ILcPassiveDevice)
                wrapper.LcDevice).StopAnalysis( ));
          });
      _startChannel.Stage = Stage.NotReady;
      ResetStageTime( );
      EventsLogger.Debug(this, "Stop analysis");
    }

    /// <summary>
    /// Applies all buffered mode commands and then clears the buffer. It also resets the alarm,
    /// purge and pump-stop state, and restarts the five-second readiness delay that IsReady checks.
    /// </summary>
    private void OnRunMethod(object sender, EventArgs e)
    {
      _leakDetectedRised = false;
      _overPressureRised = false;
      _runMethodWatch.Reset( );
      _runMethodWatch.Start( );
      foreach (var key in _modeBuffer.ToArray( ))
      {
        ProcessCommand(key.Value);
      }

      _modeBuffer.Clear( );
      _chromatographSettings.IsPurged = 0;
      _chromatographSettings.IsDetectorPurged = 0;
      PanelThreadHelper.QueueUserWorkItem(
        ( ) =>
          {
            Parallel.ForEach(
              LcDevices
                .Where(d => !(d.LcDevice is ILcAutosamplerDevice)),
              wrapper => ((ILcPassiveDevice)wrapper.LcDevice).RunMethod( ));
          });
      _startChannel.Stage = Stage.NotReady;
      ResetStageTime( );
      _pumpsStopped = false;
      EventsLogger.Debug(this, "Run method");
    }

    public MultithreadedServer ServerPm3 => _server;

    private void ServerClientConnected(object sender, ClientStream clientstream)
    {
      // A new client gets its own frame processor before any data can be routed to it, and the
      // purge availability flags are computed from the enabled devices before the full state is
      // sent.
      _frameProcessors[clientstream] = new FrameProcessor
      {
        PacketReaded = PacketReaded
      };
      _chromatographSettings.IsPurgeAvailable =
        _lcDevices.Any(d => d.IsEnabled && d.LcDevice is ILcPurgeSupport)
          ? 1
          : 0;
      _chromatographSettings.IsPurgeDetectorAvailable =
        _lcDevices
          .Any(d => d.IsEnabled && d.LcDevice is ILcPurgeDetectorSupport)
          ? 1
          : 0;
      SendAllCommands( );
    }

    private void ServerClientDisconnected(object sender, ClientStream clientstream)
    {
      _frameProcessors.TryRemove(clientstream, out _);
      if (_server.Clients.Count == 0)
      {
        // When the last client leaves, a check is scheduled through LaunchTimer. If the server
        // still has no clients when the check runs, the queue is dropped and packets stop piling
        // up.
        PanelThreadHelper.LaunchTimer(
          ( ) =>
            {
              if (_server.Clients.Count == 0)
                _writeQueue = null;
            },
          0,
          1000 * 60);
      }
    }

    /// <summary>
    /// Sends the full state: built-in and connected device commands, then every PM3 parameter, and
    /// finally a device "N" number 1 command "CF" with the value 1. ParametersCount counts only the
    /// first group.
    /// </summary>
    private void SendAllCommands( )
    {
      if (!_server.IsWorking) return;
      if (_server.Clients.Count == 0) return;
      var commands = GetAllCommands( ).ToArray( );
      _chromatographSettings.ParametersCount = commands.Count( );
      foreach (var command in commands)
      {
        WriteCommand(command);
      }
      _lcDevices
        .Select(lc => lc.LcDevice)
        .OfType<IPM3Device>( )
        .SelectMany(d => d.Params.ToArray( ))
        .ToArray( )
        .ProcessAll(p => SendParam(p));
      var configCommand = new Command
      {
        Data = new Data
        {
          Item = 1,
          Type = DataType.IntegerAsString
        },
        Device = new Device
        {
          Id = "N",
          Number = 1
        },
        Param = new global::Rennodex.Panel.CommonPM3.Param
        {
          Id = "CF",
          Type = ParamType.Sample
        }
      };
      WriteCommand(configCommand);
    }

    private IEnumerable<Command> GetAllCommands( )
    {
      var commands = new List<Command>( );
      commands.AddRange(_internalDevices
        .SelectMany(device => device.Parameters,
          (device, param) => param.Command));
      // External device parameters are included only for enabled devices whose connection exists
      // and is connected.
      commands.AddRange(LcDevices
        .Where(d => d.IsEnabled && d.LcDevice != null && d.LcDevice.Connection != null &&
                    d.LcDevice.Connection.IsConnected)
        .SelectMany(lcDeviceWrapper => lcDeviceWrapper.LcDevice.Parameters,
          (lcDeviceWrapper, param) => param.Command));
      return commands;
    }

    /// <summary>
    /// Packs all the given commands into one framed packet. The shared stream is reused under its
    /// lock, so concurrent callers cannot interleave their bytes.
    /// </summary>
    private void WriteCommand(params Command[] commands)
    {
      lock (_writeStream)
      {
        // Rewinding without clearing means the buffer can hold stale bytes past Position, which is
        // why only Position bytes are taken.
        _writeStream.Position = 0;
        foreach (var command in commands)
        {
          _commandSerializer.WriteCommand(command, _writeStream);
        }
        var packet =
          _defaultFrameProcessor.CreatePacket(
            _writeStream.GetBuffer( ).Take((int)_writeStream.Position));
        // With no connected client and no existing queue, the packet is discarded rather than
        // queued.
        if (_server.Clients.Count > 0 && _writeQueue == null)
          _writeQueue = new ConcurrentQueue<byte[]>( );
        // The packet's bytes are copied into a standalone array before being queued.
        _writeQueue?.Enqueue(
          packet.Array
            .Skip(packet.Offset)
            .Take(packet.Count)
            .ToArray( ));
      }
    }

    private void ServerDataReceived(
      Stream stream,
      ClientStream clientStream)
    {
      // Received data is handled one call at a time across all clients. Data from a client without
      // a registered frame processor is ignored.
      lock (_syncReceive)
      {
        try
        {
          if (!_frameProcessors.TryGetValue(clientStream, out var frameProcessor)) return;
          stream.Position = 0;
          var buffer = new byte[stream.Length];
          stream.Read(buffer, 0, buffer.Length);
          frameProcessor.Read(new ArraySegment<byte>(buffer));
        }
        catch (Exception e)
        {
          EventsLogger.Error(this, e, "{64A7828B-468A-4397-8665-0A7F98CA19A8}");
        }
      }
    }

    /// <summary>
    /// Applies one incoming command to its device. PM3 devices are updated parameter by parameter;
    /// other devices have a property set by reflection. Errors are logged and do not propagate.
    /// </summary>
    private void ProcessCommand(Command command)
    {
      try
      {
        EventsLogger.Debug(this, "ProcessCommand+ '{0}'", command.ToString( ));
        // The lookup key joins device id and number, so id "P" with number 1 gives "P1".
        var key = command.Device.Id + command.Device.Number;
        var device = GetDevice(key);
        if (device == null) return;
        if (device is IPM3Device pm3Device)
        {
          var deviceParam = pm3Device.Params[command.Device.Id,
            command.Device.Number, command.Param.Id];
          // A parameter the device does not know is forwarded to the device as a raw command.
          if (deviceParam == null)
          {
            pm3Device.SendCommand(command);
            EventsLogger.Info(this, " !!!!!>>>>>>" + command.ToString( ));
            return;
          }
          try
          {
            // The change handler is detached while the value is set, so a value that came from a
            // client is not echoed back to it. The finally block reattaches the handler even if
            // setting fails.
            deviceParam.PropertyChanged -= Pm3ParamPropertyChanged;
            // The whole item list is used for program parameters, for Other-category samples, and
            // for multi-item data that is neither an event nor a vector; otherwise only the single
            // Item is used.
            var value = deviceParam.Info is ProgInfo ||
                        (deviceParam.Info.Category.HasFlag(ParamCategory.Other) &&
                         command.Param.Type == ParamType.Sample) ||
                        (command.Data.Items.Count > 1
                         && !deviceParam.Info.Category.HasFlag(ParamCategory.Event)
                         && !deviceParam.Info.Category.HasFlag(ParamCategory.Vector))
                          ? command.Data.Items
                          : command.Data.Item;
            switch (command.Param.Type)
            {
              case ParamType.Sample:
                deviceParam.Measured = value;
                break;
              case ParamType.Config:
              case ParamType.Regime:
                deviceParam.Assigned = value;
                break;
              case ParamType.Target:
                deviceParam.Controlled = value;
                break;
              case ParamType.Counter:
                // The value is unboxed as int, so this case requires that Item holds an int.
                deviceParam.Counter = (int)value;
                break;
              case ParamType.Info:
                deviceParam.AllowableValue = value;
                break;
              case ParamType.Warning:
                break;
            }
          }
          finally
          {
            deviceParam.PropertyChanged += Pm3ParamPropertyChanged;
          }
          return;
        }

        // The parameter is looked up by id first, then by the whole command.
        var param = device.Parameters[command.Param.Id] ??
                    device.Parameters[command];
        if (param == null) return;
        // Array properties get a new array with one element per data item, each converted to the
        // element type.
        if (param.Property.PropertyType.HasElementType &&
            !(param.Property.Value is string))
        {
          var type = param.Property.PropertyType.GetElementType( );
          var array = Array.CreateInstance(type, command.Data.Items.Count);
          for (var i = 0; i < array.Length; i++)
          {
            array.SetValue(
              Convert.ChangeType(command.Data.Items[i], type)
              ?? Activator.CreateInstance(type), i);
          }
          param.Property.Value = array;
        }
        else
        {
          param.Property.Value = command.Data.Item;
        }
      }
      catch (Exception exception)
      {
        EventsLogger.Error(this, exception, "{cba9119f-82e6-44bb-9f11-f69d9c51fc64}");
      }
      finally
      {
        EventsLogger.Debug(this, "ProcessCommand- '{0}'", command.ToString( ));
      }
    }

    /// <summary>
    /// Resolves a device key such as "P1". Built-in devices are found by scan and never cached,
    /// while external devices are cached until the device list or a wrapper changes.
    /// </summary>
    private ILcDevice GetDevice(string key)
    {
      if (!_deviceDictionary.TryGetValue(key, out var device))
      {
        device =
          _internalDevices.FirstOrDefault(
            d => d.Id + d.Parameters.DeviceNumber
                 == key);
        if (device != null) return device;
        var wrapper =
          _lcDevices.FirstOrDefault(
            d => d.LcDevice != null &&
                 d.LcDevice.Id + d.LcDevice.Parameters.DeviceNumber ==
                 key);
        if (wrapper == null) return null;
        device = wrapper.LcDevice;
        _deviceDictionary[key] = device;
      }
      return device;
    }

    /// <summary>
    /// Keeps subscriptions in step with the device list: added wrappers are renumbered and hooked
    /// up, removed ones are unhooked. A Reset notification carries neither list, so it only clears
    /// the cache.
    /// </summary>
    private void DevicesCollectionChanged(
      object sender,
      NotifyCollectionChangedEventArgs e)
    {
      _deviceDictionary.Clear( );
      if (e.NewItems != null)
      {
        foreach (var wrapper in e.NewItems.Cast<LcDeviceWrapper>( ))
        {
          CorrectDeviceNumber(wrapper);
          if (wrapper.LcDevice is IPM3Device pm3Device)
          {
            pm3Device.Params.CollectionChanged += Pm3DeviceCollectionChanged;
            // Each existing PM3 parameter is subscribed and sent immediately.
            pm3Device.Params.ToArray( ).ProcessAll(SubscribePm3Param);
          }
          wrapper.PropertyChanged += DevicePropertyChanged;
          wrapper.CommandChanged += CommandChanged;
          if (wrapper.Connection != null)
          {
            wrapper.Connection.Connected += LcDeviceConnected;
            wrapper.Connection.Disconnected += LcDeviceDisconnected;
          }

          if (wrapper.LcDevice is ILcExtStartDevice extStartDevice)
          {
            extStartDevice.OnExternalStart += ExteranlStart;
          }
          if (wrapper.LcDevice is ILcExtStopDevice extStopDevice)
          {
            extStopDevice.OnExternalStop += ExteranlStop;
          }
          if (wrapper.LcDevice is ILcLeakControlDevice leakDevice)
          {
            leakDevice.OnLeakDetected += LeakDetected;
          }
          if (wrapper.LcDevice is ILcOverPressureControlDevice pressureDevice)
          {
            pressureDevice.OnOverPressureDetected += OverPressureDetected;
          }
          if (wrapper.LcDevice is ILcProgrammableDevice progDevice)
          {
            progDevice.ProgramChanged += ProgramChanged;
          }
        }
      }
      if (e.OldItems != null)
      {
        foreach (var wrapper in e.OldItems.Cast<LcDeviceWrapper>( ))
        {
          wrapper.PropertyChanged -= DevicePropertyChanged;
          wrapper.CommandChanged -= CommandChanged;

          if (wrapper.LcDevice is IPM3Device pm3Device)
          {
            pm3Device.Params.CollectionChanged -= Pm3DeviceCollectionChanged;
            // Unsubscribing a parameter also sends a Remove command for it.
            pm3Device.Params.ToArray( ).ProcessAll(UnSubscribePm3Param);
          }

          if (wrapper.Connection != null)
          {
            wrapper.Connection.Connected -= LcDeviceConnected;
            wrapper.Connection.Disconnected -= LcDeviceDisconnected;
          }

          if (wrapper.LcDevice is ILcExtStartDevice extStartDevice)
          {
            extStartDevice.OnExternalStart -= ExteranlStart;
          }

          if (wrapper.LcDevice is ILcExtStopDevice extStopDevice)
          {
            extStopDevice.OnExternalStop -= ExteranlStop;
          }
          if (wrapper.LcDevice is ILcLeakControlDevice leakDevice1)
          {
            leakDevice1.OnLeakDetected -= LeakDetected;
          }
          if (wrapper.LcDevice is ILcOverPressureControlDevice pressureDevice1)
          {
            pressureDevice1.OnOverPressureDetected -= OverPressureDetected;
          }
          if (wrapper.LcDevice is ILcProgrammableDevice progDevice)
          {
            progDevice.ProgramChanged -= ProgramChanged;
          }
        }
      }
    }

    /// <summary>
    /// An external stop ends the run only while an analysis is in progress.
    /// </summary>
    private void ExteranlStop(object sender, EventArgs e)
    {
      if (_startChannel.Stage == Stage.Analysis)
      {
        OnStopAnalysis(this, EventArgs.Empty);
      }
    }

    private void Pm3DeviceCollectionChanged(
      object sender,
      NotifyCollectionChangedEventArgs e)
    {
      if (e.NewItems != null)
      {
        e.NewItems.OfType<Param>( ).ProcessAll(SubscribePm3Param);
      }
      if (e.OldItems != null)
      {
        e.OldItems.OfType<Param>( ).ProcessAll(UnSubscribePm3Param);
      }
    }

    private void SubscribePm3Param(Param param)
    {
      param.PropertyChanged += Pm3ParamPropertyChanged;
      SendParam(param);
    }

    /// <summary>
    /// Parameters with device id "H" or "C" are never sent by this method. With an explicit type,
    /// one command of that type is sent; otherwise one command is sent for each value that is not
    /// null.
    /// </summary>
    private void SendParam(Param param, ParamType? paramType = null)
    {
      if (param.Id.DeviceId == "H" || param.Id.DeviceId == "C") return;
      if (paramType != null)
      {
        WriteCommand(_paramWriter.ToCommand(param, paramType.Value));
        return;
      }
      if (param.Measured != null)
        WriteCommand(_paramWriter.ToCommand(param, ParamType.Sample));
      if (param.Controlled != null)
        WriteCommand(_paramWriter.ToCommand(param, ParamType.Target));
      if (param.Assigned != null)
      {
        if (param.Info.Category == ParamCategory.Mode)
          WriteCommand(_paramWriter.ToCommand(param, ParamType.Regime));
        else if (param.Info.Category == ParamCategory.Event)
          WriteCommand(_paramWriter.ToCommand(param, ParamType.Config));
        else
          WriteCommand(_paramWriter.ToCommand(param, ParamType.Config));
      }
      if (param.AllowableValue != null)
        WriteCommand(_paramWriter.ToCommand(param, ParamType.Info));
    }

    private void SendRemoveParam(Param param)
    {
      WriteCommand(_paramWriter.ToCommand(param, ParamType.Remove));
    }

    private void Pm3ParamPropertyChanged(
      object sender,
      PropertyChangedEventArgs e)
    {
      var param = (Param)sender;
      switch (e.PropertyName)
      {
        // A change to the assigned value is sent twice, once as Regime and once as Config.
        case nameof(param.Assigned):
          SendParam(sender as Param, ParamType.Regime);
          SendParam(sender as Param, ParamType.Config);
          break;
        case nameof(param.Measured):
          SendParam(sender as Param, ParamType.Sample);
          break;
        case nameof(param.Controlled):
          SendParam(sender as Param, ParamType.Target);
          break;
        case nameof(param.AllowableValue):
          SendParam(sender as Param, ParamType.Info);
          break;
        case nameof(param.Counter):
          SendParam(sender as Param, ParamType.Counter);
          break;
        case nameof(param.Wrong):
          SendParam(sender as Param, ParamType.Warning);
          break;
        default:
          SendParam(sender as Param);
          break;
      }
    }

    private void UnSubscribePm3Param(Param param)
    {
      param.PropertyChanged -= Pm3ParamPropertyChanged;
      SendRemoveParam(param);
    }

    private void ProgramChanged(ILcProgrammableDevice progDevice)
    {
      _startChannel.AnalysisTime = _startChannel.AnalysisTime;
    }

    /// <summary>
    /// Handles only the first leak report after a run method. It stops the pumps, reports the
    /// device's warning text as the measured value of a virtual system parameter "HplcLeak", and
    /// sets the Stop counter to 777.
    /// </summary>
    private void LeakDetected(ILcLeakControlDevice obj)
    {
      if (_leakDetectedRised) return;
      var message = "ВНИМАНИЕ! Обнаружена утечка устройством " +
                    ((ILcDevice)obj).Name + ". Остановка насосов.";
      EventsLogger.Info(this, message);

      OnStop(null, null);

      var virtualParam = new Param(
        "C",
        1,
        "HplcLeak",
        new ParamInfo(
          "C",
          "HplcLeak",
          new DeviceInfo("C", DeviceCategory.System, ""
          )));
      virtualParam.Measured = message;
      WriteCommand(_paramWriter.ToCommand(virtualParam, ParamType.Sample));
      SendParam(virtualParam, ParamType.Sample);

      _startChannel.Stop = 777;
      _leakDetectedRised = true;
    }

    /// <summary>
    /// Works the same way as LeakDetected for over-pressure, reusing the same virtual parameter and
    /// Stop value, with its own once-per-run flag.
    /// </summary>
    private void OverPressureDetected(ILcLeakControlDevice obj)
    {
      if (_overPressureRised) return;
      var message = "ВНИМАНИЕ! Обнаружено превышение давления устройством " +
                    ((ILcDevice)obj).Name + ". Остановка насосов.";
      EventsLogger.Info(this, message);

      OnStop(null, null);

      var virtualParam = new Param(
        "C",
        1,
        "HplcLeak",
        new ParamInfo(
          "C",
          "HplcLeak",
          new DeviceInfo("C", DeviceCategory.System, ""
          )));
      virtualParam.Measured = message;
      WriteCommand(_paramWriter.ToCommand(virtualParam, ParamType.Sample));
      SendParam(virtualParam, ParamType.Sample);

      _startChannel.Stop = 777;
      _overPressureRised = true;
    }

    /// <summary>
    /// The wrapper is found by matching connection instances. Its diagnostic Rx/Tx logging is
    /// detached and its log writer is destroyed.
    /// </summary>
    private void LcDeviceDisconnected(object sender, EventArgs e)
    {
      var wrapper = LcDevices.FirstOrDefault(d => d.LcDevice.Connection == sender);
      if (wrapper == null) return;
      if (!(wrapper.LcDevice is ILcDiagnosticsLogSupport device)) return;
      device.Rx -= DeviceRx;
      device.Tx -= DeviceTx;
      _diagnosticLogHelper.DestroyWriter(device);
    }

    private void ExteranlStart(object sender, EventArgs e)
    {
      if (_startChannel.Stage == Stage.Ready) OnStartAnalysis(sender, new ExternalStartEventArgs( ));
    }

    /// <summary>
    /// A device that connects gets diagnostic logging if it supports it, and the full state is sent
    /// again so clients see its parameters.
    /// </summary>
    private void LcDeviceConnected(object sender, EventArgs e)
    {
      var wrapper = LcDevices
        .FirstOrDefault(d => d.LcDevice.Connection == sender);
      if (wrapper == null) return;
      if (wrapper.LcDevice is ILcDiagnosticsLogSupport device)
      {
        device.Rx += DeviceRx;
        device.Tx += DeviceTx;
      }
      SendAllCommands( );
    }

    private void DeviceTx(
      ILcDiagnosticsLogSupport device,
      ArraySegment<byte> data,
      string message)
    {
      _diagnosticLogHelper.Write(device, DiagnosticType.Tx, data, message);
    }

    private void DeviceRx(
      ILcDiagnosticsLogSupport device,
      ArraySegment<byte> data,
      string message)
    {
      _diagnosticLogHelper.Write(device, DiagnosticType.Rx, data, message);
    }

    /// <summary>
    /// Command changes raised while the server is not working are dropped, not queued.
    /// </summary>
    private void CommandChanged(object sender, Command command)
    {
      if (!_server.IsWorking) return;
      WriteCommand(command);
    }

    private void DevicePropertyChanged(
      object sender,
      PropertyChangedEventArgs e)
    {
      // The device cache is cleared on any wrapper property change. Renumbering happens only when
      // the wrapped device itself is replaced.
      _deviceDictionary.Clear( );
      if (e.PropertyName != "LcDevice") return;
      if (!(sender is LcDeviceWrapper device)) return;
      CorrectDeviceNumber(device);
    }

    /// <summary>
    /// Gives the wrapper the smallest positive index that no other wrapper with the same Id uses.
    /// For example, if the others hold 1, 2 and 4, the wrapper gets 3.
    /// </summary>
    private void CorrectDeviceNumber(LcDeviceWrapper device)
    {
      if (device == null) return;
      var indexes = _lcDevices.Where(d => d.Id == device.Id && !ReferenceEquals(d, device))
        .OrderBy(d => d.Index)
        .Select(d => d.Index)
        .ToArray( );
      var number = 1;
      while (indexes.Contains(number))
        number++;
      device.Index = number;
    }

    /// <summary>
    /// True when no device is enabled. Otherwise every enabled wrapper needs a device that is a
    /// ready ILcPassiveDevice, and more than five seconds must have passed since the last run
    /// method.
    /// </summary>
    public bool IsReady
    {
      get
      {
        var devices = LcDevices
          .Where(d => d.IsEnabled)
          .ToArray( );
        if (devices.Length == 0) return true;
        return devices.All(lcd => lcd.LcDevice != null && ((ILcPassiveDevice)lcd.LcDevice).IsReady) &&
               _runMethodWatch.Elapsed.TotalSeconds > 5;
      }
    }

    public ObservableCollection<LcDeviceWrapper> LcDevices => _lcDevices;

    /// <summary>
    /// Restarts the clock behind CST and zeroes CST at once, so it does not show the old stage's
    /// time before the next tick.
    /// </summary>
    private void ResetStageTime( )
    {
      _stopWatch.Restart( );
      _startChannel.CST = 0;
    }
    /// <summary>
    /// Disposes every attached device that implements IDisposable, working from a snapshot of the
    /// list.
    /// </summary>
    public void Dispose( )
    {
      LcDevices.ToArray( )
        .Select(dw => dw.LcDevice)
        .ProcessAll(d => (d as IDisposable)?.Dispose( ));
    }
  }
}
