/*
 * Builds compiled delegates that read or write a property through an object-typed instance, so
 * callers avoid reflection on each access. Each builder returns null when the property has no
 * public accessor or no declaring type.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Rennodex.Panel.MsdOld
{
	static class PropertyInfoExtensions
	{
		public static Func<object, T> GetValueGetter<T>(this PropertyInfo propertyInfo)
		{
			if (!propertyInfo.CanRead || propertyInfo.GetGetMethod() == null)
			{
				return null;
			}

			var targetType = propertyInfo.DeclaringType;
			if (targetType == null)
			{
				return null;
			}

			var instance = Expression.Parameter(typeof(object), "instance");

			// ConvertChecked casts the instance to the declaring type and throws
			// InvalidCastException for an object of another type; static properties ignore the
			// instance.
			var castInstance = Expression.ConvertChecked(instance, targetType);

			var propExpression = Expression.Property(propertyInfo.GetGetMethod().IsStatic ? null : castInstance, propertyInfo);

			// With T as object a value-type result is boxed, so an int property comes back as a
			// boxed int.
			var convertExpression = Expression.Convert(propExpression, typeof(T));

			var compileExpression = Expression.Lambda(convertExpression, instance).Compile();

			return (Func<object, T>)compileExpression;
		}

		public static Action<object, T> GetValueSetter<T>(this PropertyInfo propertyInfo)
		{
			if (!propertyInfo.CanWrite || propertyInfo.GetSetMethod() == null)
			{
				return null;
			}

			var targetType = propertyInfo.DeclaringType;
			if (targetType == null)
			{
				return null;
			}

			var instance = Expression.Parameter(typeof(object), "instance");

			var castInstance = Expression.ConvertChecked(instance, targetType);

			var value = Expression.Parameter(typeof(T), "value");

			// With T as object the value is unboxed to the property type, so a boxed int passed to
			// a double property throws InvalidCastException.
			var callExpression = Expression.Call(propertyInfo.GetSetMethod().IsStatic ? null : castInstance, propertyInfo.GetSetMethod(), Expression.Convert(value, propertyInfo.PropertyType));

			return Expression.Lambda<Action<object, T>>(callExpression, instance, value).Compile();
		}
	}
}
