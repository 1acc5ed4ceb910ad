/*
 * ObjectMap holds a list of property maps, each linking a named property on a target object to a
 * getter/setter pair on a source. ToProperty and ToSource push values in one direction for every
 * map, in the order they were added. Mapper keeps one ObjectMap per packet and can find the packet
 * whose maps include a given property name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	internal class ObjectMap
	{
		private readonly List<IPropertyMap> _maps = new List<IPropertyMap>();

		public void AddMap<T>(object target, string propertyName, Func<T> memberGetter, Action<T> memberSetter)
		{
			_maps.Add(new PropertyMap<T>(target, propertyName, memberGetter, memberSetter));
		}

		public void ToProperty()
		{
			foreach (IPropertyMap map in _maps)
				map.ToProperty();
		}

		public void ToSource()
		{
			foreach (IPropertyMap map in _maps)
				map.ToSource();
		}

		public List<IPropertyMap> Maps
		{
			get { return _maps; }
		}
	}

	internal class Mapper
	{
		private readonly Dictionary<IPacket, ObjectMap> _maps = new Dictionary<IPacket, ObjectMap>();

		public ObjectMap this[IPacket key]
		{
			get
			{
				ObjectMap objectMap;
				// Reading a missing key has a side effect: it stores and returns a new empty map.
				if (!_maps.TryGetValue(key, out objectMap))
					return _maps[key] = new ObjectMap();
				return objectMap;
			}
			set { _maps[key] = value; }
		}

		public KeyValuePair<IPacket, ObjectMap> this[string propertyName]
		{
			// First match in dictionary enumeration order; with no match, the result is a default
			// pair with a null key and a null value.
			get { return _maps.FirstOrDefault(m => m.Value.Maps.Any(m1 => m1.PropertyName == propertyName)); }
		}
	}
}
