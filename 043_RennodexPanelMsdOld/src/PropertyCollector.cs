/*
 * Walks an object's public readable properties recursively and registers each leaf as a
 * ParamPropertyWrapper on the instrument. Each leaf gets one accessor pair (measured, controlled,
 * assigned or wrong) bound to compiled getters and setters on the owning object. Nested objects
 * add their properties under dotted paths, and the wrappers come back in a dictionary keyed by
 * those paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rennodex.Panel.Common;
using Rennodex.Panel.CommonPM3.Helpers;

namespace Rennodex.Panel.MsdOld
{
	// к моменту вызова инструмент уже должен быть полностью инициализирован, иначе нельзя будет обходить устройства
	public static class PropertyCollector
	{
		/// <summary>
		/// The dictionary keys are the raw dotted paths, while the instrument receives the names
		/// after ParamNameCorrector.
		/// </summary>
		public static Dictionary<string, ParamPropertyWrapper> GetProperties<T>(this T source, IInstrument instrument, string deviceName,
											 int deviceNumber,
											 string propertyPrefix, string paramPropToBind, Predicate<PropertyInfo> propertyFilter = null)
		{
			var dictionary = new Dictionary<string, ParamPropertyWrapper>();
			GetProperties(source, instrument, dictionary, deviceName, deviceNumber, propertyPrefix, paramPropToBind, propertyFilter);
			return dictionary;
		}

		private static void GetProperties(object source, IInstrument instrument, IDictionary<string, ParamPropertyWrapper> dictionary, string deviceName,
								  int deviceNumber, string propertyPrefix, string paramPropToBind, Predicate<PropertyInfo> propertyFilter)
		{
			if (source == null)
				return;

			if (source.GetType().IsPrimitive)
				return;

			// The filter applies at every nesting level, not only to the top object.
			var sourceProperties = from p in source.GetType().GetProperties()
								   where p.CanRead && (propertyFilter == null || propertyFilter(p))
								   select p;

			// With prefix "Pump" and property "Speed" the path is "Pump.Speed". A generic type
			// counts as a leaf when its first type argument is primitive, so int? and List<int>
			// are leaves. Recursion skips a property whose type is exactly the containing object's
			// type.
			foreach (var sourceProperty in sourceProperties)
			{
				// игнорируем индексатор
				if (sourceProperty.Name == "Item")
					continue;

				// получаем значение свойства
				var value = sourceProperty.GetValue(source, null);

				// формируем имя параметра
				string valName = string.IsNullOrEmpty(propertyPrefix)
								? sourceProperty.Name
								: propertyPrefix + "." + sourceProperty.Name;

				// если потроха примитивны - добавляем параметра, иначе - рекурсия
				if (sourceProperty.PropertyType.IsPrimitive ||
					sourceProperty.PropertyType == typeof(string) ||
					sourceProperty.PropertyType.IsEnum ||
					sourceProperty.PropertyType.HasElementType && sourceProperty.PropertyType.GetElementType().IsPrimitive || // массивы примитиыных элементов
					sourceProperty.PropertyType.IsGenericType && sourceProperty.PropertyType.GetGenericArguments()[0].IsPrimitive || // коллекции примитивных элементов
					sourceProperty.PropertyType == typeof(TimeSpan) ||
					sourceProperty.PropertyType == typeof(DateTime))
				{
					var par = instrument.AddParam<ParamPropertyWrapper>(deviceName, deviceNumber,
								ParamNameCorrector.CorrectName(valName), (devId, num, parId, info) => new ParamPropertyWrapper(devId, num, parId, info, instrument));

					// These closures capture source, the object at this level, so every read and
					// write reaches the live object rather than a copied value.
					var getter = PropertyInfoExtensions.GetValueGetter<object>(sourceProperty);
					var setter = PropertyInfoExtensions.GetValueSetter<object>(sourceProperty);

					// Any other name still registers the param and stores it, but binds no
					// accessors.
					switch (paramPropToBind)
					{
						case "Measured":
							par.MeasuredGetter = () => getter.Invoke(source);
							par.MeasuredSetter = o => setter.Invoke(source, o);
							break;
						case "Controlled":
							par.ControlledGetter = () => getter.Invoke(source);
							par.ControlledSetter = o => setter.Invoke(source, o);
							break;
						case "Assigned":
							par.AssignedGetter = () => getter.Invoke(source);
							par.AssignedSetter = o => setter.Invoke(source, o);
							break;
						case "Wrong":
							// Wrong expects a bool property; any other type makes this cast throw
							// InvalidCastException when the getter is read.
							par.WrongGetter = () => (bool)getter.Invoke(source);
							par.WrongSetter = o => setter.Invoke(source, o);
							break;
					}

					// Indexer assignment, so a repeated path replaces the earlier wrapper instead
					// of throwing.
					dictionary[valName] = par;
				}
				else if (sourceProperty.PropertyType != source.GetType())
					GetProperties(value, instrument, dictionary, deviceName, deviceNumber, valName, paramPropToBind, propertyFilter);
			}
		}
	}
}
