/*
 * Exposes one property of a project's current chromatogram as a Modbus value that can be read and
 * written. The constructor subscribes to the data manager's ChromatogramUpdated event and creates
 * a timer. Changes to Project, ValuePath or SamplingPlaceFilter, and any update event, restart
 * that timer's one-second delay. When the timer fires, Update fetches the project's chromatogram,
 * applies the sampling-place filter and assigns a new ChromatogramWrapper. That assignment
 * re-resolves PropertyWrapper from ValuePath and moves the change subscription to the new
 * property's owner. Value then reads and writes through that resolved wrapper, and
 * AnalyticValueSerializer encodes it according to ValueType.
 */
using System;
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.DataManager.Analytic;
using Rennodex.DataManager.Analytic.Wrappers;
using Rennodex.ModBusServer.Helpers;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.ModBusServer.Model.Analytic.Property
{
    public class ModBusChromatogramPropertyParam : ModBusParam
    {
        #region Fields
        /// <summary>
        /// Two wrapper pairs are kept. The visual pair follows every chromatogram that is assigned,
        /// while the live pair, which backs Value, only takes chromatograms that pass the
        /// sampling-place filter.
        /// </summary>
        private PropertyWrapper _visualPropertyWrapper;
        private ChromatogramWrapper _chromatogramWrapper;
        private ChromatogramWrapper _visualChromatogramWrapper;
        private PropertyWrapper _propertyWrapper;

        /// <summary>
        /// The constructor creates this timer with Update as its callback, and LaunchUpdate arms it
        /// for a single delayed run.
        /// </summary>
        private System.Threading.Timer _updateTimer;

        private AnalyticParamValueType _valueType;
        private string _valuePath;
        private string _samplingPlaceFilter;
        public const string ProjectPropertyName = nameof(Project);
        private string _project;
        #endregion

        public string SamplingPlaceFilterPropertyName = nameof(SamplingPlaceFilter);

        #region ctor
        public ModBusChromatogramPropertyParam()
        {
            // The handler only restarts the timer, whichever project was updated; Update then
            // looks up this param's own Project.
            AnalyticDataManager.Instance.ChromatogramUpdated += ChromatogramUpdated;
            _updateTimer = PanelThreadHelper.CreateTimer(Update);
        }

        #endregion
        #region Length

        /// <summary>
        /// The register length follows ValueType, so changing ValueType also changes how many
        /// registers this param occupies.
        /// </summary>
        public override ushort Length => AnalyticValueSerializer.GetLength(ValueType);

        #endregion


        #region Description

        public override string Description => PropertyWrapper?.FullVisualName;

        #endregion

        public override string ParamTypeStr => ValueType.ToString() ?? "";

        #region ModBus

        #region Read

        public override bool AcceptsWrite() => true;

        #region ModBus

        #region Read

        public override string[] GetFieldNames() => AnalyticValueSerializer.GetFieldNames(ValueType);

        /// <summary>
        /// The setter callback routes a value decoded from a Modbus write into Value, so it lands
        /// in the resolved chromatogram property.
        /// </summary>
        public override byte Serialize(StreamWrapper wrapper)
        {
            return AnalyticValueSerializer.Serialize(
                this,
                wrapper,
                ValueType,
                Value,
                value => Value = value);
        }


        #endregion

        public override ModBusParamProxy ToProxy()
        {
            return FillProxy(new ModBusChromatogramPropertyParamProxy());
        }

        public override ModBusParam FromProxy(ModBusParamProxy proxy)
        {
            // Passes a predicate that matches only the Value name, because Value is derived from
            // the chromatogram and not stored.
            return proxy.CopyTo<ModBusChromatogramPropertyParam>(this, (name, _) => name == nameof(Value));
        }

        #endregion

        #endregion

        /// <summary>
        /// Name always returns the fixed ToString text, and assignments are ignored.
        /// </summary>
        public override string Name
        {
            get => ToString();
            set
            {
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public object Value
        {
            get => PropertyWrapper?.Value;
            set
            {
                // A null write and a write made before any property is resolved are both dropped
                // silently.
                if (value == null) return;
                if (PropertyWrapper == null) return;
                PropertyWrapper.Value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public AnalyticParamValueType ValueType
        {
            get => _valueType;
            // Value and Length are notified as well because both the encoding and the register
            // size depend on the value type.
            set => SetProperty(ref _valueType, value, nameof(ValueType), nameof(Value), nameof(Length));
        }

        public string ValuePath
        {
            get => _valuePath;
            set
            {
                SetProperty(ref _valuePath, value, nameof(ValuePath));
                // Clearing both wrappers makes them re-resolve with the new path against the
                // current chromatogram wrappers, and the timer then fetches a fresh chromatogram.
                PropertyWrapper = null;
                VisualPropertyWrapper = null;
                LaunchUpdate();
            }
        }

        public string SamplingPlaceFilter
        {
            get => _samplingPlaceFilter;
            set
            {
                SetProperty(ref _samplingPlaceFilter, value, SamplingPlaceFilterPropertyName);
                LaunchUpdate();
            }
        }

        public string Project
        {
            get => _project;
            set
            {
                SetProperty(ref _project, value, ProjectPropertyName);
                LaunchUpdate();
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        [XmlIgnore]
        public PropertyWrapper PropertyWrapper
        {
            get => _propertyWrapper;
            private set
            {
                // Assigning null means "resolve from ValuePath", so the wrapper is looked up in
                // the live chromatogram, or stays null if there is none.
                value ??= ChromatogramWrapper?[ValuePath];

                // The old owner is unsubscribed before the field is replaced; otherwise the
                // previous owner would keep raising Value notifications.
                SubscribePropertyChanged(_propertyWrapper, changed => changed.PropertyChanged -= SourcePropertyChanged);

                // A Value notification is raised only when the resolved wrapper is a different
                // object.
                var dirty = !ReferenceEquals(_propertyWrapper, value);

                _propertyWrapper = value;

                if (dirty)
                {
                    RaisePropertyChanged(nameof(Value));
                }

                SubscribePropertyChanged(_propertyWrapper, changed => changed.PropertyChanged += SourcePropertyChanged);
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        [XmlIgnore]
        public PropertyWrapper VisualPropertyWrapper
        {
            get => _visualPropertyWrapper;
            private set
            {
                // As with the live wrapper, null resolves from ValuePath, but in the visual
                // chromatogram and without any change subscription.
                value ??= VisualChromatogramWrapper?[ValuePath];
                _visualPropertyWrapper = value;
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        [XmlIgnore]
        public ChromatogramWrapper ChromatogramWrapper
        {
            get => _chromatogramWrapper;
            set
            {
                // The visual wrapper is updated before the filter check, so it follows
                // chromatograms the filter rejects.
                VisualChromatogramWrapper = value;

                // The comparison ignores case: with the filter "lab1", a passport "LAB1" passes,
                // while "lab2" returns early and keeps the previous live wrapper.
                if (value != null && !string.IsNullOrEmpty(SamplingPlaceFilter))
                {
                    if (!string.Equals(value.Chromatogram?.Passport?.sampling_place, SamplingPlaceFilter,
                            StringComparison.InvariantCultureIgnoreCase))
                    {
                        return;
                    }
                }

                _chromatogramWrapper = value;
                // Setting null re-resolves PropertyWrapper from ValuePath against the newly
                // accepted chromatogram.
                PropertyWrapper = null;
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        [XmlIgnore]
        public ChromatogramWrapper VisualChromatogramWrapper
        {
            get => _visualChromatogramWrapper;
            set
            {
                _visualChromatogramWrapper = value;
                VisualPropertyWrapper = null;
            }
        }

        private void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the property this param points at is forwarded as a Value change.
            if (e.PropertyName != PropertyWrapper.Name)
                return;
            RaisePropertyChanged(nameof(Value));
        }

        private void SubscribePropertyChanged(PropertyWrapper propertyWrapper, Action<INotifyPropertyChanged> subscribe)
        {
            if (propertyWrapper == null)
                return;
            // Owners that do not raise PropertyChanged are skipped, so such values update only
            // when the wrapper itself is replaced.
            if (propertyWrapper.Owner is not INotifyPropertyChanged changed)
                return;

            subscribe(changed);
        }

        public override string ToString() => "Свойство хроматограммы";


        #endregion

        public override void Dispose()
        {
            base.Dispose();
            AnalyticDataManager.Instance.ChromatogramUpdated -= ChromatogramUpdated;
        }

        private void LaunchUpdate()
        {
            // A due time of 1000 ms with period 0 fires once. Each call restarts the delay, so
            // three changes made within one second lead to a single Update.
            _updateTimer.Change(1000, 0);
        }

        private void Update()
        {
            // Without a project there is nothing to look up, and the current wrappers are left as
            // they are.
            if (string.IsNullOrEmpty(Project))
            {
                return;
            }

            var chromatogram = AnalyticDataManager.Instance[Project];

            if (chromatogram == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(SamplingPlaceFilter))
            {
                // Unlike the ChromatogramWrapper setter, this check compares the sampling place
                // exactly, including case.
                if (chromatogram.Passport?.sampling_place != SamplingPlaceFilter)
                {
                    return;
                }
            }


            // A new wrapper is created on every run, so the reference check in the PropertyWrapper
            // setter sees a new object and notifies Value.
            ChromatogramWrapper = new ChromatogramWrapper(null, "Chromatogram", chromatogram);
        }

        private void ChromatogramUpdated(string arg1, Chromatogram arg2)
        {
            LaunchUpdate();
        }
    }

    internal class Provider : IFormatProvider
    {
        public object? GetFormat(Type? formatType)
        {
            return 0;
        }
    }
}
