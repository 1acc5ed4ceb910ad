using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.Common.Helpers
{
    /// <summary>
    /// The PM3 parameters of one module, made from the marked properties of its objects (the module
    /// and its packets). A parameter's id is the mark's Alias, else the property name; an object
    /// that getItemId names gets "&lt;item id&gt;.&lt;id&gt;". A property change of an object is handed on
    /// as CommandChanged (the command with the new value of each parameter it holds) and as
    /// ParameterChanged (the object and the property name, for any property); a value from the panel is written through FlatParam.Property.Value.
    /// </summary>
    public class FlatParams : IEnumerable<FlatParam>
    {
        private readonly List<FlatParam> _params = new List<FlatParam>();
        private readonly string _deviceId;
        private readonly object _syncReceive;
        private int _deviceNumber = 1;

        /// <param name="sources">Objects whose marked properties are the parameters.</param>
        /// <param name="deviceId">PM3 device id.</param>
        /// <param name="getItemId">Id prefix of an object's parameters (null: none).</param>
        /// <param name="isReadonly">Passed by some modules; no caller shows a use of it, and the set works the same.</param>
        /// <param name="syncReceive">Lock held while a value from the panel is written.</param>
        public FlatParams(IEnumerable<object> sources, string deviceId, Func<object, string> getItemId = null,
            bool isReadonly = false, object syncReceive = null)
        {
            _deviceId = deviceId;
            _syncReceive = syncReceive ?? new object();
            foreach (var source in sources.Where(s => s != null))
            {
                var itemId = getItemId?.Invoke(source);
                foreach (var property in source.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    var attributes = property.GetCustomAttributes<ParameterAttribute>(true).ToArray();
                    if (attributes.Length == 0 || attributes.OfType<IgnoreParameterAttribute>().Any()) continue;
                    foreach (var attribute in attributes)
                    {
                        var id = attribute.Alias ?? property.Name;
                        _params.Add(new FlatParam(this, itemId == null ? id : itemId + "." + id, GetParamType(attribute),
                            new FlatParamProperty(source, property, _syncReceive)));
                    }
                }
                if (source is INotifyPropertyChanged notifier) notifier.PropertyChanged += SourcePropertyChanged;
            }
        }

        private static ParamType GetParamType(ParameterAttribute attribute)
        {
            switch (attribute)
            {
                case MeasuredParameterAttribute _: return ParamType.Sample;
                case ModeParameterAttribute _: return ParamType.Regime;
                case ControlledParameterAttribute _: return ParamType.Target;
                case WarningParameterAttribute _: return ParamType.Warning;
                case AllowableParameterAttribute _: return ParamType.Info;
                default: return ParamType.Config;
            }
        }

        internal string DeviceId => _deviceId;

        /// <summary>
        /// Number of the module among modules of the same id (1 for the first).
        /// </summary>
        public int DeviceNumber
        {
            get { return _deviceNumber; }
            set { _deviceNumber = value; }
        }

        /// <summary>
        /// The parameter with this id (the first, when several marks share it), or null.
        /// </summary>
        public FlatParam this[string id] => _params.FirstOrDefault(p => p.Id == id);

        /// <summary>
        /// The parameter a command addresses (id and kind), or null.
        /// </summary>
        public FlatParam this[Command command] =>
            _params.FirstOrDefault(p => p.Id == command.Param.Id && p.ParamType == command.Param.Type);

        public event CommandChangedEventHandler CommandChanged;

        public event PropertyChangedEventHandler ParameterChanged;

        private void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var all = string.IsNullOrEmpty(e.PropertyName);
            var changed = _params
                .Where(p => p.Property.Source == sender &&
                            (all || p.Property.Name == e.PropertyName || p.Id == e.PropertyName || p.Id.EndsWith("." + e.PropertyName)))
                .ToArray();
            foreach (var param in changed)
            {
                try
                {
                    CommandChanged?.Invoke(sender, param.Command);
                }
                catch (Exception exception)
                {
                    Rennodex.Converter.Logger.EventsLogger.Error(this, exception, "{6B0F8E55-3A4C-4D5E-9B71-2C8E0F1A7D34}");
                }
            }
            ParameterChanged?.Invoke(sender, e);
        }

        public IEnumerator<FlatParam> GetEnumerator() => _params.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// One PM3 parameter of a module and the property that holds it.
    /// </summary>
    public class FlatParam
    {
        private readonly FlatParams _owner;

        internal FlatParam(FlatParams owner, string id, ParamType paramType, FlatParamProperty property)
        {
            _owner = owner;
            Id = id;
            ParamType = paramType;
            Property = property;
        }

        public string Id { get; }

        public ParamType ParamType { get; }

        public FlatParamProperty Property { get; }

        /// <summary>
        /// The command that carries the current value.
        /// </summary>
        public Command Command
        {
            get
            {
                var value = Property.Value;
                var type = Property.PropertyType;
                var data = new Data { Type = GetDataType(type.HasElementType ? type.GetElementType() : type) };
                if (value is IEnumerable items && !(value is string))
                    data.Items = items.OfType<object>().ToList();
                else
                    data.Item = value ?? (data.Type == DataType.String ? "" : 0);
                return new Command
                {
                    Device = new Device { Id = _owner.DeviceId, Number = _owner.DeviceNumber },
                    Param = new Param { Id = Id, Type = ParamType },
                    Data = data
                };
            }
        }

        private static DataType GetDataType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal)) return DataType.FloatAsString;
            if (type.IsEnum || type == typeof(bool) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) ||
                type == typeof(ushort) || type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong))
                return DataType.IntegerAsString;
            return DataType.String;
        }

        public override string ToString() => Id;
    }

    /// <summary>
    /// The property behind a parameter; Value reads it and writes a value from the panel, converted
    /// to the property's type.
    /// </summary>
    public class FlatParamProperty
    {
        private readonly PropertyInfo _property;
        private readonly object _sync;

        internal FlatParamProperty(object source, PropertyInfo property, object sync)
        {
            Source = source;
            _property = property;
            _sync = sync;
        }

        public object Source { get; }

        public string Name => _property.Name;

        public Type PropertyType => _property.PropertyType;

        public object Value
        {
            get { return _property.GetValue(Source); }
            set
            {
                if (!_property.CanWrite) return;
                lock (_sync)
                {
                    _property.SetValue(Source, ConvertTo(value, _property.PropertyType));
                }
            }
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, Convert.ToInt64(value));
            if (type == typeof(bool))
                return value is string flag && !double.TryParse(flag, out _) ? bool.Parse(flag) : Convert.ToDouble(value) != 0;
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
