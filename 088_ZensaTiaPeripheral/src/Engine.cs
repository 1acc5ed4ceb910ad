/*
 * Runs one autosampler injection and then starts a chromatograph analysis. Settings stores the
 * chosen method's id as JSON in the mode state. Engine finds that method among the device's
 * methods, applies it and the vial to the autosampler, starts the autosampler, and polls its
 * status until the status has left the idle set and come back to it. Start clears a previous stop
 * request, and Stop makes the polling give up early.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.MelsaNia.Model;
using Rennodex.Panel.Peripheral.Common;
using ZensaTia.Peripheral.Properties;

namespace ZensaTia.Peripheral
{
    /// <summary>
    /// What the device keeps per analysis besides the common settings: the method chosen.
    /// </summary>
    public class InternalSettings : NotifyPropertyChanged
    {
        private string _modeId;

        public string ModeId
        {
            get => _modeId;
            set => SetProperty(ref _modeId, value);
        }
    }

    /// <summary>
    /// The settings of one analysis: vial, volume, start channel and the method chosen.
    /// </summary>
    public class Settings : PeripherySettingsBase
    {
        public Settings(IPeripheralDevice device)
        {
            Device = device;
        }

        public InternalSettings Internal { get; set; } = new InternalSettings();

        protected override string GetModeState() => Internal.JsonSerializeToString();

        protected override void SetModeState(string value)
        {
            // A null or empty state, or JSON that deserializes to null, yields a fresh
            // InternalSettings, so this setter never leaves Internal null.
            Internal = (string.IsNullOrEmpty(value) ? null : value.JsonDeserializeFromString<InternalSettings>()) ?? new InternalSettings();
        }

        protected override string GetAnalysisState() => null;

        protected override void SetAnalysisState(string value)
        {
        }
    }

    /// <summary>
    /// The injection of one vial.
    /// </summary>
    public class SamplerStage : IPanelStage
    {
        public SamplerStage(Engine engine)
        {
            Engine = engine;
        }

        public Engine Engine { get; }

        public string Name => Resources.SamplerStage_Name;

        public string StageId => "ZensaTia_Injection";

        public string Status { get; internal set; }
    }

    /// <summary>
    /// Runs the analyses of one settings object: the method and the vial go to the autosampler, it is
    /// started, and once it has injected (it has left its ready state and come back to it) the
    /// analysis is started on the chromatograph.
    /// </summary>
    public class Engine
    {
        /// <summary>
        /// Each of the two waits in Execute has its own stopwatch, so one injection can wait up to
        /// about twice this long.
        /// </summary>
        private static readonly TimeSpan InjectionTimeout = TimeSpan.FromMinutes(10);
        private const int PollMs = 200;

        private readonly IPeripheralCommunication _communication;
        private readonly Device _device;
        /// <summary>
        /// It is volatile so that a Stop call made while Execute is polling is seen by the loop in
        /// WaitFor.
        /// </summary>
        private volatile bool _stopPending;

        public Engine(Settings settings, IPeripheralCommunication communication, Device device)
        {
            Settings = settings;
            _communication = communication;
            _device = device;
        }

        public Settings Settings { get; }

        /// <summary>
        /// This is null when Settings is null or no device method has the stored id, and Execute
        /// then fails with NotMethodSelected.
        /// </summary>
        public SamplerMode GetMode() => _device.Modes.FirstOrDefault(m => m.Id == Settings?.Internal.ModeId);

        public IEnumerable<IPanelStage> GetStages()
        {
            yield return new SamplerStage(this);
        }

        public void Start()
        {
            _stopPending = false;
        }

        public void Stop()
        {
            _stopPending = true;
        }

        public PeripheralStageExecutionResult Execute(IPanelStage stage)
        {
            var mode = GetMode();
            if (mode == null)
            {
                return new PeripheralStageExecutionResult { Result = PeripheralExecutionResult.Failed, Message = string.Format(Resources.NotMethodSelected, Settings.VialNumber) };
            }

            var sampler = _device.Autosampler;
            // The method is applied first, and the vial and count then override it. The method's
            // SampleVolume stays unless the settings give a positive volume: Volume 0 keeps it,
            // and Volume 5 replaces it.
            ModeHelper.ApplyMode(mode, sampler);
            sampler.FirstSample = Settings.VialNumber;
            sampler.LastSample = Settings.VialNumber;
            sampler.NumberOfSample = 1;
            if (Settings.Volume > 0)
            {
                sampler.SampleVolume = Settings.Volume;
            }

            _device.IsBusy = true;
            try
            {
                _device.TransferMode();
                _device.AsStart();
                // Injection is seen as two transitions: the status leaves the idle set, then
                // returns to it. The && skips the second wait when the first one fails.
                var injected = WaitFor(() => !IsIdle(sampler.RunningStatus)) && WaitFor(() => IsIdle(sampler.RunningStatus));
                if (!injected)
                {
                    _device.AsStop();
                    // A failed wait means either Stop or the timeout, and _stopPending decides
                    // which one is reported.
                    return new PeripheralStageExecutionResult { Result = _stopPending ? PeripheralExecutionResult.UserInterrupt : PeripheralExecutionResult.Timeout };
                }

                // Error counts as idle, so a fault also ends the second wait. It is told apart
                // here and reported with the device state text.
                if (sampler.RunningStatus == AsRunningStatus.Error)
                {
                    return new PeripheralStageExecutionResult { Result = PeripheralExecutionResult.EquipmentFailure, Message = _device.DeviceState };
                }

                // A false reply to the start request is reported as Timeout.
                return _communication.Master.StartAnalysis(Settings.StartChannel, _device)
                    ? new PeripheralStageExecutionResult { Result = PeripheralExecutionResult.Successful }
                    : new PeripheralStageExecutionResult { Result = PeripheralExecutionResult.Timeout, Message = "No response to start" };
            }
            finally
            {
                _device.IsBusy = false;
            }
        }

        private static bool IsIdle(AsRunningStatus status) =>
            status == AsRunningStatus.Stop || status == AsRunningStatus.Ready || status == AsRunningStatus.ReadyToRun || status == AsRunningStatus.Error;

        /// <summary>
        /// False when stopped or out of time.
        /// </summary>
        private bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before any sleep, so a condition that is already true
            // returns at once. Later checks come at least PollMs apart.
            while (!condition())
            {
                if (_stopPending || watch.Elapsed > InjectionTimeout)
                {
                    return false;
                }
                Thread.Sleep(PollMs);
            }
            return true;
        }
    }
}
