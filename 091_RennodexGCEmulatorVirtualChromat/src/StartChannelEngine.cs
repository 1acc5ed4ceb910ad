/*
 * Simulates the run state of each start channel, meaning each device with id "H", through that
 * device's Stage, CST and RunMethod params. Channels sit in a list indexed by device number minus
 * one, each with a stopwatch for time in the current stage and a one-shot timer that ends the wait
 * after a method run. Start, Stop and RunMethod events from the event bus change the stage and
 * restart the stopwatch, while a 500 ms timer publishes elapsed times, raises Stop once a run's
 * analysis time is reached, and holds channel 1 at MethodMissing while the wrong-param getter
 * reports true.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    internal class StartChannelEngine : IDisposable
    {
        private readonly Chromatograph _chromatograph;
        private readonly Func<bool> _isAnyWrongGetter;
        private readonly Action _onRunMethod;
        private readonly Timer _updateTimer;

        public StartChannelEngine(Chromatograph chromatograph, Func<bool> isAnyWrongGetter, Action onRunMethod)
        {
            _chromatograph = chromatograph;
            _isAnyWrongGetter = isAnyWrongGetter;
            _onRunMethod = onRunMethod;
            EventBus.OnEvent += OnEvent;

            AddStartChannels(chromatograph.Devices.ToArray());

            _chromatograph.Devices.CollectionChanged += DevicesCollectionChanged;

            _updateTimer = new Timer(Update);
            // First tick at once, then every 500 ms, on a thread-pool thread.
            _updateTimer.Change(0, 500);
        }

        private void Update(object state)
        {
            foreach (var channel in _startChannels)
            {
                // Slots are null for numbers with no device and for removed devices.
                if (channel == null)
                {
                    continue;
                }

                SetStageTime(channel.Device, channel.Stopwatch.Elapsed.TotalMinutes);

                // Only channel 1 is checked, and the check repeats on each loop pass: while any
                // param is wrong and it is not in RunMethod, it is forced to MethodMissing and its
                // RunMethodTimer is pushed to 5 s out, so the fallback stage comes 5 s after the
                // condition last held.
                if (_startChannels[0] != null && _isAnyWrongGetter() && GetStage(_startChannels[0].Device) != InstrumentStage.RunMethod)
                {
                    SetStage(_startChannels[0].Device, InstrumentStage.MethodMissing);
                    _startChannels[0].RunMethodTimer.Change(5000, 0);
                }

                EventBus.RaiseEvent(new EventBundle() { Name = $"StageTime{channel.Device.Id.Number}", Value = channel.Stopwatch.Elapsed.TotalMinutes });

                // Times are in minutes: with AnalysisTime 5, the first tick at or past 5 minutes
                // in RunMethod raises Stop, which StopAnalysis turns into BreakingOn with a
                // restarted stopwatch, so Stop is not raised again.
                if (GetAnalysisTime(channel.Device) <= channel.Stopwatch.Elapsed.TotalMinutes && GetStage(channel.Device) == InstrumentStage.RunMethod)
                {
                    EventBus.RaiseEvent(new EventBundle() { Name = "Stop", Value = channel.Device.Id.Number });
                }
            }
        }

        class StartChannelBundle
        {
            public Device Device { get; set; }

            public Stopwatch Stopwatch { get; set; }

            public Timer RunMethodTimer { get; set; }
        }

        private readonly List<StartChannelBundle> _startChannels = new List<StartChannelBundle>();

        private void AddStartChannels(Device[] devices)
        {
            foreach (var device in devices)
            {
                if (device.Id.Id != "H")
                {
                    continue;
                }

                // Numbers are taken as 1-based; the list is padded with nulls so slot number-1
                // exists, e.g. number 3 on an empty list adds three nulls and then fills the last
                // one.
                while (_startChannels.Count < device.Id.Number)
                {
                    _startChannels.Add(null);
                }

                // RunMethodTimer is created with no due time, so it fires only once RunMethod or
                // Update schedules it.
                var startChannelBundle = new StartChannelBundle
                {
                    Device = device,
                    Stopwatch = new Stopwatch(),
                    RunMethodTimer = new Timer((state) =>
                    {
                        // Ends the post-method wait: Ready when the prelaunch setting is on,
                        // otherwise BreakingOn.
                        SetStage(device, Rennodex.GCEmulator.VirtualChromatograph.Properties.Settings.Default.IsPrelaunch ? InstrumentStage.Ready : InstrumentStage.BreakingOn);
                    })
                };
                // Stage time counts from the moment the channel is added.
                startChannelBundle.Stopwatch.Start();

                _startChannels[device.Id.Number - 1] = startChannelBundle;
            }
        }

        private void RemoveStartChannels(Device[] devices)
        {
            foreach (var device in devices)
            {
                if (device.Id.Id != "H")
                {
                    continue;
                }

                // The slot is cleared rather than removed, so higher numbered channels still sit at
                // number-1.
                _startChannels[device.Id.Number - 1] = null;
            }
        }

        private void DevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                var oldDevices = e.OldItems.OfType<Device>();
                RemoveStartChannels(oldDevices.ToArray());
            }

            if (e.NewItems != null)
            {
                var newDevices = e.NewItems.OfType<Device>();
                AddStartChannels(newDevices.ToArray());
            }
        }

        private void OnEvent(Helpers.EventBundle bundle)
        {
            switch (bundle.Name)
            {
                case "Start":
                    StartAnalysis((int)bundle.Value);
                    break;
                case "Stop":
                    StopAnalysis((int)bundle.Value);
                    break;
                case "RunMethod":
                    RunMethod((int)bundle.Value);
                    break;
            }
        }

        private void SetStage(Device device, InstrumentStage stage)
        {
            var stageParam = DeviceHelper.GetParam(device, "Stage");

            // A device without a Stage param is left untouched.
            if (stageParam == null)
            {
                return;
            }

            stageParam.Measured = (int)stage;
        }

        private void SetStageTime(Device device, double time)
        {
            var stageParam = DeviceHelper.GetParam(device, "CST");

            if (stageParam == null)
            {
                return;
            }

            stageParam.Measured = time;
        }

        private InstrumentStage GetStage(Device device)
        {
            var stageParam = DeviceHelper.GetParam(device, "Stage");

            if (stageParam == null)
            {
                // A missing Stage param or an unset value reads as Ejecting, which Start and the
                // Update checks treat as neither Ready nor RunMethod.
                return InstrumentStage.Ejecting;
            }

            return stageParam.Measured == null ? InstrumentStage.Ejecting : (InstrumentStage)(int)stageParam.Measured;
        }

        private double GetAnalysisTime(Device device)
        {
            var analysisTimeParam = DeviceHelper.GetParam(device, "AnalysisTime");

            if (analysisTimeParam == null)
            {
                // Without an AnalysisTime param, a run lasts 1 minute.
                return 1;
            }

            return ParamValueHelper.GetValue<double>(analysisTimeParam, p => p.Assigned);
        }

        private void StartAnalysis(int channel)
        {
            // Start from Ready goes to BreakingOn; from any other stage it goes to RunMethod,
            // which Update then times against the analysis time.
            if (GetStage(_startChannels[channel - 1].Device) == InstrumentStage.Ready)
            {
                SetStage(_startChannels[channel - 1].Device, InstrumentStage.BreakingOn);
            }
            else
            {
                SetStage(_startChannels[channel - 1].Device, InstrumentStage.RunMethod);
            }

            ResetTime(channel);
        }

        private void StopAnalysis(int channel)
        {
            SetStage(_startChannels[channel - 1].Device, InstrumentStage.BreakingOn);

            ResetTime(channel);
        }

        private void RunMethod(int channel)
        {
            var bundle = _startChannels[channel - 1];

            SetStage(bundle.Device, InstrumentStage.MethodMissing);

            var param = bundle.Device.Params[bundle.Device.Id.Id, bundle.Device.Id.Number, "RunMethod"];

            if (param != null)
            {
                // The run is marked on the RunMethod param with a new random measured value, then
                // Tag set true and back to false.
                param.Measured = new Random().Next();
                param.Tag = true;
                param.Tag = false;
            }
            // One-shot delay of channel+2 seconds, e.g. 3 s on channel 1 and 4 s on channel 2,
            // before the timer callback leaves MethodMissing.
            bundle.RunMethodTimer.Change((channel + 2) * 1000, 0);
            // Lets the owner clear wrong flags, which also stops Update from holding channel 1 at
            // MethodMissing.
            _onRunMethod?.Invoke();

            ResetTime(channel);
        }

        private void ResetTime(int channel)
        {
            // Each stage change restarts the stopwatch, so CST and StageTime report time spent in
            // the current stage.
            _startChannels[channel - 1].Stopwatch.Restart();
        }

        public void Dispose()
        {
            EventBus.OnEvent -= OnEvent;
            _chromatograph.Devices.CollectionChanged -= DevicesCollectionChanged;
            // Disposing the update timer stops further ticks; bus events and device changes no
            // longer reach the engine either.
            _updateTimer.Dispose();
        }
    }
}
