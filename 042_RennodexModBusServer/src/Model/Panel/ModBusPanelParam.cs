/*
 * Binds one device parameter to a ModBus register block that clients can read and write. The
 * parameter is found lazily from ParamId. ParamType picks its Measured, Assigned, Controlled or
 * Wrong field, which is read as a list padded or cut to ValuesCount. Serialize encodes each list
 * element in the wire format chosen by ValueType; for a write wrapper it pushes the decoded list
 * back through Value into the parameter. Change events of the bound parameter are forwarded as
 * Value changes, and LengthAdjuster supplies the list padding and type conversion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.Converter.Logger;
using Rennodex.ModBusServer.Helpers;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.ProxyModel;

namespace Rennodex.ModBusServer.Model.Panel
{
    public class ModBusPanelParam : ModBusParam
    {
        #region Private Members

        /// <summary>
        /// Maximum string size handed to the wrapper; Length reserves half this number of registers
        /// for a String value.
        /// </summary>
        private const int MaxStringLength = 30;

        private Param _param;

        private PanelParamType _paramType;
        /// <summary>
        /// Number of elements exposed; the ValuesCount setter keeps it within 1..10.
        /// </summary>
        private int _valuesCount = 1;
        private PanelParamValueType _valueType = PanelParamValueType.Double;

        private ParamId _paramId = new ParamId();

        #endregion

        #region Constructors

        public ModBusPanelParam()
        {
        }

        #endregion

        #region ModBusParam

        public override string Name
        {
            get
            {
                if (Param != null)
                {
                    // A resolved parameter is named by device name, device number and parameter
                    // name, separated by spaces; without one, the ToString caption is used.
                    return $"{Param.Info.Device.Name} {Param.Id.DeviceNumber} {Param.Info.Name}";
                }
                return ToString();
            }
            set { } // ignore
        }

        public int ValuesCount
        {
            get => _valuesCount;
            set
            {
                // Clamps to 1..10, e.g. 0 becomes 1 and 15 becomes 10. Length and Value depend on
                // the count, so both are notified.
                var newValue = Math.Min(Math.Max(1, value), 10);
                SetProperty(ref _valuesCount, newValue, nameof(ValuesCount), nameof(Length), nameof(Value));
            }
        }

        [XmlIgnore]
        public IList<object> Value
        {
            get
            {
                // Reading Param resolves it by ParamId on first use; an unresolved parameter gives
                // an empty list.
                if (Param == null)
                {
                    return new List<object>(0);
                }
                return GetValue(Param, ParamType, ValuesCount);
            }
            set
            {
                var param = Param;
                if (param == null)
                {
                    return;
                }
                // Conversion or assignment errors are logged inside SetValue, yet Value is still
                // notified afterwards.
                SetValue(param, value);
                RaisePropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// The selector reads the chosen field as an object, and param.GetValues applies it.
        /// AdjustLength then sizes the result to count: if GetValues yields 2 doubles and count is
        /// 4, two 0.0 entries are appended. Any failure, including an unknown ParamType, is logged
        /// and an empty list is returned.
        /// </summary>
        private IList<object> GetValue(Param param, PanelParamType paramType, int count)
        {
            try
            {
                Func<Param, object> get;
                switch (paramType)
                {
                    case PanelParamType.Measured: get = param1 => param1.Measured;
                        break;
                    case PanelParamType.Assigned: get = param1 => param1.Assigned;
                        break;
                    case PanelParamType.Controlled: get = param1 => param1.Controlled;
                        break;
                    case PanelParamType.Wrong: get = param1 => param1.Wrong;
                        break;
                    default: throw new ArgumentOutOfRangeException(nameof(paramType), paramType, null);
                }

                var values = param.GetValues<object>(get);
                return values.AdjustLength(count, param.Info.Type);
            }
            catch (Exception exception)
            {
                EventsLogger.Error(this, exception, "{7285F3E1-558C-42A3-AAA4-FE65086688B6}");
            }
            return new List<object>();
        }

        /// <summary>
        /// Converts the list to the parameter's own element type and ValuesCount before assigning
        /// the field selected by ParamType. Wrong takes only the first element as a boolean, so an
        /// empty list gives false through FirstOrDefault. Exceptions are logged and not rethrown,
        /// so callers get no failure signal.
        /// </summary>
        private void SetValue(Param param, IList<object> value)
        {
            try
            {
                EventsLogger.Info(this, "Установка значения параметра {0} <-- {1}", param, string.Join("; ", value));
                switch (ParamType)
                {
                    case PanelParamType.Measured: param.Measured = value.ToValue(param.Info.Type, ValuesCount);
                        break;
                    case PanelParamType.Assigned: param.Assigned = value.ToValue(param.Info.Type, ValuesCount);
                        break;
                    case PanelParamType.Controlled: param.Controlled = value.ToValue(param.Info.Type, ValuesCount);
                        break;
                    case PanelParamType.Wrong: param.Wrong = Convert.ToBoolean(value.FirstOrDefault());
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception exception)
            {
                EventsLogger.Error(this, exception, "{4BDBD214-03B0-46CD-975E-A0793960EFF6}");
            }
        }

        [XmlIgnore][Browsable(false)][JsonIgnore]
        public Param Param
        {
            // While no parameter is bound, every read retries ParamFinder.Find. A found parameter
            // is assigned through the setter so that its events are hooked.
            get
            {
                if (_param == null)
                {
                    Param = ParamFinder.Find(ParamId);
                }
                return _param;
            }
            set
            {
                // The old parameter is unhooked first; otherwise its changes would keep raising
                // Value on this object.
                if (_param != null)
                {
                    _param.PropertyChanged -= ParamPropertyChanged;
                }
                SetProperty(ref _param, value, nameof(Param), nameof(Value), nameof(Name));
                if (_param != null)
                {
                    _param.PropertyChanged += ParamPropertyChanged;
                    // Copies the resolved names into the current ParamId instance without going
                    // through the ParamId setter, so the binding is not reset.
                    ParamId.DeviceName = _param.Info.Device.Name;
                    ParamId.ParamName = _param.Info.Name;
                }
            }
        }

        private void ParamPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Value));
        }

        public PanelParamType ParamType
        {
            get => _paramType;
            set => SetProperty(ref _paramType, value, nameof(ParamType), nameof(Value));
        }

        public PanelParamValueType ValueType
        {
            get => _valueType;
            set => SetProperty(ref _valueType, value, nameof(ValueType), nameof(Value), nameof(Length));
        }

        public ParamId ParamId
        {
            get => _paramId;
            set
            {
                SetProperty(ref _paramId, value, nameof(ParamId));
                // Dropping the bound parameter forces the next Param read to look it up by the new
                // id.
                Param = null;
                if (value != null)
                {
                    // ValueType follows the id's element type, and bool is served as UShort. A
                    // type not listed here keeps the current ValueType.
                    if (value.Type == typeof(double)) ValueType = PanelParamValueType.Double;
                    if (value.Type == typeof(int)) ValueType = PanelParamValueType.Int;
                    if (value.Type == typeof(uint)) ValueType = PanelParamValueType.UInt;
                    if (value.Type == typeof(short)) ValueType = PanelParamValueType.Short;
                    if (value.Type == typeof(ushort)) ValueType = PanelParamValueType.UShort;
                    if (value.Type == typeof(float)) ValueType = PanelParamValueType.Float;
                    if (value.Type == typeof(bool)) ValueType = PanelParamValueType.UShort;
                    if (value.Type == typeof(string)) ValueType = PanelParamValueType.String;
                }
            }
        }

        /// <summary>
        /// Register count per value type is 1 per 16-bit value, 2 per 32-bit value and 4 per 64-bit
        /// value, e.g. Double with ValuesCount 3 gives 12. A String takes 15 registers (30 / 2)
        /// whatever the count.
        /// </summary>
        public override ushort Length => ValueType switch
        {
            PanelParamValueType.Short or PanelParamValueType.UShort => (ushort) ValuesCount,
            PanelParamValueType.Float or PanelParamValueType.FloatInverse => (ushort) (2 * ValuesCount),
            PanelParamValueType.Double or PanelParamValueType.DoubleInverse => (ushort) (4 * ValuesCount),
            PanelParamValueType.Int or PanelParamValueType.UInt => (ushort) (2 * ValuesCount),
            PanelParamValueType.String => (MaxStringLength / 2),
            _ => throw new ArgumentOutOfRangeException()
        };

        public override string Description { get; }

        public override string ParamTypeStr => ValueType.ToString();

        public override bool AcceptsWrite()
        {
            return true;
        }

        /// <summary>
        /// Works on a copy of Value so the wrapper's setter lambdas can fill slots in place; each
        /// closure indexes the copy with the loop variable i.
        /// </summary>
        public override byte Serialize(StreamWrapper wrapper)
        {
            var valueCopy = Value.ToList();
            // A string occupies the fixed register block declared by Length, so only its first value is served.
            var count = ValueType == PanelParamValueType.String ? Math.Min(1, valueCopy.Count) : valueCopy.Count;
            for (var i = 0; i < count; i++)
            {
                try
                {
                    // A string element is skipped for numeric value types, so it produces no
                    // registers.
                    if (valueCopy[i] is string && ValueType != PanelParamValueType.String)
                    {
                        continue;
                    }
                    switch (ValueType)
                    {
                        case PanelParamValueType.Short: wrapper.AsInt16(() =>(short)Convert.ToInt32(valueCopy[i]), s => valueCopy[i] = s);
                            break;
                        case PanelParamValueType.UShort: wrapper.AsUInt16(() => (ushort)Convert.ToInt32(valueCopy[i], new Provider()), s => valueCopy[i] = s);
                            break;
                        case PanelParamValueType.Float: wrapper.AsSingle(() => Convert.ToSingle(valueCopy[i]), f => valueCopy[i] = f, false);
                            break;
                        case PanelParamValueType.FloatInverse: wrapper.AsSingle(() => Convert.ToSingle(valueCopy[i]), f => valueCopy[i] = f, true);
                            break;
                        case PanelParamValueType.Double: wrapper.AsDouble(() => Convert.ToDouble(valueCopy[i]), d => valueCopy[i] = d, false);
                            break;
                        case PanelParamValueType.DoubleInverse: wrapper.AsDouble(() => Convert.ToDouble(valueCopy[i]), d => valueCopy[i] = d, true);
                            break;
                        case PanelParamValueType.Int: wrapper.AsInt32(() => Convert.ToInt32(valueCopy[i]), vi => valueCopy[i] = vi);
                            break;
                        case PanelParamValueType.UInt: wrapper.AsUInt32(() => (uint) Convert.ToInt64(valueCopy[i]), vi => valueCopy[i] = vi);
                            break;
                        case PanelParamValueType.String: wrapper.AsString(() => valueCopy[i] as string, vi => valueCopy[i] = vi, MaxStringLength);
                            break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
                catch (Exception exception)
                {
                    // An element that fails to convert is logged, and the loop goes on with the
                    // next one.
                    EventsLogger.Error(this, exception, "{25690381-BC82-44C6-B94F-96BC472C7C97}");
                }
            }
            // After a write, the decoded copy is pushed back through the Value setter, which
            // converts it and stores it in the parameter.
            if (wrapper is WriteWrapper)
            {
                Value = valueCopy;
            }
            return 0;
        }

        public override void Dispose()
        {
            // Clearing Param unhooks the parameter's PropertyChanged handler before base disposal.
            Param = null;
            base.Dispose();
        }

        public override ModBusParamProxy ToProxy()
        {
            var proxy = FillProxy(new ModBusPanelParamProxy());
            // Null elements are sent as empty strings.
            proxy.ValueStr = Value.Select(v => v?.ToString() ?? "").ToArray();
            proxy.ParamProxy = Param?.ToParamProxy();
            return proxy;
        }

        public override ModBusParam FromProxy(ModBusParamProxy proxy)
        {
            return proxy.CopyTo(this);
        }

        public override string ToString()
        {
            return "Параметр прибора";
        }

        #endregion
    }

    /// <summary>
    /// Helpers that size value lists and convert them to a parameter element type.
    /// </summary>
    internal static class LengthAdjuster
    {
        /// <summary>
        /// Pads with empty strings for string elements and with Activator.CreateInstance defaults
        /// otherwise, then removes from the end. For length 1, [1.5, 2.5] becomes [1.5]; for length
        /// 3 with int, [7] becomes [7, 0, 0].
        /// </summary>
        public static IList<object> AdjustLength(this IEnumerable<object> source, int length, Type elementType)
        {
            var list = source.ToList();
            while (list.Count < length)
            {
                if (elementType == typeof(string))
                {
                    list.Add(string.Empty);
                }
                else
                {
                    list.Add(Activator.CreateInstance(elementType));
                }
            }
            while (list.Count > length)
            {
                list.RemoveAt(list.Count - 1);
            }
            return list;
        }

        /// <summary>
        /// A count below 2 yields one scalar converted from the first element, so an empty list
        /// throws there. Larger counts yield a converted list sized to count, e.g. ["1","2"] with
        /// int and count 3 gives [1, 2, 0].
        /// </summary>
        public static object ToValue(this IList<object> source, Type valueType, int count)
        {
            if (count < 2)
            {
                return Convert.ChangeType(source[0], valueType);
            }
            return source.Select(v => Convert.ChangeType(v, valueType)).AdjustLength(count, valueType);
        }
    }

    /// <summary>
    /// Format provider used for the UShort conversion; GetFormat answers every requested format
    /// type with a boxed integer 0 rather than a formatter object.
    /// </summary>
    internal class Provider : IFormatProvider
    {
        public object GetFormat(Type formatType)
        {
            return 0;
        }
    }
}
