/*
 * Publishes one measurement result from ReportDataManager as a Modbus value. Value is looked up on
 * every read from Project, ValuePath, Occurrence, FilterPath and FilterValue. A successful lookup
 * is cached in _value, and a failed one returns the last cached result. Changing any of those keys
 * clears the cache. A ResultUpdated event for the same project raises a Value notification, which
 * prompts consumers to read again.
 */
using System;
using Rennodex.DataManager.Analytic.Report;
using Rennodex.ModBusServer.Helpers;
using Rennodex.ModBusServer.Model.Analytic.Property;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.ModBusServer.Model.Analytic.Report
{
    public class ModBusReportParam : ModBusParam
    {
        #region Fields
        private object _value;
        private AnalyticParamValueType _valueType;
        private string _project;
        private string _valuePath;
        private string _filterPath;
        private string _filterName;
        private string _filterValue;
        private string _valueName;
        /// <summary>
        /// The occurrence starts at 1, and the setter keeps it at 1 or above.
        /// </summary>
        private int _occurrence = 1;
        #endregion
        #region ctor
        public ModBusReportParam()
        {
            ReportDataManager.Instance.ResultUpdated += ResultUpdated;
        }

        #endregion
        public override ushort Length => AnalyticValueSerializer.GetLength(ValueType);

        public override string Description
        {
            get
            {
                // For example, Project "P1" and ValueName "Flow" give "P1: Flow". With no project,
                // the value name alone is shown.
                return string.IsNullOrEmpty(Project)
                    ? ValueName
                    : $"{Project}: {ValueName}";
            }
        }

        public override string ParamTypeStr => ValueType.ToString() ?? "";

        #region ModBus

        #region Read
        public override string[] GetFieldNames() => AnalyticValueSerializer.GetFieldNames(ValueType);

        public override byte Serialize(StreamWrapper wrapper)
        {
            // The setter callback does nothing, so a value decoded from a Modbus write is
            // discarded and the result keeps coming from the report.
            return AnalyticValueSerializer.Serialize(
                this,
                wrapper,
                ValueType,
                Value,
                value => { });
        }
        #endregion

        public override ModBusParamProxy ToProxy()
        {
            var proxy = FillProxy(new ModBusReportParamProxy());
            // The proxy receives the value evaluated at this moment, which may be the cached one.
            proxy.Value = Value;
            return proxy;
        }

        public override ModBusParam FromProxy(ModBusParamProxy proxy)
        {
            // Passes a predicate that matches only Value, because Value has no setter and is
            // computed from the lookup keys.
            return proxy.CopyTo<ModBusReportParam>(this, (name, _) => name == nameof(Value));
        }

        #endregion

        public override string Name
        {
            get => ToString();
            set
            {
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            ReportDataManager.Instance.ResultUpdated -= ResultUpdated;
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public object Value
        {
            get
            {
                // On a failed lookup the previous result is returned. After a key change that
                // result is null until a lookup succeeds.
                if (ReportDataManager.Instance.TryGetValue(Project, ValuePath, Occurrence, FilterPath, FilterValue,
                        out var evalValue))
                    _value = evalValue;
                return _value;
            }
        }

        public AnalyticParamValueType ValueType
        {
            get => _valueType;
            set => SetProperty(ref _valueType, value, nameof(ValueType), nameof(Value), nameof(Length));
        }

        public string Project
        {
            get => _project;
            set
            {
                // The cache is cleared only when SetProperty reports a change, so reassigning the
                // same project keeps the last result.
                if (SetProperty(ref _project, value, nameof(Project), nameof(Value), nameof(Description)))
                {
                    _value = null;
                }
            }
        }

        public string ValuePath
        {
            get => _valuePath;
            set
            {
                if (SetProperty(ref _valuePath, value, nameof(ValuePath), nameof(Value)))
                {
                    _value = null;
                }
            }
        }

        public int Occurrence
        {
            get => _occurrence;
            set
            {
                // Values below 1 are clamped. Setting 0 or -3 stores 1, and if the occurrence is
                // already 1, nothing changes and the cache is kept.
                if (SetProperty(ref _occurrence, value < 1 ? 1 : value, nameof(Occurrence), nameof(Value)))
                {
                    _value = null;
                }
            }
        }

        public string FilterPath
        {
            get => _filterPath;
            // Like the key properties above, changing the filter path or value clears the cached
            // value.
            set
            {
                if (SetProperty(ref _filterPath, value, nameof(FilterPath), nameof(Value)))
                {
                    _value = null;
                }
            }
        }

        public string FilterName
        {
            get => _filterName;
            // FilterName is not a lookup key, so changing it neither clears the cache nor notifies
            // Value.
            set => SetProperty(ref _filterName, value, nameof(FilterName));
        }

        public string FilterValue
        {
            get => _filterValue;
            set
            {
                if (SetProperty(ref _filterValue, value, nameof(FilterValue), nameof(Value)))
                {
                    _value = null;
                }
            }
        }

        public string ValueName
        {
            get => _valueName;
            // Description is built from ValueName, so it is notified as well.
            set => SetProperty(ref _valueName, value, nameof(ValueName), nameof(Description));
        }

        #region AnalyticValue

        private void ResultUpdated(string project)
        {
            // Uses an ordinal comparison, so updates for a project whose name differs only in case
            // are ignored.
            if (!string.Equals(project, Project))
            {
                return;
            }

            RaisePropertyChanged(nameof(Value));
        }
        #endregion

        public override string ToString() => "Результат измерений";
    }
}
