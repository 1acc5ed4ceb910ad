/*
 * Drives a peripheral that either asks the master to start an analysis on the configured channel
 * or waits until that channel reports it has started. Execute receives the Stage produced by
 * GetStages and reads the work mode from its Settings. It then talks to Communication.Master for
 * that mode. Start and Stop set a shared flag that the waiting loop polls as its abort condition.
 * IsBusy and DeviceState are raised as property changes during a wait and cleared however Execute
 * ends. IsManualPrelaunch reports the same mode choice to callers.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Peripheral.Common;


namespace Rennodex.Periphery.Autostart
{
    internal class Device : NotifyPropertyChanged, ISettingsExportSupportDevice, IPeripheralBusyDevice, IManualPrelaunchDevice
    {
        #region MEMBERS

        private bool _isBusy;
        private string _deviceState;

        #endregion

        #region CTOR

        public Device(IPeripheralCommunication communication)
        {
            Communication = communication;
        }

        #endregion

        #region IPANELPLUGIN

        public string Id => "Autostart";

        public string Name => Properties.Resources.Plugin_Name;

        public IPeripheralCommunication Communication { get; private set; }


        /// <summary>
        /// Set by Stop and cleared only by Start, so once Stop has run the flag stays true into
        /// later Execute calls until Start is called again.
        /// </summary>
        private bool _stopPending;

        public PeripheralStageExecutionResult Execute(IPanelStage stage)
        {
            try
            {
                // Any stage that is not a Stage, including null, ends as Failed without throwing;
                // the finally block still resets busy state.
                var st = stage as Stage;
                if (st == null)
                {
                    return new PeripheralStageExecutionResult()
                    {
                        Result = PeripheralExecutionResult.Failed
                    };
                }

                // A work mode outside the two known members throws ArgumentOutOfRangeException,
                // which still passes through the finally block.
                switch (st.Settings.InternalSettings.WorkMode)
                {
                    case WorkMode.Autostart:
                        RaiseOnMessage(Properties.Resources.Device_Execute_Старт);
                        // A true result from StartAnalysis becomes Successful; false becomes
                        // Timeout with a message and no retry.
                        var communicationResult = Communication.Master.StartAnalysis(st.Settings.StartChannel, this);
                        return new PeripheralStageExecutionResult()
                        {
                            Result = communicationResult
                                ? PeripheralExecutionResult.Successful
                                : PeripheralExecutionResult.Timeout,
                            Message = communicationResult ? "" : "No response to start"
                        };
                    case WorkMode.StartWaiting:
                        // Busy state is published before the wait so observers can see it during
                        // the wait; the finally block clears it on every exit path.
                        DeviceState = Properties.Resources.StartWaiting;
                        IsBusy = true;
                        if (!WaitHelper.Wait(() =>
                            {
                                // Adjusts the culture of the thread that runs this condition
                                // before the localized popup text is read.
                                PanelThreadHelper.AdjustCurrentThreadCulture();
                                // While the channel reports WaitingStart, a popup is shown on each
                                // poll. The stage is queried again below, so the popup and the
                                // return value can see different stages.
                                if (Communication.Master.GetStage(st.Settings.StartChannel) == GCStages.WaitingStart)
                                {
                                    MessageHelper.PopupMessage(Properties.Resources.Device_Execute_Введите_пробу,
                                        Ph.P(), 0xFFFF0000);
                                }

                                // Returning true ends the wait and leads to Successful.
                                return Communication.Master.GetStage(st.Settings.StartChannel) == GCStages.Started;
                            }, 1000,
                            () => _stopPending))
                        {
                            return new PeripheralStageExecutionResult()
                            {
                                Result = PeripheralExecutionResult.UserInterrupt
                            };
                        }

                        return new PeripheralStageExecutionResult()
                        {
                            Result = PeripheralExecutionResult.Successful
                        };
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally
            {
                // Runs for every branch, including the Autostart path that never set these values,
                // the failed cast and thrown exceptions.
                DeviceState = "";
                IsBusy = false;
            }
        }

        public string PluginId => Plugin.ID;

        public void Dispose()
        {
        }


        public void InformEvent(GCEvents ev, int startChannel)
        {
        }

        public void Start()
        {
            _stopPending = false;
        }

        public void Stop()
        {
            _stopPending = true;
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }

        public event Action<IPeripheralDevice, bool, string> OnMessage;

        /// <summary>
        /// Yields exactly one stage per settings object.
        /// </summary>
        public IEnumerable<IPanelStage> GetStages(IPeripheralSettings settings)
        {
            yield return new Stage(settings as Settings);
        }

        /// <summary>
        /// Sends the message with the boolean argument fixed to false.
        /// </summary>
        protected virtual void RaiseOnMessage(string message)
        {
            OnMessage?.Invoke(this, false, message);
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public string DeviceState
        {
            get { return _deviceState; }
            set { SetProperty(ref _deviceState, value); }
        }

        #endregion

        public string GetSettings()
        {
            return null;
        }

        public void SetSettings(string settings)
        {
        }

        public event Action<ISettingsExportSupportDevice, string> OnDataToUI;

        public void DataFromUI(string data)
        {
        }

        public bool SetExtraneousMethod(string data)
        {
            return true;
        }

        public string GetMethodByName(string name)
        {
            return "";
        }

        protected virtual void RaiseOnDataToUi(string data)
        {
            OnDataToUI?.Invoke(this, data);
        }

        /// <summary>
        /// Only StartWaiting counts as manual prelaunch; non-Settings input and every other mode
        /// return false.
        /// </summary>
        public bool IsManualPrelaunch(IPeripheralSettings settings)
        {
            var uScheduleSettings = settings as Settings;
            if (uScheduleSettings == null)
            {
                return false;
            }

            switch (uScheduleSettings.InternalSettings.WorkMode)
            {
                case WorkMode.Autostart:
                    return false;
                case WorkMode.StartWaiting:
                    return true;
                default:
                    return false;
            }
        }
    }
}
