/*
 * Exposes a value taken from a project's chromatogram as a ModBus parameter of two or four
 * registers. Each instance subscribes to chromatogram updates when it is built and recomputes
 * Value through Update on every update. Setting the project, component name, category or
 * sampling-place filter also recomputes it, and Dispose removes the subscription. Update selects
 * peaks by component name or by group, and GetValue sums the chosen field over them. Serialize
 * writes the result as a float or a double, with the inverse flag on or off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Rennodex.Converter.Logger;
using Rennodex.DataManager.Analytic;
using Rennodex.ModBusServer.Helpers;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.ModBusServer.Model.Analytic.Component
{
    public class ModBusChromatogramComponentParam : ModBusParam
    {
        public ModBusChromatogramComponentParam()
        {
            // The manager's event holds a reference to this instance until Dispose unsubscribes
            // it.
            AnalyticDataManager.Instance.ChromatogramUpdated += ChromatogramUpdated;
        }

        /// <summary>
        /// The ValueType setter passes Length's name to SetProperty, so this count is tied to
        /// changes of the type.
        /// </summary>
        public override ushort Length => ValueType switch
        {
            ComponentParamValueType.Float => 2,
            ComponentParamValueType.FloatInverse => 2,
            ComponentParamValueType.Double => 4,
            ComponentParamValueType.DoubleInverse => 4,
            _ => throw new ArgumentOutOfRangeException()
        };

        public override string Description
        {
            get
            {
                // The text is built from the display strings that the TypeDescriptor converters
                // give for the source and the category, with the component name between them. A
                // null ComponentName leaves an empty gap.
                return
                    $"{TypeDescriptor.GetConverter(ComponentParamSource).ConvertToString(ComponentParamSource)} {ComponentName} {TypeDescriptor.GetConverter(Category).ConvertToString(Category)}";
            }
        }

        public override string ParamTypeStr => ValueType.ToString() ?? "";

        public override ModBusParamProxy ToProxy()
        {
            return FillProxy(new ModBusChromatogramComponentParamProxy());
        }

        public override ModBusParam? FromProxy(ModBusParamProxy proxy)
        {
            // Copying is delegated to the proxy, and its return value is passed back unchanged.
            return proxy.CopyTo(this);
        }

        /// <summary>
        /// This method only writes. The read-back actions discard whatever the wrapper passes back,
        /// so Value changes only through Update. A NaN Value from GetValue is written as NaN.
        /// Exceptions, including one for an undefined ValueType, are logged, and the method still
        /// returns 0.
        /// </summary>
        public override byte Serialize(StreamWrapper wrapper)
        {
            try
            {
                switch (ValueType)
                {
                    case ComponentParamValueType.Float:
                        wrapper.AsSingle(() => Convert.ToSingle(Value), _ => { }, false);
                        break;
                    case ComponentParamValueType.FloatInverse:
                        wrapper.AsSingle(() => Convert.ToSingle(Value), _ => { }, true);
                        break;
                    case ComponentParamValueType.Double:
                        wrapper.AsDouble(() => Convert.ToDouble(Value), _ => { }, false);
                        break;
                    case ComponentParamValueType.DoubleInverse:
                        wrapper.AsDouble(() => Convert.ToDouble(Value), _ => { }, true);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{bdba0339-52cb-4b52-99a9-28871269fa8b}");
            }

            return 0;
        }

        #region ValueType
        private ComponentParamValueType _valueType;
        public string ValueTypePropertyName = nameof(ValueType);
        public ComponentParamValueType ValueType
        {
            get => _valueType;
            // Value and Length are passed to SetProperty as dependent names, because both the
            // register count and the encoding of Value follow the type.
            set => SetProperty(ref _valueType, value, ValueTypePropertyName,
                new[] { ValuePropertyName, nameof(Length) });
        }
        #endregion

        #region Value
        private double _value;
        public string ValuePropertyName = nameof(Value);
        /// <summary>
        /// Value is not serialized to XML. After loading, it is recomputed when the deserializer
        /// assigns Project, whose setter calls Update.
        /// </summary>
        [XmlIgnore]
        public double Value
        {
            get => _value;
            set => SetProperty(ref _value, value, ValuePropertyName);
        }
        #endregion

        #region SamplingPlaceFilter
        private string? _samplingPlaceFilter;
        public string SamplingPlaceFilterPropertyName = nameof(SamplingPlaceFilter);
        public string? SamplingPlaceFilter
        {
            get => _samplingPlaceFilter;
            set
            {
                // Update runs only when SetProperty returns true, so assigning the same filter
                // again does not recompute.
                if (SetProperty(ref _samplingPlaceFilter, value, SamplingPlaceFilterPropertyName))
                    Update();
            }
        }
        #endregion

        #region Category

        private ComponentParamValueCategory _category;
        public string CategoryPropertyName = nameof(Category);
        public ComponentParamValueCategory Category
        {
            get => _category;
            set
            {
                if (SetProperty(ref _category, value, CategoryPropertyName))
                    Update();
            }
        }
        #endregion

        #region ComponentParamSource
        private ComponentParamSource _componentParamSource;
        public const string ComponentParamSourcePropertyName = nameof(ComponentParamSource);
        public ComponentParamSource ComponentParamSource
        {
            get => _componentParamSource;
            set => SetProperty(ref _componentParamSource, value, ComponentParamSourcePropertyName);
        }
        #endregion
        #region Project
        public const string ProjectPropertyName = nameof(Project);
        /// <summary>
        /// This field is shared by all instances. Each new instance starts with the project most
        /// recently assigned through any instance's setter, because the field initializer below
        /// reads it at construction.
        /// </summary>
        private static string? _lastProject;
        private string? _project = _lastProject;
        public string? Project
        {
            get => _project;
            set
            {
                // _lastProject changes only when SetProperty returns true, while the Update below
                // runs on every assignment, including one that repeats the same project.
                if(SetProperty(ref _project, value, ProjectPropertyName))
                    //  запоминать последний используемый проект
                    _lastProject = value;
                // принудительно обновить значение ресурса
                Update();
            }
        }
        #endregion
        #region ComponentName
        private string? _componentName;
        public string? ComponentName
        {
            get => _componentName;
            set
            {
                if (SetProperty(ref _componentName, value, ComponentNamePropertyName))
                    Update();
            }
        }

        public string ComponentNamePropertyName = nameof(ComponentName);

        #endregion

        /// <summary>
        /// функция обновления данных компонента хроматограммы
        /// </summary>
        public void Update()
        {
            // получить найденую хроматограмму по проекту
            var chromatogram = AnalyticDataManager.Instance[Project];
            // When there is no chromatogram for the project, or the chromatogram is from another
            // sampling place while a filter is set, Value keeps its previous content and is not
            // cleared.
            if (chromatogram == null)
                return;
            // The filter is compared case-insensitively using the invariant culture. A null or
            // empty filter accepts every sampling place.
            if (!string.IsNullOrEmpty(SamplingPlaceFilter) &&
                !string.Equals(chromatogram.Passport.sampling_place, SamplingPlaceFilter,
                    StringComparison.InvariantCultureIgnoreCase))
                return;
            // получить найденый в хроматограмме компонент по типу ресурса
            switch (ComponentParamSource)
            {
                // Component matching uses string.Equals, which is ordinal and case-sensitive, and
                // Group matching compares each peak's calculation group the same way. When nothing
                // matches, GetValue returns NaN, and Value becomes NaN.
                case ComponentParamSource.Component:
                    Value = GetValue(
                        chromatogram.Components.Where(p => string.Equals(ComponentName, p.Name)).ToArray(),
                        Category);
                    break;
                case ComponentParamSource.Group:
                    Value = GetValue(
                        chromatogram.Components.Where(p => string.Equals(ComponentName, p.Peak.calculation.group))
                            .ToArray(), Category);
                    break;
                // An undefined source throws out of Update, and therefore out of the
                // ChromatogramUpdated handler or the setter that called it.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sums one field across all the given peaks, so a group of components yields their total,
        /// and a null field counts as 0. For example, areas of 12.5, null and 3 give 15.5.
        /// Returning NaN for null or empty input keeps a missing match apart from a real sum of
        /// zero.
        /// </summary>
        public static double GetValue(ComponentBundle[] peaks, ComponentParamValueCategory category)
        {
            //  нулевые значения не возвращать
            if (peaks == null || peaks.Length == 0)
                return double.NaN;
            switch (category)
            {
                case ComponentParamValueCategory.Concentration:
                    return peaks.Sum(p => p.Peak.calculation.concentration?.value ?? 0);
                case ComponentParamValueCategory.Area:
                    return peaks.Sum(p => p.Peak.calculation.area ?? 0);
                case ComponentParamValueCategory.Height:
                    return peaks.Sum(p => p.Peak.calculation.height ?? 0);
                case ComponentParamValueCategory.Time:
                    return peaks.Sum(p => p.Peak.calculation.time ?? 0);

                case ComponentParamValueCategory.Number0:
                    return peaks.Sum(p => p.Peak.extra.number0 ?? 0);
                case ComponentParamValueCategory.Number1:
                    return peaks.Sum(p => p.Peak.extra.number1 ?? 0);
                case ComponentParamValueCategory.Number2:
                    return peaks.Sum(p => p.Peak.extra.number2 ?? 0);
                case ComponentParamValueCategory.Number3:
                    return peaks.Sum(p => p.Peak.extra.number3 ?? 0);
                case ComponentParamValueCategory.Number4:
                    return peaks.Sum(p => p.Peak.extra.number4 ?? 0);
                case ComponentParamValueCategory.Number5:
                    return peaks.Sum(p => p.Peak.extra.number5 ?? 0);
                case ComponentParamValueCategory.Number6:
                    return peaks.Sum(p => p.Peak.extra.number6 ?? 0);
                case ComponentParamValueCategory.Number7:
                    return peaks.Sum(p => p.Peak.extra.number7 ?? 0);
                case ComponentParamValueCategory.Number8:
                    return peaks.Sum(p => p.Peak.extra.number8 ?? 0);
                case ComponentParamValueCategory.Number9:
                    return peaks.Sum(p => p.Peak.extra.number9 ?? 0);
                case ComponentParamValueCategory.UserFunctionResult0:
                    // User function results are cast to double before they are summed.
                    return peaks.Sum(p => (double)p.CalcComponent.formulaResults.result0);
                case ComponentParamValueCategory.UserFunctionResult1:
                    return peaks.Sum(p => (double)p.CalcComponent.formulaResults.result1);
                case ComponentParamValueCategory.UserFunctionResult2:
                    return peaks.Sum(p => (double)p.CalcComponent.formulaResults.result2);
                case ComponentParamValueCategory.UserFunctionResult3:
                    return peaks.Sum(p => (double)p.CalcComponent.formulaResults.result3);
                case ComponentParamValueCategory.UserFunctionResult4:
                    return peaks.Sum(p => (double)p.CalcComponent.formulaResults.result4);
                case ComponentParamValueCategory.UserFunctionResult5:
                    return peaks.Sum(p => (double)p.CalcComponent.formulaResults.result5);
                case ComponentParamValueCategory.UserFunctionResult6:
                    return peaks.Sum(p => (double)p.CalcComponent.formulaResults.result6);
                case ComponentParamValueCategory.UserFunctionResult7:
                    return peaks.Sum(p => (double)p.CalcComponent.formulaResults.result7);
                case ComponentParamValueCategory.UserFunctionResult8:
                    return peaks.Sum(p => (double)p.CalcComponent.formulaResults.result8);
                case ComponentParamValueCategory.UserFunctionResult9:
                    return peaks.Sum(p => (double)p.CalcComponent.formulaResults.result9);
                default:
                    // An undefined category throws instead of producing a value.
                    throw new ArgumentOutOfRangeException(nameof(category), category, null);
            }
        }

        public override string ToString()
        {
            return "Компонент хроматограммы";
        }

        /// <summary>
        /// Name always returns the fixed label from ToString, and assignments are ignored, so every
        /// instance has the same name.
        /// </summary>
        public override string Name
        {
            get => ToString();
            set { }
        }

        public override void Dispose()
        {
            // The base is disposed first, and then the handler is removed so that chromatogram
            // updates no longer reach this instance.
            base.Dispose();
            AnalyticDataManager.Instance.ChromatogramUpdated -= ChromatogramUpdated;
        }

        /// <summary>
        /// Both arguments are ignored. Update looks the chromatogram up again by Project, so an
        /// update for any project triggers a recompute, but only this project's chromatogram
        /// affects Value.
        /// </summary>
        private void ChromatogramUpdated(string arg1, Chromatogram arg2) => Update();
    }
}
