/*
 * Holds the pass/fail outcome of ten device checks: a common test, three supply-voltage tests, two
 * axis tests, two idle-move tests, a touch-sensor test and a tap-position test. Each flag is a
 * property backed by its own field, and its setter notifies listeners through PropertyChanged.
 * Serialize hands all ten flags to a StreamWrapper one after another, so the order of those calls
 * is the layout of the flags in the stream.
 */
using System;
using System.ComponentModel;
using Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager.LASData
{
    /// <summary>
    /// [Serializable] lets runtime serialization copy the private backing fields; the event field
    /// is excluded further down, so subscribers are not part of the copy.
    /// </summary>
    [Serializable]
    public class LASDiagnosticsResult : ILasDiagnosticResults
    {
        /// <summary>
        /// Each setter stores the value before raising PropertyChanged, so listeners read the new
        /// value. Notification fires on every assignment, even when the value is unchanged.
        /// </summary>
        public bool DeviceCommonTestResult
        {
            get => _deviceCommonTestResult;
            set
            {
                _deviceCommonTestResult = value;
                RaisePropertyChanged(nameof(DeviceCommonTestResult));
            }
        }
        private bool _deviceCommonTestResult;

        /// <summary>
        /// The three voltage flags go to Serialize in the order five, twelve, twenty-four, directly
        /// after the common test.
        /// </summary>
        public bool DevicePlusFiveVoltsTestResult
        {
            get => _devicePlus5VoltsTestResult;
            set
            {
                _devicePlus5VoltsTestResult = value;
                RaisePropertyChanged(nameof(DevicePlusFiveVoltsTestResult));
            }
        }
        private bool _devicePlus5VoltsTestResult;

        public bool DevicePlusTwelveVoltsTestResult
        {
            get => _devicePlus12VoltsTestResult;
            set
            {
                _devicePlus12VoltsTestResult = value;
                RaisePropertyChanged(nameof(DevicePlusTwelveVoltsTestResult));
            }
        }
        private bool _devicePlus12VoltsTestResult;

        public bool DevicePlusTwentyfourVoltsTestResult
        {
            get => _devicePlus24VoltsTestResult;
            set
            {
                _devicePlus24VoltsTestResult = value;
                RaisePropertyChanged(nameof(DevicePlusTwentyfourVoltsTestResult));
            }
        }
        private bool _devicePlus24VoltsTestResult;

        public bool XAxiTestResult
        {
            get => _xAxiTestResult;
            set
            {
                _xAxiTestResult = value;
                RaisePropertyChanged(nameof(XAxiTestResult));
            }
        }
        private bool _xAxiTestResult;

        public bool YAxiTestResult
        {
            get => _yAxiTestResult;
            set
            {
                _yAxiTestResult = value;
                RaisePropertyChanged(nameof(YAxiTestResult));
            }
        }
        private bool _yAxiTestResult;

        public bool ThickIdleMoveTestResult
        {
            get => _thickIdleMoveTestResult;
            set
            {
                _thickIdleMoveTestResult = value;
                RaisePropertyChanged(nameof(ThickIdleMoveTestResult));
            }
        }
        private bool _thickIdleMoveTestResult;

        public bool ThinIdleMoveTestResult
        {
            get => _thinIdleMoveTestResult;
            set
            {
                _thinIdleMoveTestResult = value;
                RaisePropertyChanged(nameof(ThinIdleMoveTestResult));
            }
        }
        private bool _thinIdleMoveTestResult;

        public bool TouchSensorTestResult
        {
            get => _touchSensorTestResult;
            set
            {
                _touchSensorTestResult = value;
                RaisePropertyChanged(nameof(TouchSensorTestResult));
            }
        }
        private bool _touchSensorTestResult;

        public bool TapPositionTestResult
        {
            get => _tapPositionTestResult;
            set
            {
                _tapPositionTestResult = value;
                RaisePropertyChanged(nameof(TapPositionTestResult));
            }
        }
        private bool _tapPositionTestResult;

        /// <summary>
        /// The field: target applies NonSerialized to the compiler-generated delegate field, so
        /// serialized copies leave the subscriber list out and a deserialized instance starts with
        /// no handlers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null-conditional call does nothing when no one has subscribed.
        /// </summary>
        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The position of each AsBool call fixes where its flag sits in the stream, so inserting
        /// or reordering a call shifts every flag after it.
        /// </summary>
        public void Serialize(StreamWrapper stream)
        {
            // Each call passes a getter and a setter lambda. The setter goes through the property
            // rather than the field, so any value the wrapper assigns also raises PropertyChanged.
            stream.AsBool((() => DeviceCommonTestResult), val => DeviceCommonTestResult = val);
            stream.AsBool((() => DevicePlusFiveVoltsTestResult), val => DevicePlusFiveVoltsTestResult = val);
            stream.AsBool((() => DevicePlusTwelveVoltsTestResult), val => DevicePlusTwelveVoltsTestResult = val);
            stream.AsBool((() => DevicePlusTwentyfourVoltsTestResult), val => DevicePlusTwentyfourVoltsTestResult = val);
            stream.AsBool((() => XAxiTestResult), val => XAxiTestResult = val);
            stream.AsBool((() => YAxiTestResult), val => YAxiTestResult = val);
            stream.AsBool((() => ThickIdleMoveTestResult), val => ThickIdleMoveTestResult = val);
            stream.AsBool((() => ThinIdleMoveTestResult), val => ThinIdleMoveTestResult = val);
            stream.AsBool((() => TouchSensorTestResult), val => TouchSensorTestResult = val);
            stream.AsBool((() => TapPositionTestResult), val => TapPositionTestResult = val);
        }
    }
}
