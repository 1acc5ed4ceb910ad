/*
 * Wraps the leaf properties of an object graph as instrument params: PropertyCollector collects
 * them once, at construction. Callers can then enumerate the wrappers or push a change notice to
 * all of them at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rennodex.Panel.Common;

namespace Rennodex.Panel.MsdOld
{
	class FlatParams : IEnumerable<ParamPropertyWrapper>
	{
		/// <summary>
		/// Keyed by the dotted property path, for example "Pump.Speed", not by the corrected param
		/// name.
		/// </summary>
		private readonly Dictionary<string, ParamPropertyWrapper> _properties;

		public FlatParams(object source, 
			 IInstrument instrument, 
			 string deviceName, 
			 int deviceNumber, 
			 string propertyPrefix, 
			 string paramPropertyToBind, Predicate<PropertyInfo> propertyFilter = null)
		{
			_properties = source.GetProperties(instrument, deviceName, deviceNumber, propertyPrefix, paramPropertyToBind, propertyFilter);
		}

		public void Update(string propertyName)
		{
			// Every wrapper gets the same property name, whatever its own path, so one call
			// notifies the whole set.
			foreach (var val in _properties)
			{
				val.Value.NotifyParamPropertyChanged(new[] { propertyName });
			}
		}

		public IEnumerator<ParamPropertyWrapper> GetEnumerator()
		{
			return _properties.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
