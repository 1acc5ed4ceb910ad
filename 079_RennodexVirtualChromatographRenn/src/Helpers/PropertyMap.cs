/*
 * Links a named public property on a target object to a getter/setter pair on a source. Reflection
 * is resolved once in the constructor and captured in delegates. ToSource copies property to
 * source, converting with Convert.ChangeType; ToProperty copies source to property.
 */
using System;
using System.Reflection;

namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	public class PropertyMap<T> : IPropertyMap
	{
		private readonly string _propertyName;

		public PropertyMap(object target, string propertyName, Func<T> sourceGetter, Action<T> sourceSetter)
		{
			_propertyName = propertyName;
			// An unknown property name fails here, at construction, rather than at first copy.
			PropertyInfo property = target.GetType().GetProperty(propertyName);
			if (property == null)
				throw new Exception(string.Format("Unknown property name \"{0}\"", propertyName));

			PropertySetter = v => property.SetValue(target, v, null);
			// The boxed property value is converted to T, so the property type and T only need to
			// be convertible, not equal.
			PropertyGetter = () => (T) Convert.ChangeType(property.GetValue(target, null), typeof (T));
			SourceSetter = sourceSetter;
			SourceGetter = sourceGetter;
		}

		public Action<T> PropertySetter { get; set; }

		public Func<T> PropertyGetter { get; set; }

		public Action<T> SourceSetter { get; set; }

		public Func<T> SourceGetter { get; set; }

		public void ToSource()
		{
			SourceSetter(PropertyGetter());
		}

		public void ToProperty()
		{
			PropertySetter(SourceGetter());
		}

		public string PropertyName
		{
			get { return _propertyName; }
		}
	}
}
