using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// Lists the properties of a device model marked with a parameter attribute as parameters of
    /// the instrument. Each such property is read and written through the param: a measured
    /// property through Measured, an assigned, config or mode property through Assigned, and so
    /// on. Properties that share a parameter id (by Alias) serve one param. A change of the
    /// property is announced as a change of the param value it serves.
    /// </summary>
    public class FlatParams<T> : IEnumerable<ParamPropertyWrapper<T>>
    {
        private readonly List<ParamPropertyWrapper<T>> _params = new List<ParamPropertyWrapper<T>>();
        private readonly Dictionary<string, List<KeyValuePair<Param, string>>> _notifications = new Dictionary<string, List<KeyValuePair<Param, string>>>();

        /// <param name="source">Device model; an INamedDevice gives the device id and number, else
        /// DeviceAliasAttribute or the class name gives the id and the number is 1</param>
        /// <param name="instrument">Instrument the params are added to</param>
        /// <param name="filter">Properties it refuses are not listed</param>
        public FlatParams(object source, IInstrument instrument, Predicate<PropertyInfo> filter = null)
        {
            var named = source as INamedDevice<T>;
            var alias = source.GetType().GetCustomAttribute<DeviceAliasAttribute>();
            var deviceId = named?.Id ?? (string.IsNullOrEmpty(alias?.Alias) ? source.GetType().Name : alias.Alias);
            var number = named?.Number ?? 1;

            foreach (var property in source.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var attributes = property.GetCustomAttributes<ParameterAttribute>(true).ToArray();
                if (attributes.Length == 0 || attributes.Any(a => a is IgnoreParameterAttribute))
                {
                    continue;
                }
                if (filter != null && !filter(property))
                {
                    continue;
                }

                var paramId = attributes.Select(a => a.Alias).FirstOrDefault(a => !string.IsNullOrEmpty(a)) ?? property.Name;
                var param = instrument.AddParam(deviceId, number, paramId,
                    (d, n, p, info) => new ParamPropertyWrapper<T>(d, n, p, info, instrument, source));
                if (!_params.Contains(param))
                {
                    _params.Add(param);
                }
                foreach (var attribute in attributes)
                {
                    Bind(param, attribute, property, source);
                }
            }

            if (source is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += SourcePropertyChanged;
            }
        }

        private void Bind(Param param, ParameterAttribute attribute, PropertyInfo property, object source)
        {
            var adjustable = param as AdjustableParam;
            Func<object> getter = () => property.GetValue(source);
            Action<object> setter = property.CanWrite && property.GetSetMethod() != null
                ? value => property.SetValue(source, ConvertTo(value, property.PropertyType))
                : null;
            string served;
            switch (attribute)
            {
                case MeasuredParameterAttribute _:
                    served = nameof(Param.Measured);
                    if (adjustable != null) { adjustable.MeasuredGetter = getter; adjustable.MeasuredSetter = setter; }
                    break;
                case ControlledParameterAttribute _:
                    served = nameof(Param.Controlled);
                    if (adjustable != null) { adjustable.ControlledGetter = getter; adjustable.ControlledSetter = setter; }
                    break;
                case AllowableParameterAttribute _:
                    served = nameof(Param.AllowableValue);
                    if (adjustable != null) { adjustable.AllowableGetter = getter; adjustable.AllowableSetter = setter; }
                    break;
                case WarningParameterAttribute _:
                    served = nameof(Param.Wrong);
                    if (adjustable != null)
                    {
                        adjustable.WrongGetter = () => Convert.ToBoolean(getter());
                        adjustable.WrongSetter = setter == null ? null : value => setter(value);
                    }
                    break;
                default:
                    // Assigned, config and mode values are all what the user sets.
                    served = nameof(Param.Assigned);
                    if (adjustable != null) { adjustable.AssignedGetter = getter; adjustable.AssignedSetter = setter; }
                    if (attribute is ConfigParameterAttribute && param.Info != null) param.Info.Category |= ParamCategory.Config;
                    if (attribute is ModeParameterAttribute && param.Info != null) param.Info.Category |= ParamCategory.Mode;
                    break;
            }

            if (!_notifications.TryGetValue(property.Name, out var list))
            {
                _notifications[property.Name] = list = new List<KeyValuePair<Param, string>>();
            }
            list.Add(new KeyValuePair<Param, string>(param, served));
        }

        private void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of all properties is a change of every param value served.
            var served = string.IsNullOrEmpty(e.PropertyName)
                ? _notifications.Values.SelectMany(l => l)
                : _notifications.TryGetValue(e.PropertyName, out var list) ? list : Enumerable.Empty<KeyValuePair<Param, string>>();
            foreach (var pair in served.ToArray())
            {
                pair.Key.NotifyParamPropertyChanged(pair.Value);
            }
        }

        /// <summary>
        /// Brings a value given to a param to the type of the property: numbers to the number
        /// type, numbers or names to the enum, element lists to the list or array type.
        /// </summary>
        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                return value is string name
                    ? Enum.Parse(target, name)
                    : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (value is IEnumerable items && !(value is string) && target != typeof(string))
            {
                var elementType = target.IsArray ? target.GetElementType() : target.GetGenericArguments().FirstOrDefault();
                if (elementType != null)
                {
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                    foreach (var item in items)
                    {
                        list.Add(ConvertTo(item, elementType));
                    }
                    if (!target.IsArray)
                    {
                        return list;
                    }
                    var array = Array.CreateInstance(elementType, list.Count);
                    list.CopyTo(array, 0);
                    return array;
                }
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public IEnumerator<ParamPropertyWrapper<T>> GetEnumerator() => _params.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
