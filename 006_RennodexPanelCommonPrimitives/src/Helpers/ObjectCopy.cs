/*
 * Copies property values by name from any object onto a target through reflection and returns the
 * target; a null source leaves the target untouched.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public static class ObjectCopy
    {
        public static T CopyTo<T>(this object source, T target, Func<string, Action<object>, bool> customCopy = null)
        {
            if (source == null)
                return target;

            var copyProps = source.GetType().GetProperties().Where(PropertyFilter);

            var targetType = target.GetType();
            foreach (var propertyInfo in copyProps)
            {
                var targetProperty = targetType.GetProperty(propertyInfo.Name);
                if (targetProperty == null || !targetProperty.CanWrite)
                    continue;
                // customCopy gets the property name and a setter for the target; returning true
                // means it handled that property, and false falls back to a plain value copy.
                if (customCopy == null || !customCopy(propertyInfo.Name, (o) => targetProperty.SetValue(target, o)))
                    targetProperty.SetValue(target, propertyInfo.GetValue(source));
            }

            return target;
        }

        private static bool PropertyFilter(PropertyInfo prop)
        {
            return prop.CanWrite && prop.CanRead;
        }
    }
}
