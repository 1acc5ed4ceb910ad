/*
 * Represents one maintenance operation whose current count and limit live in two instrument
 * parameters rather than in the object itself. Only the two id strings are persisted; the Param
 * references are bound at runtime by the manager and excluded from XML serialization. Whenever
 * either parameter changes, the operation re-raises notifications for Current, IsSignaled and
 * Limit, and both values read -1 while their parameter is unbound.
 */
using System;
using System.ComponentModel;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel3.Maintenance.Operations;

namespace Rennodex.Panel.CLD.Maintenance
{
    public class CldMaintenanceOperation : EventMaintenanceOperation
    {
        /// <summary>
        /// Ids take the form device.parameter and are what the manager uses to find and rebind the
        /// parameters.
        /// </summary>
        public string CounterParamId { get; set; }
        public string LimitParamId { get; set; }

        #region Параметры

        #region LimitParam

        public const String LimitParamPropertyName = "LimitParam";
        private Param _limitParam;

        [System.Xml.Serialization.XmlIgnore]
        [Browsable(false)]
        internal Param LimitParam
        {
            get { return _limitParam; }
            set
            {
                // The old parameter is unsubscribed before replacement so it no longer triggers
                // notifications on this operation.
                if (_limitParam != null)
                {
                    _limitParam.PropertyChanged -= LimitParamPropertyChanged;
                }
                // The names of the dependent properties are passed along with this property's own
                // name, so binding a parameter also refreshes Current, IsSignaled and Limit.
                SetProperty(ref _limitParam, value, LimitParamPropertyName, nameof(Current), nameof(IsSignaled), nameof(Limit), nameof(Current));
                if (_limitParam != null)
                {
                    _limitParam.PropertyChanged += LimitParamPropertyChanged;
                }
            }
        }

        #endregion

        #region CounterParam

        public const String CounterParamPropertyName = "CounterParam";
        private Param _counterParam;

        [System.Xml.Serialization.XmlIgnore]
        [Browsable(false)]
        internal Param CounterParam
        {
            get { return _counterParam; }
            set
            {
                if (_counterParam != null)
                {
                    // The counter shares the limit's handler, so a change in either parameter
                    // refreshes the same set of properties.
                    _counterParam.PropertyChanged -= LimitParamPropertyChanged;
                }
                SetProperty(ref _counterParam, value, CounterParamPropertyName, nameof(Current), nameof(IsSignaled), nameof(Limit), nameof(Current));
                if (_counterParam != null)
                {
                    _counterParam.PropertyChanged += LimitParamPropertyChanged;
                }
            }
        }

        private void LimitParamPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Current), nameof(IsSignaled), nameof(Limit), nameof(Current));
        }

        #endregion

        #region Current

        public override Int32 Current
        {
            get
            {
                // The counter's Measured value is read as an int, and -1 is returned when no
                // counter parameter is bound.
                return CounterParam?.GetValue<int>(p => p.Measured) ?? -1;
            }
            set
            {
                // The getter reads Measured while the setter writes Assigned, so what Current
                // returns after a write depends on the parameter's Measured value; with no counter
                // bound the write is ignored.
                if (_counterParam == null)
                {
                    return;
                }
                _counterParam.Assigned = value;
                RaisePropertyChanged(nameof(Current));
            }
        }

        #endregion

        #region Limit

        public const String LimitPropertyName = "Limit";

        public override Int32 Limit
        {
            get
            {
                // The limit is the Assigned value of the limit parameter, or -1 when none is
                // bound.
                return LimitParam?.GetValue<int>(p => p.Assigned) ?? -1;
            }
            set
            {
                if (_limitParam == null)
                {
                    return;
                }
                _limitParam.Assigned = value;
                RaisePropertyChanged(LimitPropertyName);
            }
        }

        #endregion

        public override String Units => "hours";

        /// <summary>
        /// Shows the limit parameter's own id, e.g. RInner, or Unknown when the parameter or its
        /// Info is null.
        /// </summary>
        public override String Description => LimitParam?.Info?.Id.ParamId ?? "Unknown";

        #endregion

    }
}
