/*
 * Coordinates a thermal desorption unit with the chromatograph master so that a sample is desorbed
 * and injected in step with the chromatograph's analysis cycle. The constructor subscribes to the
 * instrument's alarm and trigger events. Alarms collect in a shared dictionary, and every wait is
 * cut short as soon as any alarm is present or a stop is requested. Execute runs a two-stage
 * sequence: the pre-stage claims the device through its Occupied handle, sends the configured
 * mode, waits for readiness and may start the unit early. The second stage waits for injection and
 * analysis, then always releases the device, so the pre-stage must run before the second stage.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel.Peripheral.Common.Helpers;
using Rennodex.Periphery.TDS2.Properties;

namespace Rennodex.Periphery.TDS2
{
    public class TdsEngine : NotifyPropertyChanged
    {
        /// <summary>
        /// Device wrapper whose Occupied handle, DeviceIsWorking flag and Instrument state are
        /// shared between the two stages and with Stop.
        /// </summary>
        private readonly TdsDevice _device;
        private readonly TdsSettings _settings;
        /// <summary>
        /// Link to the chromatograph master; its StartChannel stage is compared with
        /// InstrumentStage values to synchronise with the running analysis.
        /// </summary>
        private readonly IPeripheralCommunication _communication;
        /// <summary>
        /// Pre-stage object; Execute identifies it by reference, so the same instance must be
        /// handed back by the caller.
        /// </summary>
        private readonly TdsStage _samplePreparationFirst;
        private readonly TdsStage _samplePreparationSecond;
        /// <summary>
        /// Set by Stop and cleared by Start; checked by every wait through IsWaitingNotNecessary
        /// and by WaitingInterruptedResult to report Aborted.
        /// </summary>
        private bool _stopPending;
        private bool _isPaused;

        /// <summary>
        /// Active alarms keyed by parameter, so a repeated alarm for the same parameter replaces
        /// its message instead of adding a second entry; any entry here interrupts all waits.
        /// </summary>
        private readonly ConcurrentDictionary<Param, LocalizableString>
            _alarms = new ConcurrentDictionary<Param, LocalizableString>();

        /// <summary>
        /// Subscribes to instrument events immediately, so alarms and trigger changes are tracked
        /// from construction onward, not only while a stage runs.
        /// </summary>
        public TdsEngine(TdsDevice device, TdsSettings settings, IPeripheralCommunication communication)
        {
            _device = device;
            _device.Instrument.OnAlarmMessage += OnAlarmMessage;
            _device.Instrument.OnAlarmMessageRemoved += OnAlarmMessageRemoved;
            _device.Instrument.TriggerChanged += OnTriggerChanged;
            _settings = settings;
            _communication = communication;

            _samplePreparationFirst = new TdsStage(Resources.SamplePreparation1, TdsStageType.WaitIdle, this);
            _samplePreparationSecond = new TdsStage(Resources.SamplePreparation2, TdsStageType.SamplePreparing, this);
        }
        /// <summary>
        /// Forwards the unit's trigger value unchanged to the master's ready signal on the
        /// configured start channel.
        /// </summary>
        private void OnTriggerChanged(int val)
        {
            _communication.Master.SetSuperReady(_settings.StartChannel, val);
        }
        internal TdsSettings Settings => _settings;

        private void OnAlarmMessageRemoved(Param param)
        {
            LocalizableString val;
            _alarms.TryRemove(param, out val);
        }

        /// <summary>
        /// Raised on injection while a second stage is subscribed; starts the analysis on the start
        /// channel only when the master reports the chromatograph as not connected, otherwise it
        /// does nothing.
        /// </summary>
        private void OnInjected()
        {
            if (_communication.Master.GetIsGcConnected()) return;
            _device.Communication.Master.StartAnalysis(_settings.StartChannel, _device);
        }

        private void OnAlarmMessage(Param param, LocalizableString message)
        {
            _alarms[param] = message;
        }

        /// <summary>
        /// Resets alarms and flags for a new run; it does not touch the Occupied handle.
        /// </summary>
        public void Start()
        {
            _communication.Master.GetIsGcConnected();
            _alarms.Clear();
            _stopPending = false;
            _isPaused = false;
        }

        /// <summary>
        /// Setting Occupied lets a pre-stage blocked in WaitOne continue; it then sees the pending
        /// stop and returns an interrupted result instead of waiting forever.
        /// </summary>
        public void Stop()
        {
            _stopPending = true;
            _alarms.Clear();
            _device.Occupied.Set();
        }

        public void Pause()
        {
            _isPaused = true;
        }

        public void Resume()
        {
            _isPaused = false;
        }

        /// <summary>
        /// Yields exactly one stage, the pre-stage of type WaitIdle.
        /// </summary>
        internal IEnumerable<TdsStage> PreSages
        {
            get { yield return _samplePreparationFirst; }
        }

        /// <summary>
        /// Yields exactly one stage, the sample-preparing stage that follows the pre-stage.
        /// </summary>
        internal IEnumerable<TdsStage> Stages
        {
            get { yield return _samplePreparationSecond; }
        }

        /// <summary>
        /// Dispatches on which of the two stage instances is passed; any other stage falls through
        /// and returns the default Executed result with an empty message.
        /// </summary>
        public PeripheralStageExecutionResult Execute(IPanelStage stage)
        {
            var result = new PeripheralStageExecutionResult
            {
                Message = "",
                Result = PeripheralExecutionResult.Executed
            };

            if (stage == _samplePreparationFirst)
            {
                try
                {
                    // Blocks until the previous sequence has released the device; Reset then
                    // claims it for this run, skipped when a stop is pending so that later callers
                    // are not blocked.
                    _device.Occupied.WaitOne();
                    if (!_stopPending)
                    {
                        _device.Occupied.Reset();
                    }

                    // Alarms from a previous run would otherwise make every following wait return
                    // at once.
                    _alarms.Clear();

                    EventsLogger.Info(this, "Ожидаем ТДС Idle");
                    if (!WaitDeviceIdle())
                        return WaitingInterruptedResult();
                    
                    if(_stopPending) return WaitingInterruptedResult();

                    // On a method transfer failure the device is released here, because the
                    // finally block below only releases when a stop or an alarm is present.
                    if (!RunConfig() || !RunMode())
                    {
                        EventsLogger.Info(this, "Нет подтверждения RunMethod от ТДС");
                        _device.Occupied.Set();
                        return new PeripheralStageExecutionResult
                        {
                            Message = Resources.MethodTransferError,
                            Result = PeripheralExecutionResult.Error
                        };
                    }
                    
                    EventsLogger.Info(this, "Ожидаем начало подготовки");
                    if (!WaitForStage(TdsInstrumentStage.Preparing))
                        return WaitingInterruptedResult();

                    EventsLogger.Info(this, "Ожидаем готовность");
                    if (!WaitForStage(TdsInstrumentStage.Ready))
                        return WaitingInterruptedResult();

                    // If the chromatograph is still analysing, the unit is started early so that
                    // desorption finishes just as that analysis ends; otherwise starting is left
                    // to the second stage, which finds DeviceIsWorking false.
                    if (_communication.Master.GetStage(_settings.StartChannel) == (int)InstrumentStage.Analysis)
                    {
                        EventsLogger.Info(this,
                            "Хроматограф в анализе рассчитываем время ожидания и ждём.");
                        // CalcWaitingTime returns the remaining analysis time plus the delay,
                        // minus the unit's purge and desorption times, clamped at zero.
                        var timeToWait = CalcWaitingTime();
                        EventsLogger.Info(this, "Ожидаем {0} мин.", timeToWait);
                        if (!WaitHelper.WaitForTime(timeToWait,
                                IsWaitingNotNecessary))
                        {
                            return WaitingInterruptedResult();
                        }

                        if (!StartTds())
                        {
                            _device.Occupied.Set();
                            _device.DeviceIsWorking = false;
                            return new PeripheralStageExecutionResult
                            {
                                Message = "Отмена ввода из трубки",
                                Result = PeripheralExecutionResult.Error
                            };
                        }

                        // Tells the second stage that the unit is already running, so it only
                        // waits for injection instead of starting again.
                        _device.DeviceIsWorking = true;
                        EventsLogger.Info(this, "Занял устройство");

                        // Waits for the current chromatograph analysis to finish before this stage
                        // reports completion.
                        if (!WaitForInstrumentStage(s => s != InstrumentStage.Analysis))
                            return WaitingInterruptedResult();
                    }
                    
                }
                finally
                {
                    // WaitingInterruptedResult is rebuilt here only to test whether a stop or an
                    // alarm is present; on the normal path the device stays claimed and is
                    // released by the second stage's finally block.
                    if (WaitingInterruptedResult().Result != PeripheralExecutionResult.Executed)
                    {
                        _device.Occupied.Set();
                        EventsLogger.Info(this, "Освободил устройство");
                    }
                }
            }

            if (stage == _samplePreparationSecond)
            {
                // True only when the pre-stage already started the unit during a running analysis.
                if (_device.DeviceIsWorking)
                {
                    EventsLogger.Info(this, "Выставлен флаг DeviceWorking просто ожидаем старта");
                    try
                    {
                        EventsLogger.Info(this, "Injected +=");
                        // Subscribed only for the duration of this stage, so OnInjected can start
                        // the analysis when the chromatograph is not connected; the finally block
                        // unsubscribes on every exit.
                        _device.Instrument.Injected += OnInjected;

                        // Completes when the unit reports its own Analysis stage, or, when its
                        // channel is disconnected, when the chromatograph's start channel is
                        // already analysing.
                        if (!WaitHelper.Wait(
                                () => _device.Instrument.State.Stage == TdsInstrumentStage.Analysis ||
                                      !_device.Communication.Channel.IsConnected && _communication.Master.GetStage(_settings.StartChannel) == (int)InstrumentStage.Analysis,
                                1 * TimeHelper.MillisecondsInSecond,
                                IsWaitingNotNecessary))
                        {
                            return WaitingInterruptedResult();
                        }

                        // Conditioning and trap cleaning do not inject a sample, so the stage ends
                        // with a Warning carrying the mode name as the message parameter instead
                        // of waiting for an analysis.
                        var lastMode = _device.Instrument.GetLastMode();
                        if (lastMode != null)
                        {
                            if (lastMode.Mode == TdsWorkMode.Conditioning || lastMode.Mode == TdsWorkMode.TrapCleaning)
                            {
                                result.Result = PeripheralExecutionResult.Warning;
                                result.Message = "Проведение анализа не требуется. Работает режим {0}";
                                result.MessageParams = new object[]
                                {
                                    TypeDescriptor.GetConverter(typeof(TdsWorkMode)).ConvertToString(lastMode.Mode)
                                };
                                return result;
                            }
                        }

                        if (!WaitForInstrumentStage(s => s == InstrumentStage.Analysis))
                            return WaitingInterruptedResult();
                        return result;
                    }
                    finally
                    {
                        EventsLogger.Info(this, "Injected -=");
                        _device.Instrument.Injected -= OnInjected;
                        _device.DeviceIsWorking = false;
                        _device.Occupied.Set();
                        EventsLogger.Info(this, "Освободил устройство");
                    }
                }
                else
                {
                    // This branch is outside the try, so the device has to be released explicitly
                    // when the wait for readiness is interrupted.
                    if (!WaitForStage(TdsInstrumentStage.Ready))
                    {
                        _device.Occupied.Set();
                        return WaitingInterruptedResult();
                    }

                    _device.DeviceIsWorking = true;

                    try
                    {
                        EventsLogger.Info(this, "Injected +=");
                        _device.Instrument.Injected += OnInjected;
                        // The unit is started here because the pre-stage did not start it.
                        if (!StartTds())
                        {
                            return new PeripheralStageExecutionResult
                            {
                                Message = "Отмена ввода из трубки",
                                Result = PeripheralExecutionResult.Error
                            };
                        }

                        _device.DeviceIsWorking = true;

                        var lastMode = _device.Instrument.GetLastMode();
                        if (lastMode != null)
                        {
                            if (lastMode.Mode == TdsWorkMode.Conditioning || lastMode.Mode == TdsWorkMode.TrapCleaning)
                            {
                                result.Result = PeripheralExecutionResult.Warning;
                                result.Message = "Проведение анализа не требуется. Работает режим {0}";
                                result.MessageParams = new object[]
                                {
                                    TypeDescriptor.GetConverter(typeof(TdsWorkMode)).ConvertToString(lastMode.Mode)
                                };
                                // In a mode that makes no injection, the stage waits for the unit
                                // to return to its Waiting stage before reporting the warning.
                                if (!WaitForStage(TdsInstrumentStage.Waiting))
                                    return WaitingInterruptedResult();
                                return result;
                            }
                        }

                        // Both sides must reach Analysis: first the unit, then the chromatograph's
                        // start channel.
                        if (!WaitForStage(TdsInstrumentStage.Analysis))
                            return WaitingInterruptedResult();
                        if (!WaitForInstrumentStage(s => s == InstrumentStage.Analysis))
                            return WaitingInterruptedResult();
                        return result;
                    }
                    finally
                    {
                        EventsLogger.Info(this, "Injected -=");
                        _device.Instrument.Injected -= OnInjected;
                        _device.DeviceIsWorking = false;
                        _device.Occupied.Set();
                        EventsLogger.Info(this, "Освободил устройство");
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Calls Start on the instrument and then reports true.
        /// </summary>
        private bool StartTds()
        {
            EventsLogger.Info(this, "Стартруем ТДС");
            _device.Instrument.Start();

            return true;
        }

        /// <summary>
        /// Reads the master's stage for the start channel as an InstrumentStage and tests it with
        /// the given predicate; callers treat a false result as an interruption.
        /// </summary>
        private bool WaitForInstrumentStage(Func<InstrumentStage, bool> stage)
        {
            return WaitHelper.Wait(() =>
                    stage((InstrumentStage)_communication.Master.GetStage(_settings.StartChannel)),
                1 * TimeHelper.MillisecondsInSecond,
                IsWaitingNotNecessary);
        }

        /// <summary>
        /// Waits on the instrument's Idle state, with the same interruption rule as the other
        /// waits.
        /// </summary>
        private bool WaitDeviceIdle()
        {
            return WaitHelper.Wait(() =>
                    _device.Instrument.State.Idle,
                1 * TimeHelper.MillisecondsInSecond,
                IsWaitingNotNecessary);
        }

        /// <summary>
        /// Compares the unit's own stage, as opposed to the chromatograph stage used by
        /// WaitForInstrumentStage.
        /// </summary>
        private bool WaitForStage(TdsInstrumentStage stage)
        {
            return WaitHelper.Wait(() =>
                    _device.Instrument.State.Stage == stage,
                1 * TimeHelper.MillisecondsInSecond,
                IsWaitingNotNecessary);
        }
        private bool WaitDeviceNotWorking()
        {
            return WaitHelper.Wait(() =>
                    !_device.DeviceIsWorking,
                1 * TimeHelper.MillisecondsInSecond,
                IsWaitingNotNecessary);
        }

        /// <summary>
        /// Passed to every wait as its cancellation test: a pending stop or any alarm at all ends
        /// the wait.
        /// </summary>
        private bool IsWaitingNotNecessary()
        {
            return _stopPending || _alarms.Any();
        }

        /// <summary>
        /// When both a stop and alarms are present, the alarm result from CheckAlarms replaces
        /// Aborted, and the message becomes the alarm texts.
        /// </summary>
        private PeripheralStageExecutionResult WaitingInterruptedResult()
        {
            var result = new PeripheralStageExecutionResult();
            if (_stopPending)
            {
                result.Result = PeripheralExecutionResult.Aborted;
                result.Message = Resources.InterruptedByUser;
            }
            if (_alarms.Any())
            {
                result.Result = CheckAlarms();
                // Placeholders of the form {n} with a single digit are renumbered across all
                // alarms so they match the flattened parameter array; for example the texts "A
                // {0}" and "B {0} {1}" become "A {0}; B {1} {2}".
                int paramNum = 0;
                result.Message = string.Join("; ",
                    _alarms.Select(a =>
                        Regex.Replace(a.Value.Str, @"\{\d\}",
                            d => $"{{{paramNum++}}}")));
                result.MessageParams = _alarms
                    .SelectMany(a => a.Value.Params)
                    .ToArray();
            }

            return result;
        }

        /// <summary>
        /// Classifies the alarms in two steps: first the unit's Error parameter, then its ArmError
        /// parameter; when neither alarm is present the result is Fatal.
        /// </summary>
        private PeripheralExecutionResult CheckAlarms()
        {
            var tdsWorkModeError = _alarms
                .FirstOrDefault(a =>
                    a.Key.Id.DeviceId == "TDSA" &&
                    a.Key.Id.ParamId == "Error");
            if (tdsWorkModeError.Key != null)
            {
                // The measured value takes precedence and the assigned value is used when it is
                // null; a non-integer value skips this block and falls through to the arm check.
                var p = tdsWorkModeError.Key.Measured ?? tdsWorkModeError.Key.Assigned;
                if (p is int va)
                {
                    switch (va)
                    {
                        // A Nothing code means no real fault, so the result is Executed; only
                        // NoTightness maps to Error, and every other code, listed or not, maps to
                        // Fatal.
                        case (int)TdsErrorAlarms.Nothing:
                            return PeripheralExecutionResult.Executed;
                            
                        case (int)TdsErrorAlarms.TrapFatalError:
                        case (int)TdsErrorAlarms.ValveFatalError:
                        case (int)TdsErrorAlarms.TubeFatalError:
                        case (int)TdsErrorAlarms.LineFatalError:
                        case (int)TdsErrorAlarms.AuxFatalError:
                        case (int)TdsErrorAlarms.BubblerFatalError:
                        case (int)TdsErrorAlarms.VialFatalError:
                        case (int)TdsErrorAlarms.ContSensorFatalError:
                        case (int)TdsErrorAlarms.NoCarrierGas:
                        case (int)TdsErrorAlarms.NoBlowingGas:
                        case (int)TdsErrorAlarms.NoWasteGas:
                            return PeripheralExecutionResult.Fatal;
                            
                        case (int)TdsErrorAlarms.NoTightness:
                            return PeripheralExecutionResult.Error;
                            
                        case (int)TdsErrorAlarms.ValveSetupError:
                        case (int)TdsErrorAlarms.ManipulatorIsInInitializingState:
                        case (int)TdsErrorAlarms.ProtectionActivated:
                        case (int)TdsErrorAlarms.TemperaturesChanged:
                        case (int)TdsErrorAlarms.GasesChanged:
                        case (int)TdsErrorAlarms.CranesChanged:
                        case (int)TdsErrorAlarms.ValvesChanged:
                        case (int)TdsErrorAlarms.CaseFanNotWork:
                        case (int)TdsErrorAlarms.TrapFanNotWork:
                        case (int)TdsErrorAlarms.SoftAndPowerModuleMismatch:
                        case (int)TdsErrorAlarms.ModuleProgrammingError:
                        case (int)TdsErrorAlarms.GlobalSoftCenterError:
                            return PeripheralExecutionResult.Fatal;
                            
                        case (int)TdsErrorAlarms.FilterChangeRequired:
                        case (int)TdsErrorAlarms.TrapChangeRequired:
                            return PeripheralExecutionResult.Fatal;
                            
                        case (int)TdsErrorAlarms.PowerModuleError:
                        case (int)TdsErrorAlarms.ManipulatorError:
                        case (int)TdsErrorAlarms.EngineSensorNotDefined:
                        case (int)TdsErrorAlarms.TemperatureSensorDisappeared:
                        case (int)TdsErrorAlarms.UnknownPowerModuleError:
                            return PeripheralExecutionResult.Fatal;
                    }

                    return PeripheralExecutionResult.Fatal;
                }
            }

            var tdsManipulatorWorkModeError = _alarms
                .FirstOrDefault(a =>
                    a.Key.Id.DeviceId == "TDSA" &&
                    a.Key.Id.ParamId == "ArmError");
            if (tdsManipulatorWorkModeError.Key != null)
            {
                var p = tdsManipulatorWorkModeError.Key.Measured ?? tdsManipulatorWorkModeError.Key.Assigned;
                if (p is int va)
                {
                    switch (va)
                    {
                        // For the arm, Nothing gives Executed and every other code, listed or
                        // unlisted, or a non-integer value, gives Error.
                        case (int)TdsArmError.Nothing:
                            return PeripheralExecutionResult.Executed;
                            
                        case (int)TdsArmError.ReplaceGasLineRubberSeal:
                        case (int)TdsArmError.LossTubeFromGripWhileDriving:
                        case (int)TdsArmError.ThereisNoTubeInGrip:
                        case (int)TdsArmError.InterferenceInTubeMountingPosition:
                        case (int)TdsArmError.ManipulatorLiftLock:
                        case (int)TdsArmError.ErrorMovingTubeSeal:
                        case (int)TdsArmError.LockTheMovementOfTheTubeFromTheThermostat:
                        case (int)TdsArmError.UnknownError:
                            return PeripheralExecutionResult.Error;
                    }
                }

                return PeripheralExecutionResult.Error;
            }

            return PeripheralExecutionResult.Fatal;
        }

        private bool RunConfig()
        {
            return true;
        }

        /// <summary>
        /// Pauses for three seconds, looks up the configured mode and returns false when it is
        /// missing; otherwise writes both tube numbers from the settings into the mode and returns
        /// whatever the instrument's RunMode reports.
        /// </summary>
        private bool RunMode()
        {
            Thread.Sleep(3000);
            var mode = GetTdsMode();
            if (mode == null)
            {
                EventsLogger.Debug(this, "Отсутствует режим ТДА", _settings.Internal.Mode);
                return false;
            }

            mode.TubeN = _settings.Internal.Tube1;
            mode.RsrTubeN = _settings.Internal.Tube2;

            return _device.Instrument.RunMode(mode);
        }

        /// <summary>
        /// Matches the mode by the identifier in the settings; returns null when the instrument
        /// offers no such mode.
        /// </summary>
        internal TdsMode GetTdsMode()
        {
            return _device.Instrument.Modes.FirstOrDefault(m => m.Id == _settings.Internal.Mode);
        }

        /// <summary>
        /// Returns zero when the chromatograph is not analysing or the mode is missing; for example
        /// a length of 30, elapsed time 10, delay 2, purge 3 and desorption 5 gives 30 − 10 + 2 − 3
        /// − 5 = 14, and a negative sum becomes 0.
        /// </summary>
        private double CalcWaitingTime()
        {
            if (_communication.Master.GetStage(_settings.StartChannel) != (int)InstrumentStage.Analysis) return 0;
            var analysisLength = _communication.Master.GetAnalysisTime(_settings.StartChannel);
            var analysisTime = _communication.Master.GetStageTime(_settings.StartChannel);
            var delayTime = _settings.Internal.Delay;

            var mode = _device.Instrument.Modes
                .FirstOrDefault(m => m.Id == _settings.Internal.Mode);
            if (mode == null)
                return 0;
            var purgingTime = mode.TimeEP;
            var desorptionTime = mode.TimeED;

            EventsLogger.Info(this,
                "Расчёт времени ожидания Длительность анализа({0}) - Анализ уже идёт({1}) + Задержка({2}) - Время продувки({3}) - Время Десорбции({4})",
                analysisLength, analysisTime, delayTime, purgingTime, desorptionTime);

            return Math.Max(0, analysisLength - analysisTime + delayTime - purgingTime - desorptionTime);
        }
    }
}
