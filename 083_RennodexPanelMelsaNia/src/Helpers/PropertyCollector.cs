/*
 * Builds instrument params from a device object graph by reflection. The public GetProperties
 * starts a recursive walk at the device. Each visited object that raises PropertyChanged has its
 * readable properties either turned into ParamPropertyWrapper instances (simple-typed properties
 * carrying ParameterAttribute) or walked further (everything else), and collection items are
 * walked under lettered prefixes. Each wrapper's delegates read and write the live device property
 * through accessors compiled by PropertyInfoExtensions, and a handler on the source relays its
 * change notices to the wrappers. Cast adapts list values on the way in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Rennodex.Panel.Common;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia.Helpers
{
    internal static class PropertyCollector
    {

        /// <summary>
        /// Walks the device object graph and creates one instrument param per property marked with
        /// ParameterAttribute. The result is keyed by property name, prefixed with the path of
        /// nested objects and collection items.
        /// </summary>
        public static Dictionary<string, ParamPropertyWrapper> GetProperties(this INamedDevice source, IInstrument instrument, Predicate<PropertyInfo> propertyFilter = null)
        {
            // propertyFilter, when given, limits which readable properties are looked at on every
            // level, including which ones are recursed into. The root device supplies the Id and
            // Number for every param, nested objects included.
            var collection = new Dictionary<string, ParamPropertyWrapper>();
            GetProperties(source, source, instrument, collection, null, propertyFilter);
            return collection;
        }

        /// <summary>
        /// Recursive step. source is the object being scanned, device is the root, and namePrefix
        /// is the path built so far (null at the root). Null and primitive values end the walk.
        /// </summary>
        private static void GetProperties(object source, INamedDevice device, IInstrument instrument, IDictionary<string, ParamPropertyWrapper> dictionary, string namePrefix, Predicate<PropertyInfo> propertyFilter)
        {
            if (source == null)
            {
                return;
            }

            if (source.GetType().IsPrimitive)
            {
                return;
            }

            // Collection items are scanned under the collection's path plus a letter, so prefix
            // Pumps gives Pumps[A], Pumps[B]. Null and IDevicePart items are skipped without using
            // up a letter. A collection that also notifies changes is then scanned for its own
            // properties too.
            if (source is IEnumerable enumerable)
            {
                int inc = 0;
                foreach (var item in enumerable)
                {
                    if (item == null || item is IDevicePart)
                    {
                        continue;
                    }

                    GetProperties(item, device, instrument, dictionary, $"{namePrefix}[{(char)('A' + inc++)}]", propertyFilter);
                }
            }

            // Only objects that notify changes are scanned, since the wrappers depend on those
            // notices. Other objects and their subtrees yield no params.
            if (!(source is INotifyPropertyChanged))
            {
                return;
            }

            var alias = source.GetType().GetCustomAttributes(true).OfType<DeviceAliasAttribute>().FirstOrDefault();
            // The id comes from the root device; the type's DeviceAliasAttribute or its type name
            // is used only if the device or its Id is null. The number falls back to 1.
            var id = device?.Id ?? (alias != null && !string.IsNullOrEmpty(alias.Alias) ? alias.Alias : source.GetType().Name);
            var num = device?.Number ?? 1;
            var props = source.GetType().GetProperties().Where(p => p.CanRead && (propertyFilter == null || propertyFilter(p)));

            // Filled in the loop below after the handler is attached. The handler captures this
            // dictionary, so entries added later are still found.
            var localParams = new Dictionary<string, ParamPropertyWrapper>();
            if (source is INotifyPropertyChanged notify)
            {
                // The handler looks up only the wrappers created for this source, keyed by plain
                // property name.
                notify.PropertyChanged += (sender, e) =>
                {
                    if (!localParams.TryGetValue(e.PropertyName, out var wrapper))
                    {
                        return;
                    }

                    wrapper.NotifyWrappedPropertyChanged(e.PropertyName);
                };
            }

            foreach (var propInfo in props)
            {
                // Skips any property named Item, the name C# indexers are exposed under. GetValue
                // without index arguments would fail on an indexer.
                if (propInfo.Name == "Item")
                {
                    continue;
                }

                // Read before the type test because non-simple properties recurse into this value.
                var value = propInfo.GetValue(source, null);
                var paramId = string.IsNullOrEmpty(namePrefix) ? propInfo.Name : namePrefix + "." + propInfo.Name;

                // Simple types are primitives, string, enums, arrays of primitives, and generic
                // types whose first type argument is primitive, such as int? or List<double>. All
                // others are walked as nested objects with paramId as their prefix.
                if (propInfo.PropertyType.IsPrimitive || propInfo.PropertyType == typeof(string) || propInfo.PropertyType.IsEnum || (propInfo.PropertyType.HasElementType && propInfo.PropertyType.GetElementType().IsPrimitive || propInfo.PropertyType.IsGenericType && propInfo.PropertyType.GetGenericArguments()[0].IsPrimitive))
                {
                    // Simple properties without ParameterAttribute are dropped and not recursed
                    // into.
                    if (!propInfo.GetCustomAttributes(true).Any(typeof(ParameterAttribute).IsInstanceOfType))
                    {
                        continue;
                    }

                    var getter = propInfo.GetValueGetter<object>();
                    var setter = propInfo.GetValueSetter<object>();
                    var attrs = propInfo.GetCustomAttributes(true);
                    var paramAttr = attrs.OfType<ParameterAttribute>().FirstOrDefault();
                    if (paramAttr != null)
                    {
                        // An alias replaces the id given to the instrument, but the result
                        // dictionary below is still keyed by the path.
                        paramId = paramAttr.Alias ?? paramId;
                    }

                    // The factory passes source as owner device only when source is an IDevice;
                    // otherwise it passes null.
                    var param = instrument.AddParam(id, num, paramId, (devId, num, parId, info) => new ParamPropertyWrapper(devId, num, parId, info, instrument, source as IDevice));

                    // Each marker attribute points one wrapper value at this same property. With
                    // several markers, the notice map keeps only the last one set in this order.
                    if (attrs.OfType<MeasuredParameterAttribute>().FirstOrDefault() != null)
                    {
                        param.MeasuredGetter = () => (getter(source));
                        param.MeasuredSetter = (o) => setter(source, o);
                        param.SetPropertyMap(propInfo.Name, nameof(param.Measured));
                    }

                    if (attrs.OfType<ControlledParameterAttribute>().FirstOrDefault() != null)
                    {
                        param.ControlledGetter = () => (getter(source));
                        param.ControlledSetter = (o) => setter(source, o);
                        param.SetPropertyMap(propInfo.Name, nameof(param.Controlled));
                    }

                    if (attrs.OfType<AssignedParameterAttribute>().FirstOrDefault() != null)
                    {
                        param.AssignedGetter = () => (getter(source));
                        // Assigned and allowable writes go through Cast, so a list with another
                        // element type first becomes a List of the property's element type.
                        param.AssignedSetter = (o) => setter(source, Cast(o, propInfo.PropertyType));
                        param.SetPropertyMap(propInfo.Name, nameof(param.Assigned));
                    }

                    if (attrs.OfType<WarningParameterAttribute>().FirstOrDefault() != null)
                    {
                        // The getter yields object, so the cast to bool throws if a warning-marked
                        // property is not bool.
                        param.WrongGetter = () => ((bool)getter(source));
                        param.WrongSetter = (b) => setter(source, b);
                        param.SetPropertyMap(propInfo.Name, nameof(param.Wrong));
                    }

                    if (attrs.OfType<AllowableParameterAttribute>().FirstOrDefault() != null)
                    {
                        param.AllowableGetter = () => getter(source);
                        param.AllowableSetter = (o) => setter(source, Cast(o, propInfo.PropertyType));
                        param.SetPropertyMap(propInfo.Name, nameof(param.AllowableValue));
                    }

                    localParams[propInfo.Name] = param;
                    // The key repeats the path computed before any alias, for example
                    // Pumps[A].Speed.
                    dictionary[string.IsNullOrEmpty(namePrefix) ? propInfo.Name : namePrefix + "." + propInfo.Name] = param;
                }
                else
                {
                    // For a null value the recursive call returns at once.
                    GetProperties(value, device, instrument, dictionary, paramId, propertyFilter);
                }
            }
        }

        /// <summary>
        /// Converts an incoming value only for generic properties whose first type argument is
        /// primitive: any IEnumerable becomes a new List of that type, with each item run through
        /// Convert.ChangeType. For example, object[] {1L, 2L} for a List&lt;int&gt; property gives
        /// List&lt;int&gt; {1, 2}, while a boxed int for an int? property is not enumerable and is
        /// returned unchanged.
        /// </summary>
        private static object Cast(object source, Type propertyType)
        {
            if (!propertyType.IsGenericType)
            {
                return source;
            }

            var elementType = propertyType.GetGenericArguments()[0];
            if (!elementType.IsPrimitive)
            {
                return source;
            }

            var enumerable = source as IEnumerable;
            if(enumerable == null)
            {
                return source;
            }

            var instance = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(new[] { elementType }));
            foreach (var item in enumerable)
            {
                instance.Add(Convert.ChangeType(item, elementType));
            }

            return instance;
        }
    }
}
