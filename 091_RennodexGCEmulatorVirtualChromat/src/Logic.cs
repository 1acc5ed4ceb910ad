/*
 * Gathers the params of every chromatograph device into one observable list that the detector,
 * diagnostic and autosampler engines share, and keeps it in step as the device list, or any
 * device's param list, changes or is replaced. Each param in that list is watched for its Wrong
 * flag, and flagged params are collected so the start-channel engine can ask whether any exist and
 * clear them when a method is run. Params received by the chromatograph are handled one at a time
 * on a worker thread, and commands for the start-channel device become Start, Stop and RunMethod
 * events on the shared event bus.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    internal class Logic : IDisposable
    {
        private readonly Chromatograph _chromatograph;
        private readonly DetectorEngine _detectorEngine;
        private readonly AutosamplerEngine _autosamplerEngine;
        /// <summary>
        /// Single flat list handed to the engines; the handlers below add and remove params as
        /// devices and their param lists change.
        /// </summary>
        private readonly Rennodex.Panel.Common.Params _params = new Rennodex.Panel.Common.Params();
        private readonly StartChannelEngine _startChannelEngine;
        private Devices _devices;
        private readonly DiagnosticEngine _diagnosticEngine;

        private Devices Devices
        {
            get
            {
                return _devices;
            }

            set
            {
                // The list is emptied before rewiring so params of the old device list do not stay
                // behind.
                _params.Clear();

                if (_devices != null)
                {
                    // Handlers come off the old collections so their later changes no longer reach
                    // _params.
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
        /// Lock that makes ParamReceived handle one command at a time.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// Params whose Wrong flag is set; guarded by locking the list itself.
        /// </summary>
        private readonly List<Param> _wrongParams = new List<Param>();

        public Logic(Chromatograph chromatograph)
        {
            // Subscribed before the device list is attached, so params added by the Devices setter
            // already get a Wrong check and a property handler.
            _params.CollectionChanged += ParamsCollectionChanged;

            _chromatograph = chromatograph;

            SubscribeChromatograph(chromatograph);

            // Engines are built after _params is filled, so each starts from the full current
            // list.
            _detectorEngine = new DetectorEngine(_params);
            _diagnosticEngine = new DiagnosticEngine(_params);

            // Setting Wrong to false lets CheckWrong drop each param from the list when that
            // change is reported; iterating a copy keeps the loop off a list being changed under
            // it.
            _startChannelEngine = new StartChannelEngine(chromatograph, () => _wrongParams.Count > 0, () =>
            {
                _wrongParams.ToArray().ProcessAll(p =>
                {
                    p.Wrong = false;
                });
            });

            _autosamplerEngine = new AutosamplerEngine(_params);
        }

        private void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var param in e.NewItems.OfType<Param>())
                {
                    // A param that arrives already flagged is counted without waiting for a
                    // property change.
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
                        // A removed param leaves the flagged list even if its flag is still set.
                        _wrongParams.Remove(param);
                    }
                }
            }
        }

        private void ParamPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Wrong")
            {
                return;
            }

            CheckWrong(sender as Param);
        }

        private void CheckWrong(Param param)
        {
            lock (_wrongParams)
            {
                // Membership follows the flag's value at the time of the call.
                if (param.Wrong)
                {
                    _wrongParams.Add(param);
                }
                else
                {
                    _wrongParams.Remove(param);
                }
            }
        }

        /// <summary>
        /// Device id whose params are start-channel commands; StartChannelEngine matches the same
        /// "H" literally.
        /// </summary>
        private const string StartChannelDeviceId = "H";
        private const string StartCommandId = "Start";
        private const string StopCommandId = "Stop";
        private const string RunMethodCommandId = "RunMethod";
        private const string StartedCommandId = "Started";
        private const string StoppedCommandId = "Stopped";
        private const string StageCommandId = "Stage";
        private const string CommandDeviceId = "N";

        private void SubscribeChromatograph(Chromatograph chromatograph)
        {
            chromatograph.ParamReceived += ParamReceived;
            chromatograph.PropertyChanged += ChromatographPropertyChanged;

            // Assigning through the property wires the current device list and fills _params.
            Devices = chromatograph.Devices;
        }

        private void ChromatographPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Devices")
            {
                return;
            }

            // A replaced device list goes through the setter, which detaches the old list and
            // loads the new one.
            Devices = _chromatograph.Devices;
        }

        private void DevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Old devices are handled before new ones, so a replace first removes the outgoing
            // params and then adds the incoming ones.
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

        private void DeviceParamsCollectionchanged(object sender, NotifyCollectionChangedEventArgs e)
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

        private void ParamReceived(Device device, Param param, object previousValue)
        {
            // Handling moves off the raising thread; the lock then keeps queued commands from
            // running at the same time.
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                lock (_sync)
                {
                    try
                    {
                        EventsLogger.Info(this, "+Обработка команды {0}", param);

                        // A VolumeCheat param on device C sets the simulator's volume from the
                        // param's assigned value.
                        if (param.Id.DeviceId == "C" && param.Id.ParamId == "VolumeCheat")
                        {
                            SignalSimulator.Volume = ParamValueHelper.GetValue<double>(param, p => p.Assigned);
                        }

                        if (device.Id.Id == StartChannelDeviceId)
                        {
                            if (param.Id.ParamId == StartCommandId)
                            {
                                // Value is the param's device number, which is the start channel
                                // that the Start, Stop and RunMethod handlers index by.
                                EventBus.RaiseEvent(new EventBundle() { Name = StartCommandId, Value = param.Id.DeviceNumber });
                            }

                            if (param.Id.ParamId == StopCommandId)
                            {
                                EventBus.RaiseEvent(new EventBundle() { Name = StopCommandId, Value = param.Id.DeviceNumber });
                            }

                            if (param.Id.ParamId == RunMethodCommandId)
                            {
                                EventBus.RaiseEvent(new EventBundle() { Name = RunMethodCommandId, Value = param.Id.DeviceNumber });
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and swallowed so one failing command does not end the
                        // worker item.
                        EventsLogger.Error(this, e, "{AC4AA1ED-D3AE-4192-8EDC-DEF33CFD19D0}");
                    }
                    finally
                    {
                        // The closing log entry sits in finally so it is written on both success
                        // and failure.
                        EventsLogger.Info(this, "-Обработка команды {0}", param);
                    }
                }
            });
        }

        public void Dispose()
        {
            // Detaches from the chromatograph so no further commands or device changes reach this
            // object.
            _detectorEngine.Dispose();
            _startChannelEngine.Dispose();

            _chromatograph.ParamReceived -= ParamReceived;
            _chromatograph.Devices.CollectionChanged -= DevicesCollectionChanged;
        }
    }
}
