using System;
using System.Linq;

namespace Rennodex.Msd.AutoTune.Helpers
{
    public static class Reflector
    {
        /// <summary>
        /// A new object of the first concrete T type (of T's assembly) whose property of that name takes the
        /// value, with the property set; null when no type takes it.
        /// </summary>
        public static T CreateAndSetProperty<T>(string propertyName, object value) where T : class
        {
            if (value == null) return null;
            foreach (var type in typeof(T).Assembly.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var property = type.GetProperty(propertyName);
                if (property == null || !property.CanWrite || property.PropertyType != value.GetType()) continue;
                if (type.GetConstructor(Type.EmptyTypes) == null) continue;
                var result = (T)Activator.CreateInstance(type);
                property.SetValue(result, value);
                return result;
            }
            return null;
        }
    }
}
