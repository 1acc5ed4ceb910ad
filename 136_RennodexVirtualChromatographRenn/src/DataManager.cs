/*
 * Links the panel to the autosampler model. Panel strings under 20 characters are decoded as
 * commands and run on a separate task. Longer strings are deserialized into the shared
 * AutoSamplerModel, and DataToPanel serializes that model back. CommandHandler turns most commands
 * into frames queued on CommandProcessor, or sets its methodState, while RunMethod and
 * RunProgMethod each run a whole method under _runLock. PacketManager runs the fixed stage
 * sequence picked by the model's Mode flags, and ProgPacketManager walks the programmed command
 * tree through the recursive ModeCommandHandler. Both report progress through Status.DeviceStage
 * and finish with PostMethodOperation's needle, carriage and finish steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager.LASData;

namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager
{
    /// <summary>
    /// Each instance owns one CommandProcessor and its model, and uses two locks: this object for
    /// panel input and output, and _runLock for method runs.
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// Holds the AutoSamplerModel under Processing. Every frame this class builds goes to its
        /// EnqueueCommand, and its methodState is what the Pause, Resume, Start and Stop commands
        /// change.
        /// </summary>
        public readonly CommandProcessor CommandProcessor;
        public delegate void DataHandler(String command);
        /// <summary>
        /// The constructor subscribes CommandHandler, and only DataFromPanel raises the event, on a
        /// separate task it doesn't wait for.
        /// </summary>
        public event DataHandler PanelCommandHandler;
        /// <summary>
        /// True when the caller supplied its own model; long panel strings are then refused instead
        /// of being deserialized into that model.
        /// </summary>
        private readonly Boolean _isExternalStorage=false;
        private readonly Boolean _isInternalProtocolBuilder = false;
        /// <summary>
        /// A panel string shorter than this is a command; one of 20 characters or more is a
        /// serialized model.
        /// </summary>
        private int commandLengthLimit = 20;
        /// <summary>
        /// Index into _cyclesNums of the repeat level ModeCommandHandler is running; 0 is the
        /// top-level program.
        /// </summary>
        private Byte _incloseDeep;
        /// <summary>
        /// Stack of repeat counts, one per nesting level. The base entry 1 makes the top-level list
        /// run once, and it stays because ModeCommandHandler pops only while more than one entry is
        /// stacked.
        /// </summary>
        private readonly List<byte> _cyclesNums = new List<Byte>{1};
        /// <summary>
        /// Target last reported by CarriagePositioning and used by Intake and Outtake. It isn't
        /// reset between runs, so a program that never positions the carriage uses the value left
        /// by an earlier run, or the enum default.
        /// </summary>
        private SyringeDestinationType _destination;
        /// <summary>
        /// Held while a method or programmed sequence runs so only one runs at a time.
        /// </summary>
        private readonly object _runLock = new object();
        /// <summary>
        /// Set when a programmed step returns false so every nesting level stops.
        /// </summary>
        private Boolean _progFailed;

        /// <summary>
        /// Catalogue of programmable commands, one entry per AsModeCommandId member, filled by
        /// Commands().
        /// </summary>
        public List<IAsModeCommand> AsCommands = new List<IAsModeCommand>();

        /// <summary>
        /// Passing a model makes it the shared model and turns on external storage. With null, a
        /// new AutoSamplerModel is created and long panel strings can overwrite it.
        /// </summary>
        public DataManager(AutoSamplerModel model=null, Boolean isInternalProtocolBuilder=false)
        {
            Commands();
            if (model!=null)
            {
                _isExternalStorage = true;
            }

            _isInternalProtocolBuilder = isInternalProtocolBuilder;
            CommandProcessor =
                new CommandProcessor
                    {
                        Processing = {IsInternalProtocolbuilder = _isInternalProtocolBuilder, AutoSamplerModel = model ?? new AutoSamplerModel()}
                    };
            // DataFromPanel raises this event, so commands reach CommandHandler without any
            // outside subscriber.
            PanelCommandHandler += CommandHandler;
        }
        ~DataManager()
        {
            PanelCommandHandler -= CommandHandler;
        }

        /// <summary>
        /// Adds one entry per enum member, with its description as text and an empty second
        /// argument. Each call appends a full new set, so calling it again after construction
        /// duplicates the catalogue.
        /// </summary>
        public void Commands()
        {
            foreach(var member in Enum.GetNames(typeof(AsModeCommandId)))
            {
                var buffer = (AsModeCommandId)Enum.Parse(typeof(AsModeCommandId), member, true);
                var cmd = new AsModeCommand(buffer.GetDescription(),"")
                              {
                                  CommandId = buffer
                              };
                AsCommands.Add(cmd);
            }
        }

        /// <summary>
        /// Returns true only when str was taken as a command, and that command may not have run
        /// yet. A longer string returns false whether it was deserialized or refused. str must not
        /// be null, since its Length is read first.
        /// </summary>
        public Boolean DataFromPanel(String str)
        {
            lock (this)
            {
                // Example: a 6-character string is a command, while a 20-character one goes on to
                // deserialization.
                if (str.Length < commandLengthLimit)
                {
                    if (PanelCommandHandler != null)
                    {
                        Task.Factory.StartNew(
                            () =>
                                {
                                    PanelCommandHandler(str);
                                });
                    }
                    return true;
                }
                if (_isExternalStorage)
                {
                    return false;
                }
                // Deserialize gets a predicate that is false only for the model's Initialization,
                // DiagnosticResults and Status parts and true for any other part.
                CommandProcessor.Processing.AutoSamplerModel.Deserialize(str, (part ) =>
                                                                                           part != CommandProcessor.Processing.AutoSamplerModel.Initialization &&
                             part != CommandProcessor.Processing.AutoSamplerModel.DiagnosticResults &&
                             part != CommandProcessor.Processing.AutoSamplerModel.Status);
                return false;
            }
        }

        /// <summary>
        /// Runs on the task started by DataFromPanel. The first decoded byte is the CommandId.
        /// ResetCounters, and any id with no case, does nothing.
        /// </summary>
        private void CommandHandler(String command)
        {
            var commandData = CommandHelper.CommandDecoder(command);
            var com = (CommandId)commandData[0];
            
            switch (com)
            {
                case CommandId.Init:
                    {
                        var frame = CommandProcessor.Processing.InfoRequestFrameBuilder();
                        CommandProcessor.EnqueueCommand(new CommandStructure(frame, "Init request"));
                    }
                    break;
                case CommandId.RunMethod:
                    {
                        // Holding _runLock for the whole method makes a second RunMethod or
                        // RunProgMethod, arriving on another task, wait until this run and its
                        // post-method steps have returned.
                        lock (_runLock)
                        {
                            CommandProcessor.methodState=MethodFlowState.Run;
                            PacketManager();
                        }
                        break;
                    }
                // Pause, Resume, Start and Stop only set methodState and don't take _runLock, so
                // they can be handled while a run holds it.
                case CommandId.Pause:
                    {
                        CommandProcessor.methodState = MethodFlowState.Pause;
                        break;
                    }
                case CommandId.Resume:
                    {
                        CommandProcessor.methodState = MethodFlowState.Resume;
                        break;
                    }
                case CommandId.Start:
                    {
                        CommandProcessor.methodState = MethodFlowState.Start;
                        break;
                    }
                case CommandId.Stop:
                    {
                        CommandProcessor.methodState = MethodFlowState.Stop;
                        break;
                    }
                case CommandId.Calibration:
                    {
                        // For a decoded command of three or more bytes, the id byte is dropped and
                        // the rest is the calibration payload; for example, [id, 5, 9] gives [5,
                        // 9].
                        var commandList = new List<Byte>();
                        if (commandData.Length >=3)
                        {
                            commandList.AddRange(commandData);
                        }
                        commandList.RemoveAt(0);
                        var frame = CommandProcessor.Processing.CalibrationFrameBuilder(commandList.ToArray());
                        CommandProcessor.EnqueueCommand(new CommandStructure(frame, "Calibration"));
                    }
                    break;
                // WorkMode, ServiceMode and TapAPosition all build their frame from the id byte
                // alone, with no payload.
                case CommandId.WorkMode:
                case CommandId.ServiceMode:
                case CommandId.TapAPosition:
                    {
                        var frame = CommandProcessor.Processing.CommandFrameBuilder(commandData[0]);
                        CommandProcessor.EnqueueCommand(new CommandStructure(frame, "Tap position"));
                    }
                    break;
              
                case CommandId.Diagnostics:
                    {
                        var frame = CommandProcessor.Processing.DiagnosticsFrameBuilder();
                        CommandProcessor.EnqueueCommand(new CommandStructure(frame, "Diagnostics"));
                    }
                    break;
                case CommandId.TapBPosition:
                    {
                        var frame = CommandProcessor.Processing.CommandFrameBuilder(commandData[0]);
                        CommandProcessor.EnqueueCommand(new CommandStructure(frame, "Tap position"));
                    }
                    break;
                case CommandId.RunTest:
                    {
                        // RunTest takes every byte after the id with no length check, so a lone id
                        // byte gives an empty payload.
                        var commandList = new List<Byte>();
                        commandList.AddRange(commandData);
                        commandList.RemoveAt(0);
                        var frame = CommandProcessor.Processing.TestFrameBuilder(commandList.ToArray());
                        CommandProcessor.EnqueueCommand(new CommandStructure(frame, "Device test"));
                    }
                    break;
                case CommandId.RunProgMethod:
                    {
                        lock (_runLock)
                        {
                            CommandProcessor.methodState = MethodFlowState.Run;
                            ProgPacketManager();
                        }
                        break;
                    }
                case CommandId.ResetCounters:
                    {
      
                        break;
                    }
            }
        }

        /// <summary>
        /// Takes the same lock as DataFromPanel, so serialization never runs during that method's
        /// deserialization of panel data.
        /// </summary>
        public String DataToPanel()
        {
            lock (this)
            {
                
                return CommandProcessor.Processing.AutoSamplerModel.Serialize();
            }
        }
        
        /// <summary>
        /// Runs one fixed-sequence method: the configuration frame first, then each stage the Mode
        /// flags enable, in the order below. Each stage sets DeviceStage before calling
        /// CommandProcessor. A false result returns at once, skipping later stages and
        /// PostMethodOperation, so DeviceStage is left at the stage that failed.
        /// </summary>
        private void PacketManager()
        {
            var configurationFrame = CommandProcessor.Processing.ConfigurationFrameBuilder();
            CommandProcessor.EnqueueCommand(new CommandStructure(configurationFrame, "Configuration"));
            
            #region Port washing
            if (CommandProcessor.Processing.AutoSamplerModel.Mode.CheckWashingPortBeforeDose)
            {
                CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.PortWashingBeforeDose;
                if (!CommandProcessor.PortWashing(CommandProcessor.Processing.AutoSamplerModel.Mode.WashingPortBeforeDoseNumber))
                    return;
            }
            #endregion
            #region Injection port washing
            if (CommandProcessor.Processing.AutoSamplerModel.Mode.CheckWashingInjectionPortBeforeDose)
            {
                CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage =
                    MainAnalysisDeviceStage.InjectionPortWashingBeforeDose;
                if (!CommandProcessor.InjectionPortWashing(CommandProcessor.Processing.AutoSamplerModel.Mode.WashingInjectionPortBeforeDoseNumber))
                    return;
            }
            #endregion
            #region Solvent washing in vial

            if (CommandProcessor.Processing.AutoSamplerModel.Mode.CheckSolventWashingInVialBeforeDose)
            {
                CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage =
                    MainAnalysisDeviceStage.SolventWashingInVialBeforeDose;
                if (!CommandProcessor.AdditionalSolventWashing(CommandProcessor.Processing.AutoSamplerModel.Mode.SolventWashingInVialBeforeDoseNumber))
                    return;
            }
            #endregion
            #region Dilution
            if (CommandProcessor.Processing.AutoSamplerModel.Mode.Dilution)
            {
                CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage =
                    MainAnalysisDeviceStage.DilutionProcess;
                if (!CommandProcessor.Dilution())
                    return;
            }
            #endregion
            #region Derivatization
            if (CommandProcessor.Processing.AutoSamplerModel.Mode.Derivatization)
            {
                CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage =
                    MainAnalysisDeviceStage.DerivatizationProcess;
                if (!CommandProcessor.Derivatization())
                    return;
            }
            #endregion
            #region Sample
            // With partial-loop filling, partial-loop sampling and injection run. Otherwise
            // IsLoopLessSampleVolume picks full-loop sampling and injection, and its negation
            // falls back to partial-loop. Each path reports Sampling, then Injection.
            if (CommandProcessor.Processing.AutoSamplerModel.Mode.CheckSampling)
            {
                if (CommandProcessor.IsPartialLoopFilling())
                {
                    CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage =
                        MainAnalysisDeviceStage.Sampling;
                    if (!CommandProcessor.PartialLoopSampling())
                        return;
                    CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage =
                        MainAnalysisDeviceStage.Injection;
                    if (!CommandProcessor.PartialLoopInjection())
                        return;
                }
                else if (!CommandProcessor.IsPartialLoopFilling())
                {
                    if (CommandProcessor.IsLoopLessSampleVolume())
                    {
                        CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.Sampling;
                        if (!CommandProcessor.FullLoopSampling()) return;
                        CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.Injection;
                        if (!CommandProcessor.FullLoopInjection()) return;
                    }
                    else if (!CommandProcessor.IsLoopLessSampleVolume())
                    {
                        CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.Sampling;
                        if (!CommandProcessor.PartialLoopSampling()) return;
                        CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.Injection;
                        if (!CommandProcessor.PartialLoopInjection()) return;
                    }
                }
            }
            #endregion
            #region Port washing after sampling
            // The after-dose washes use the AfterDose repeat counts but report the same
            // DeviceStage values as the matching before-dose washes.
            if (CommandProcessor.Processing.AutoSamplerModel.Mode.CheckWashingPortAfterDose)
            {
                CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage =
                    MainAnalysisDeviceStage.PortWashingBeforeDose;
                if (!CommandProcessor.PortWashing(CommandProcessor.Processing.AutoSamplerModel.Mode.WashingPortAfterDoseNumber))
                    return;
            }
            #endregion
            #region Injection port washing after sampling
            if (CommandProcessor.Processing.AutoSamplerModel.Mode.CheckWashingInjectionPortAfterDose)
            {
                CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage =
                    MainAnalysisDeviceStage.InjectionPortWashingBeforeDose;
                if (!CommandProcessor.InjectionPortWashing(CommandProcessor.Processing.AutoSamplerModel.Mode.WashingInjectionPortAfterDoseNumber))
                    return;
            }
            #endregion
            #region Solvent washing in vial after sampling

            if (CommandProcessor.Processing.AutoSamplerModel.Mode.CheckSolventWashingInVialAfterDose)
            {
                CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage =
                    MainAnalysisDeviceStage.SolventWashingInVialBeforeDose;
                if (!CommandProcessor.AdditionalSolventWashing(CommandProcessor.Processing.AutoSamplerModel.Mode.SolventWashingInVialAfterDoseNumber))
                    return;
            }
            #endregion
            // Reached only if no enabled stage returned false. With no stage enabled, DeviceStage
            // keeps its earlier value, which PostMethodOperation checks.
            PostMethodOperation();
        }

        /// <summary>
        /// Each step is CommandPreparing with the target state, then the command call, then
        /// Controller with a label. A false from Controller stops the sequence and leaves
        /// DeviceStage unchanged, so NoAnalysis is set only after all three steps succeed.
        /// </summary>
        private void PostMethodOperation()
        {
            // While DeviceStage is still UnknownStage, no needle, carriage or finish commands are
            // sent. Status goes straight to NoAnalysis with OperationFlag cleared, a flag the
            // normal path here doesn't touch.
            if (CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage == MainAnalysisDeviceStage.UnknownStage)
            {
                CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.NoAnalysis;
                CommandProcessor.Processing.AutoSamplerModel.Status.OperationFlag = false;
                return;
            }
            CommandProcessor.CommandPreparing(SamplerStateId.NeedleSyncUpMovement);
            CommandProcessor.NeedleSyncUpMovementCommand(0);
            if (!CommandProcessor.Controller("NeedleSyncUpMovementCommand"))
                return;
            CommandProcessor.CommandPreparing(SamplerStateId.CarriageMovementToHome);
            CommandProcessor.CarriageMovementCommand(0);
            if (!CommandProcessor.Controller("CarriageMovementCommand -> Home"))
                return;

            CommandProcessor.CommandPreparing(SamplerStateId.Standby);
            CommandProcessor.FinishMethod();
            if (!CommandProcessor.Controller("FinishMethod"))
                return;
            CommandProcessor.Processing.AutoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.NoAnalysis;
        }

        /// <summary>
        /// Runs a programmed method. The configuration frame is queued first, even when the program
        /// turns out to be empty.
        /// </summary>
        private void ProgPacketManager()
        {
            var configurationFrame = CommandProcessor.Processing.ConfigurationFrameBuilder();
            CommandProcessor.EnqueueCommand(new CommandStructure(configurationFrame, "Configuration"));
            var progMode = CommandProcessor.Processing.AutoSamplerModel.ProgMode;
            // With no command list nothing else runs: no RestSink, no PostMethodOperation, and
            // DeviceStage is left as it was.
            if (progMode.Commands == null)
            {
                return;
            }
            // _progFailed stays set across nesting levels, so it is cleared before each program
            // run.
            _progFailed = false;
            ModeCommandHandler(progMode.Commands);
            // RestSink and PostMethodOperation run whether or not a step failed; _progFailed only
            // stops the remaining programmed steps.
            CommandProcessor.RestSink();
            PostMethodOperation();
        }

        /// <summary>
        /// Runs a command list _cyclesNums[_incloseDeep] times, recursing into RepeatCommand
        /// bodies. A step returning false returns at once, and the finally then sets _progFailed.
        /// Each enclosing level sees the flag after its recursive call and returns too, so one
        /// failure ends the whole program.
        /// </summary>
        private void ModeCommandHandler(AsModeCommands commands)
        {
            // Scratch LASMode for this level. Each step writes only the fields it needs, and those
            // values carry over to later steps at the same level, while a nested repeat starts
            // with a fresh one.
            var tempMode = new LASMode();
            var completed = false;
            try
            {
            // Example: the top level reads _cyclesNums[0] = 1 and runs once. A nested
            // RepeatCommand with Cycles 3 pushes 3 and raises the depth to 1, so its body runs
            // three times, and Cycles 0 skips the body. The bound is re-read on each pass, so the
            // nested call must restore _incloseDeep before returning.
            for (var numberOfRepeats = 0;
                numberOfRepeats < _cyclesNums[_incloseDeep];
                    numberOfRepeats++)
            {
                for (var commandNumber = 0; commandNumber < commands.Count; commandNumber++)
                {
                    try{
                    var command = commands[commandNumber];
                    var autoSamplerModel = CommandProcessor.Processing.AutoSamplerModel;

                    switch (command.CommandId)
                    {
                        // The push and the increment go together, and the nested call's finally
                        // undoes both. After it returns, _incloseDeep and _cyclesNums describe
                        // this level again.
                        case AsModeCommandId.RepeatCommand:
                            _cyclesNums.Add(command.Cycles);
                            _incloseDeep++;
                            ModeCommandHandler(command.ModeElements);
                            if (_progFailed)
                                return;
                            break;
                        case AsModeCommandId.InjectionPortWashingCommand:
                            autoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.InjectionPortWashingBeforeDose;
                            var injectionWashingVolume = command.Parameters.FirstOrDefault(parameter => parameter.Name == "Mode_WashingVolume").Value;
                            tempMode.WashingVolume = (ushort)injectionWashingVolume;
                            // Each programmed wash runs with a count of 1, and tempMode carries
                            // the step's volume.
                            if (!CommandProcessor.InjectionPortWashing(1, tempMode))
                                return;
                            break;
                        case AsModeCommandId.IntakeCommand:
                            autoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.Injection;
                            var sampleVolume = command.Parameters.FirstOrDefault(parameter => parameter.Name == "Mode_SampleVolume").Value;
                            tempMode.SampleVolume = sampleVolume;
                            // Intake and Outtake act on _destination, the target left by the
                            // latest SyringePositioningCommand.
                            if (!CommandProcessor.Intake(_destination, sampleVolume, tempMode))
                                return;
                            break;
                        case AsModeCommandId.OuttakeCommand:
                            autoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.Sampling;
                            var sampleVolumeForOuttake = command.Parameters.FirstOrDefault(parameter => parameter.Name == "Mode_SampleVolume").Value;
                            var airSegment = command.Parameters.FirstOrDefault(parameter => parameter.Name == "Configuration_AirSegment").Value;
                            var emptyVolume = command.Parameters.FirstOrDefault(parameter => parameter.Name == "Configuration_EmptyVolume").Value;
                            var additionalSyringeVolume = command.Parameters.FirstOrDefault(parameter => parameter.Name == "Configuration_AdditionalVolume").Value;
                            if (!CommandProcessor.Outtake(_destination, airSegment, sampleVolumeForOuttake, emptyVolume, additionalSyringeVolume))
                                return;
                            break;
                        case AsModeCommandId.SolventWashingInVialCommand:
                            autoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.SolventWashingInVialBeforeDose;
                            var washingVolume = command.Parameters.FirstOrDefault(parameter => parameter.Name == "Mode_WashingVolume").Value;
                            var solventVialNumber = command.Parameters.FirstOrDefault(parameter => parameter.Name == "Mode_SolventVialNumber").Value;
                            tempMode.SolventVialNumber = (byte)solventVialNumber;
                            tempMode.WashingVolume = (ushort)washingVolume;
                            if (!CommandProcessor.AdditionalSolventWashing(1, tempMode))
                                return;
                            break;
                        case AsModeCommandId.SyringePositioningCommand:
                            autoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.CarriageMovement;
                            // CarriagePositioning returns a success flag and an optional
                            // destination; a false flag ends the program.
                            var syringePosition = (int)command.Parameters.FirstOrDefault(parameter => parameter.Name == "Position").Value;
                            var parseState = CommandProcessor.CarriagePositioning(syringePosition);               
                            if (!parseState.Item1)
                                return;
                            // A null Item2 keeps the previous _destination.
                            _destination = parseState.Item2 ?? _destination;
                            break;
                        case AsModeCommandId.WashingInPortCommand:
                            autoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.PortWashingBeforeDose;
                            var washingVol = command.Parameters.FirstOrDefault(parameter => parameter.Name == "Mode_WashingVolume").Value;
                            tempMode.WashingVolume = (ushort)washingVol;
                            if (!CommandProcessor.PortWashing(1, tempMode))
                                return;
                            break;
                        case AsModeCommandId.TurnTapCommand:
                            autoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.TapTurning;
                            var tapPosition = (byte)command.Parameters.FirstOrDefault(parameter => parameter.Name == "Mode_TapPosition").Value;
                            if (!CommandProcessor.SwitchTap(tapPosition))
                                return;
                            break;
                        // Delay, SyringeIn and SyringeOut don't update DeviceStage, so status
                        // keeps showing the previous step's stage.
                        case AsModeCommandId.DelayCommand:
                            var delay = (byte)command.Parameters.FirstOrDefault(parameter => parameter.Name == "Common_Delay").Value;
                            if (!CommandProcessor.DelayCommand(delay))
                                return;
                            break;
                        case AsModeCommandId.StartAnalysisCommand:
                            autoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.StartAnalysis;
                            // Nothing is sent to the device here. The handler thread, which holds
                            // _runLock, sleeps two seconds between reporting StartAnalysis and
                            // WaitingForAnalysisCompleted.
                            Thread.Sleep(2000);
                            autoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.WaitingForAnalysisCompleted;
                            break;
                        case AsModeCommandId.SinkCommand:
                            autoSamplerModel.Status.DeviceStage = MainAnalysisDeviceStage.Sinking;
                            if (!CommandProcessor.SampleSinkCommand())
                                return;
                            break;
                        case AsModeCommandId.SyringeInCommand:
                            var volume = command.Parameters.FirstOrDefault(parameter => parameter.Name == "Common_Volume").Value;
                            if (!CommandProcessor.SyringeIn(volume))
                                return;
                            break;
                        case AsModeCommandId.SyringeOutCommand:
                            var outVolume = command.Parameters.FirstOrDefault(parameter => parameter.Name == "Common_Volume").Value;
                            if (!CommandProcessor.SyringeOut(outVolume))
                                return;
                            break;
                    }
                    }
                    catch (Exception e)
                    {
                        // An exception in one step is shown in a modal message box, which blocks
                        // this run until it is closed. The loop then moves on to the next command
                        // without setting _progFailed.
                        MessageBox.Show(e.Message);
                    }
                }
            }
            completed = true;
            }
            finally
            {
            // completed becomes true only after every repeat finishes, so any early return leaves
            // it false and marks the run failed for all enclosing levels.
            if (!completed)
                _progFailed = true;
            // The Count > 1 guard keeps the base entry, so in normal nesting the top-level call
            // neither pops it nor takes _incloseDeep below 0.
            if (_cyclesNums.Count > 1)
            {
                _cyclesNums.RemoveAt(_cyclesNums.Count - 1);
                _incloseDeep--;
            }
            }
        }
    }
}
