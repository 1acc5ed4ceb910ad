/*
 * Displays the compiled vial schedule of an HSDevice on asHSTimeLine and tracks the device's
 * current time and thermostat position count. Assigning HSDevice detaches the handlers from the
 * old device and attaches them to the new one, then syncs the current state. Device events are
 * marshalled to the dispatcher, and each timeline write happens under timeLineLocker. Compiled
 * results become ITimeLineVial entries by merging each vial's Load and Incubation ranges and
 * converting seconds to minutes. Error and VialNumber raise PropertyChanged and feed the button
 * handler that reports a vial error to the device.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Rennodex.Periphery.ASHS.TimeLine;
using Rennodex.PeripheryPlugin.Common;

namespace Rennodex.Periphery.ASHS.UI
{
    /// <summary>
    /// Interaction logic for HSTimeLine.xaml
    /// </summary>
    public partial class HSTimeLine : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Guards every write to asHSTimeLine made from the event handlers and SetupVials.
        /// </summary>
        private readonly object timeLineLocker = new object();
        private HSDevice _hsDevice;
        private int _vialNumber = 2;
        private HSVialError _error;

        public HSTimeLine()
        {
            InitializeComponent();
        }

        private void Subscribe(HSDevice device, bool flg)
        {
            if (device == null)
                return;

            // Handlers are always removed first, so subscribing the same device twice never
            // attaches them twice. Removing a handler that is not attached is a no-op for C#
            // events.
            device.VialsCompiled -= device_VialsCompiled;
            device.HSConnection.CurTimeChanged -= HsConnectionCurTimeChanged;
            device.HSConnection.OnInitChanged -= HSConnection_OnInitChanged;
            if (flg)
            {
                device.VialsCompiled += device_VialsCompiled;
                device.HSConnection.CurTimeChanged += HsConnectionCurTimeChanged;
                device.HSConnection.OnInitChanged += HSConnection_OnInitChanged;
                // Runs an initial sync so the timeline reflects the device's current state without
                // waiting for the next event.
                UpdateDependencies(device);
            }
        }

        private void UpdateDependencies(HSDevice device)
        {
            // Init can be null before the hardware config arrives. ThermoCount is then left as it
            // is until OnInitChanged supplies the value.
            if (device.HSConnection.Init != null)
            {
                lock (timeLineLocker)
                {
                    asHSTimeLine.ThermoCount = device.HSConnection.Init.ThermostatPositionNum;
                }
            }
            SetupVials(device.ActiveSeriesIndex);
        }

        void HSConnection_OnInitChanged(HSConfigCadr hardConfig)
        {
            // Dispatcher.Invoke is synchronous, so the raising thread blocks until the UI thread
            // has run this.
            Dispatcher.Invoke(new Action(() =>
            {
                if (hardConfig == null)
                    return;

                lock (timeLineLocker)
                {
                    asHSTimeLine.ThermoCount = hardConfig.ThermostatPositionNum;
                }
            }), new object[0]);
        }

        void HsConnectionCurTimeChanged(int value)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                lock (timeLineLocker)
                {
                    // Converts seconds to minutes, so 90 becomes 1.5. A negative value hides the
                    // current-time marker but still sets CurTime.
                    asHSTimeLine.CurTime = value / 60.0;
                    asHSTimeLine.ShowCurTime = value >= 0;
                }
            }), new object[0]);
        }

        /// <summary>
        /// Can be raised on any thread; SetupVials is marshalled to the dispatcher.
        /// </summary>
        void device_VialsCompiled(int seriesIndex)
        {
            Dispatcher.Invoke(new Action(() => SetupVials(seriesIndex)), new object[0]);
        }

        private void SetupVials(int seriesIndex)
        {
            lock (timeLineLocker)
            {
                var dev = HSDevice;
                // With no device, the timeline is cleared to an empty vial set.
                if (dev == null)
                {
                    asHSTimeLine.SetVials(new ITimeLineVial[0]);
                    return;
                }
                // When there is no result for the series, the vials already shown stay on the
                // timeline.
                if (dev.CompiledResult.ContainsKey(seriesIndex))
                    asHSTimeLine.SetVials(Convert(dev.CompiledResult[seriesIndex]));
            }
        }

        /// <summary>
        /// Merges ranges into one entry per vial, matched by Tag == vial. A vial's Load range must
        /// come before its Incubation range, because the incubation figure subtracts StartTime and
        /// LoadTime. Range types other than Load and Incubation are ignored. Example: Load 0–120 s
        /// gives StartTime 0 and LoadTime 2. Incubation 720–780 s then gives IncubationTime
        /// 12−0−2=10 and SamplingTime 1. With AnalyseTime 600 and DelayTime 60, EndTime is
        /// 0+2+10+1+10+1=24 minutes.
        /// </summary>
        private ITimeLineVial[] Convert(OptimizeResult<IHSVial> res)
        {
            if (res == null)
                return new ITimeLineVial[0];

            var list = new List<TimeLineVial>();
            foreach (var rangeData in res.TimeLine.Ranges)
            {
                var hsVial = rangeData.Vial;

                var vial = list.FirstOrDefault(a => a.Tag == hsVial);
                if (vial == null)
                {
                    vial = new TimeLineVial {Tag = hsVial};
                    list.Add(vial);
                }
                switch (rangeData.RangeType)
                {
                    case RangeType.Load:
                        vial.StartTime = SecToMin(rangeData.Min);
                        vial.LoadTime = SecToMin(rangeData.Max - rangeData.Min);
                        vial.Name = string.Format("{0}", hsVial.VialNumber);
                        break;
                    case RangeType.Incubation:
                        vial.IncubationTime = SecToMin(rangeData.Min) - vial.StartTime - vial.LoadTime;
                        vial.SamplingTime = SecToMin(rangeData.Max - rangeData.Min);
                        // When the vial carries any of these three errors, AnalysisTime and
                        // DelayTime are left unset, and EndTime is then summed from whatever
                        // values they hold.
                        if (!hsVial.Error.Contains(HSVialError.NoCanAnaliseTime) &&
                            !hsVial.Error.Contains(HSVialError.NoCanAnaliseTimePrec) &&
                            !hsVial.Error.Contains(HSVialError.InternalAnaliseCntStop))
                        {
                            vial.AnalysisTime = SecToMin(hsVial.AnalyseTime);
                            vial.DelayTime = SecToMin(hsVial.DelayTime);
                        }
                        vial.IncubatorNumber = hsVial.IncubatorNumber;
                        vial.EndTime = vial.StartTime + vial.LoadTime + vial.IncubationTime + vial.SamplingTime + vial.AnalysisTime + vial.DelayTime;
                        break;
                }
            }
            return list.ToArray();
        }

        private double SecToMin(double sec)
        {
            return sec / 60.0;
        }

        #region Properties

        public HSDevice HSDevice
        {
            get { return _hsDevice; }
            set
            {
                // The old device is unsubscribed before the field is replaced. The new
                // subscription then runs UpdateDependencies, whose SetupVials reads HSDevice and
                // so must see the new device.
                Subscribe(_hsDevice, false);
                _hsDevice = value;
                Subscribe(_hsDevice, true);
            }
        }

        public HSVialError Error
        {
            get { return _error; }
            set
            {
                _error = value;
                OnPropertyChanged("Error");
            }
        }

        public int VialNumber
        {
            get { return _vialNumber; }
            set
            {
                _vialNumber = value;
                OnPropertyChanged("VialNumber");
            }
        }

        #endregion Properties

        #region обработчики конфликтов

        private void ButtonThermoClick(object sender, RoutedEventArgs e)
        {
            // Reports the bound Error and VialNumber to the current device with a null third
            // argument. This dereferences _hsDevice, so a device must be assigned.
            _hsDevice.ErrorVial(Error, VialNumber, null);
        }

        #endregion обработчики конфликтов

        #region PropChange
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion PropChange

    }
}
