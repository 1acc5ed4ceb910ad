/*
 * Builds typed delegates that read or write a property on an instance passed as object, by
 * compiling expression trees; PropertyCollector uses them for the wrapper delegates. Both return
 * null when there is no public accessor of the needed kind or no declaring type.
 */
namespace Rennodex.Panel.MelsaNia.Helpers
{
    using System;
    using System.Linq.Expressions;
    using System.Reflection;

    internal static class PropertyInfoExtensions
    {

        public static Func<object, T> GetValueGetter<T>(this PropertyInfo propertyInfo)
        {
            if ((!propertyInfo.CanRead) || (propertyInfo.GetGetMethod() == null))
            {
                return null;
            }

            if (propertyInfo.DeclaringType == null)
            {
                return null;
            }


            var instance = Expression.Parameter(typeof(object), "instance");
            // The instance is cast to the declaring type, so running the delegate on an object of
            // another type throws InvalidCastException.
            var property = Expression.Property(Expression.ConvertChecked(instance, propertyInfo.DeclaringType), propertyInfo);


            // Converting to T boxes value-type results when T is object.
            var lambda = Expression.Lambda(Expression.Convert(property, typeof(T)), instance);
            var compiled = lambda.Compile();
            return (Func<object, T>)compiled;
        }

        public static Action<object, T> GetValueSetter<T>(this PropertyInfo propertyInfo)
        {
            if ((!propertyInfo.CanWrite) || (propertyInfo.GetSetMethod() == null))
            {
                return null;
            }

            if (propertyInfo.DeclaringType == null)
            {
                return null;
            }

            var instance = Expression.Parameter(typeof(object), "instance");
            var converted = Expression.ConvertChecked(instance, propertyInfo.DeclaringType);
            var value = Expression.Parameter(typeof(T), "value");
            // The value is converted from T to the property type. With T as object and a
            // value-type property this is an unbox, which needs the exact boxed type, so a boxed
            // long for an int property throws.
            var expressionCall = Expression.Call(converted, propertyInfo.GetSetMethod(), Expression.Convert(value, propertyInfo.PropertyType));
            var actionLambda = Expression.Lambda<Action<object, T>>(expressionCall, instance, value);

            return actionLambda.Compile();
        }
    }
}
