/*
 * Keeps one flat Params collection that mirrors the parameters of every device on the
 * chromatograph, and follows device and parameter collection changes so the mirror stays current
 * when devices or their parameters come and go. The detector, diagnostic, gas and autosampler
 * engines all share this one collection. Every parameter added to it is checked for the Wrong flag
 * and watched for later changes to that flag, which gives the start channel engine its list of
 * wrong parameters. Parameters received from the chromatograph are handled one at a time on a
 * queued work item: device "H" Start, Stop and RunMethod become EventBus events, and a "C"
 * VolumeCheat value sets the simulator volume.
 */
using Rennodex.Converter.Logger;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    internal class Logic : IDisposable
    {
        private readonly Chromatograph _chromatograph;
        private readonly DetectorEngine _detectorEngine;
        private readonly AutosamplerEngine _autosamplerEngine;
        private readonly Params _params;
        private readonly StartChannelEngine _startChannelEngine;
        /// <summary>
        /// Current device collection; it is only replaced through the Devices property, which moves
        /// every subscription across.
        /// </summary>
        private Devices _devices;
        private readonly DiagnosticEngine _diagnosticEngine;
        private readonly GasEngine _gasEngine;
        
        // Команды
        private const string StartChannelDeviceId = "H";

        private const string StartCommandId = "Start";
        private const string StopCommandId = "Stop";
        private const string RunMethodCommandId = "RunMethod";

        private const string StartedCommandId = "Started";
        private const string StoppedCommandId = "Stopped";

        private const string StageCommandId = "Stage";

        private const string CommandDeviceId = "N";

        /// <summary>
        /// The setter empties the parameter mirror and detaches from the old collection and each of
        /// its devices before it switches, so no old device keeps feeding _params; it then rebuilds
        /// the mirror from the new devices and reattaches, and a null value leaves the mirror
        /// empty.
        /// </summary>
        private Devices Devices 
        {
            get => _devices;
            set
            {
                _params.Clear();
                if (_devices != null)
                {
                    _devices.CollectionChanged -= DevicesCollectionChanged;
                    foreach (var device in _devices)
                    {
                        device.Params.CollectionChanged -= DeviceParamsCollectionchanged;
                    }
                }
                _devices = value;
                if (_devices != null)
                {
                    _devices.CollectionChanged += DevicesCollectionChanged;
                    _params.AddRange(_devices.SelectMany(d => d.Params));
                    foreach (var device in _devices)
                    {
                        device.Params.CollectionChanged += DeviceParamsCollectionchanged;
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the queued ParamReceived work items so that event raising and volume updates
        /// never overlap.
        /// </summary>
        private readonly object _sync = new object();

        /// <summary>
        /// _params and its handler are created before SubscribeChromatograph, so the initial device
        /// parameters pass through ParamsCollectionChanged and are checked and watched from the
        /// start. The engines are built afterwards and share the same collection.
        /// </summary>
        public Logic(Chromatograph chromatograph)
        {
            _params = new Params();
            _params.CollectionChanged += ParamsCollectionChanged;
            _chromatograph = chromatograph;
            SubscribeChromatograph(chromatograph);
            _detectorEngine = new DetectorEngine(_params, FindDevice);
            _diagnosticEngine = new DiagnosticEngine(_params);
            _gasEngine = new GasEngine(_params);
            // The start channel engine gets a test that is true while any parameter is flagged
            // Wrong, and an action that clears the flags. The action iterates a copy because each
            // cleared flag runs CheckWrong, which removes that entry from _wrongParams.
            _startChannelEngine = new StartChannelEngine(chromatograph, () => _wrongParams.Count > 0, () =>
            {
                _wrongParams.ToArray().ProcessAll(p => p.Wrong = false);
            });
            _autosamplerEngine = new AutosamplerEngine(_params);
        }

        /// <summary>
        /// Matches on both the device letter and the device number, so "H" number 1 and "H" number
        /// 2 stay distinct. It works on a snapshot of the field and returns null when there are no
        /// devices or no device matches.
        /// </summary>
        private Device FindDevice(Param param)
        {
            var devices = _devices;
            if (devices != null)
            {
                return devices.ToArray()
                    .FirstOrDefault(d => d.Id.Id == param.Id.DeviceId && d.Id.Number == param.Id.DeviceNumber);
            }
            return default(Device);
        }

        /// <summary>
        /// Parameters whose Wrong flag is currently set, with no duplicates. Every access locks on
        /// the list itself because updates come from property-change events.
        /// </summary>
        private readonly List<Param> _wrongParams = new List<Param>();

        private void ParamsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // Checking on add counts parameters that were already Wrong before they joined the
                // collection.
                foreach (var param in e.NewItems.OfType<Param>())
                {
                    CheckWrong(param);
                    param.PropertyChanged += ParamPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (var param in e.OldItems.OfType<Param>())
                {
                    param.PropertyChanged -= ParamPropertyChanged;
                    lock (_wrongParams)
                    {
                        _wrongParams.Remove(param);
                    }
                }
            }
        }

        private void ParamPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to Wrong matter here, so every other property change is ignored.
            if (e.PropertyName != nameof(Param.Wrong))
            {
                return;
            }
            CheckWrong(sender as Param);
        }

        /// <summary>
        /// Adds the parameter when Wrong is set and it is not already listed, and removes it
        /// otherwise. Setting Wrong true twice leaves a single entry, and one false removes it.
        /// </summary>
        private void CheckWrong(Param param)
        {
            lock (_wrongParams)
            {
                if (param.Wrong)
                {
                    if (!_wrongParams.Contains(param))
                    {
                        _wrongParams.Add(param);
                    }
                }
                else
                {
                    _wrongParams.RemoveAll(p => p == param);
                }
            }
        }

        private void SubscribeChromatograph(Chromatograph chromatograph)
        {
            chromatograph.ParamReceived += ParamReceived;
            chromatograph.PropertyChanged += ChromatographPropertyChanged;
            Devices = chromatograph.Devices;
        }

        private void ChromatographPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a replaced Devices collection is handled; the setter moves all subscriptions
            // across.
            if (e.PropertyName != nameof(_chromatograph.Devices))
            {
                return;
            }
            Devices = _chromatograph.Devices;
        }

        private void DevicesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Removals run before additions, so a replace event drops the old device's parameters
            // before it adds the new ones.
            if (e.OldItems != null)
            {
                foreach (var device in e.OldItems.OfType<Device>())
                {
                    UnsubscribeDevice(device);
                }
            }
            if (e.NewItems != null)
            {
                foreach (var device in e.NewItems.OfType<Device>())
                {
                    SubscribeDevice(device);
                }
            }
        }

        private void SubscribeDevice(Device device)
        {
            device.Params.CollectionChanged += DeviceParamsCollectionchanged;
            foreach (var param in device.Params)
            {
                _params.Add(param);
            }
        }

        private void DeviceParamsCollectionchanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var param in e.NewItems.OfType<Param>())
                {
                    _params.Add(param);
                }
            }
            if (e.OldItems != null)
            {
                foreach (var param in e.OldItems.OfType<Param>())
                {
                    _params.Remove(param);
                }
            }
        }

        private void UnsubscribeDevice(Device device)
        {
            device.Params.CollectionChanged -= DeviceParamsCollectionchanged;
            foreach (var param in device.Params)
            {
                _params.Remove(param);
            }
        }

        /// <summary>
        /// Returns at once and does the work on a queued item under _sync. Any exception is logged
        /// rather than thrown back to the chromatograph.
        /// </summary>
        private void ParamReceived(Device device, Param param, object previousValue)
        {
            PanelThreadHelper.QueueUserWorkItem(() => {
                lock (_sync)
                {
                    try
                    {
                        // The assigned value is read as a double and stored in the shared
                        // SignalSimulator.Volume.
                        if (param.Id.DeviceId == "C" && param.Id.ParamId == "VolumeCheat")
                        {
                            SignalSimulator.Volume = ParamValueHelper.GetValue<double>(param, p => p.Assigned);
                        }
                        // For a start channel device, the parameter id picks the event name and
                        // the device number becomes its value: parameter Stop on "H" number 2
                        // raises "Stop" with value 2.
                        if (device.Id.Id == StartChannelDeviceId)
                        {
                            if (param.Id.ParamId == "Start")
                            {
                                EventBus.RaiseEvent(new EventBundle() { Name = "Start", Value = param.Id.DeviceNumber });
                            }
                            if (param.Id.ParamId == "Stop")
                            {
                                EventBus.RaiseEvent(new EventBundle() { Name = "Stop", Value = param.Id.DeviceNumber });
                            }
                            if (param.Id.ParamId == "RunMethod")
                            {
                                EventBus.RaiseEvent(new EventBundle() { Name = "RunMethod", Value = param.Id.DeviceNumber });
                            }
                        }
                    }
                    catch(Exception exc)
                    {
                        EventsLogger.Error(this, exc, "{AC4AA1ED-D3AE-4192-8EDC-DEF33CFD19D0}");
                    }
                }
            });
        }

        /// <summary>
        /// Disposes the detector, gas and start channel engines, then detaches from the
        /// chromatograph's parameter events and from its current device collection.
        /// </summary>
        public void Dispose()
        {
            _detectorEngine.Dispose();
            _gasEngine.Dispose();
            _startChannelEngine.Dispose();
            _chromatograph.ParamReceived -= ParamReceived;
            _chromatograph.Devices.CollectionChanged -= DevicesCollectionChanged;
        }
    }
}
