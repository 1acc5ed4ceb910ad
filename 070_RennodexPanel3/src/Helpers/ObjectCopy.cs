/*
 * Copies readable public properties from one object to another by matching property names through
 * reflection, with an optional per-property override.
 */
using System;
using System.Linq;
using System.Reflection;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel3.Helpers
{
    public static class ObjectCopy
    {
        /// <summary>
        /// Properties whose target lacks a same-named writable property are skipped. customCopy
        /// receives the name and a setter for the target property; returning true means it handled
        /// the property, so the plain copy is skipped. A failure on one property, such as a type
        /// mismatch in SetValue, is logged and the rest still copy.
        /// </summary>
        public static void CopyTo(this object source, object target, Func<string, Action<object>, bool> customCopy = null)
        {
            if (source == null) return;

            var pis = source.GetType().GetProperties().Where(PropertyFilter);
            var tt = target.GetType();
            foreach (var propertyInfo in pis)
            {
                try
                {
                    PropertyInfo targetProperty = tt.GetProperty(propertyInfo.Name);
                    if (targetProperty == null || !targetProperty.CanWrite) continue;
                    if (customCopy != null && customCopy(propertyInfo.Name, (object o) => { targetProperty.SetValue(target, o); })) continue;

                    targetProperty.SetValue(target, propertyInfo.GetValue(source));
                }
                catch (Exception e)
                {
                    EventsLogger.Error(nameof(ObjectCopy), e, "{ad1e18c2-9fd1-4d9a-abb6-f18388919e7e}");
                }
            }

        }
        private static bool PropertyFilter(PropertyInfo prop) => prop.CanRead;
    }
}
