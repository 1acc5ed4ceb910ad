/*
 * Options for the build-calibration action, raising a property-change notification on each change
 * and saved as JSON by that action. They decide whether completion checks the calibration with the
 * service, whether a run continues earlier points, and how IsLastDateMethod flags are set. They
 * also hold a calibrations count that is never below its minimum.
 */
using Rennodex.Panel.Aggregator.Scheduler.Engines;
using Rennodex.Panel.Common.Helpers;
using System;
using System.Linq;

namespace Rennodex.Panel.Aggregator.Scheduler.GroupActions.Calibration
{
    public class CalibrationActionSettings : NotifyPropertyChanged
    {
        private bool _graduationControl = false;
        private CalibrationUnacceptableActions _calibrationUnacceptedAction;
        private CalibrationUnacceptableFinishActions _calibrationUnacceptableFinishAction;
        private bool _oneTaskCalibration;
        private const uint MinCalibrationsCount = 3;
        /// <summary>
        /// Starts at the minimum of 3, so a freshly created instance already satisfies the setter's
        /// lower bound.
        /// </summary>
        private uint _taskCalibrationsCount = MinCalibrationsCount;
        private bool _continueCalibration;
        /// <summary>
        /// A public field holding the property name that ContinueCalibration reports in its change
        /// notification.
        /// </summary>
        public string ContinueCalibrationPropertyName = nameof(ContinueCalibration);

        /// <summary>
        /// Контролировать график калибровки
        /// </summary>
        public bool GraduationControl
        {
            get => _graduationControl;
            set => SetProperty(ref _graduationControl, value);
        }

        /// <summary>
        /// Действия при неудачной калибровке
        /// </summary>
        public CalibrationUnacceptableActions CalibrationUnacceptedAction
        {
            get => _calibrationUnacceptedAction;
            set => SetProperty(ref _calibrationUnacceptedAction, value);
        }


        public CalibrationUnacceptableFinishActions CalibrationUnacceptableFinishAction
        {
            get => _calibrationUnacceptableFinishAction;
            set => SetProperty(ref _calibrationUnacceptableFinishAction, value);
        }

        public bool OneTaskCalibration
        {
            get => _oneTaskCalibration;
            set => SetProperty(ref _oneTaskCalibration, value);
        }

        public uint TaskCalibrationsCount
        {
            get => _taskCalibrationsCount;
            // Values below 3 are raised to 3. For example, setting 1 stores 3, while 5 is kept as
            // 5.
            set => SetProperty(ref _taskCalibrationsCount, Math.Max(value, MinCalibrationsCount));
        }

        public bool ContinueCalibration
        {
            get => _continueCalibration;
            set => SetProperty(ref _continueCalibration, value, ContinueCalibrationPropertyName);
        }
    }
}
