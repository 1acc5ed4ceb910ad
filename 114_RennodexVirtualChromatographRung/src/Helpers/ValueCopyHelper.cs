/*
 * Copies parsed command results onto a Device by matching public property names through
 * reflection.
 */
using System.Linq;
using System.Reflection;

namespace Rennodex.VirtualChromatograph.Runge.Helpers
{
    internal static class ValueCopyHelper
    {
        /// <summary>
        /// Копирует значения свойств с одинаковыми именами из одного класса в другой
        /// </summary>
        /// <param name="command"></param>
        /// <param name="target"></param>
        public static void CopyValue(this DeviceCommand command, Device target)
        {
            // Id is excluded because it holds the protocol keyword, not a device value.
            var properties = from PropertyInfo p in command.GetType().GetProperties()
                             where p.Name != "Id"
                             select p;


            foreach (var propertyInfo in properties)
            {
                // Properties the Device lacks are skipped; a same-named property of another type,
                // or one without a setter, makes SetValue throw.
                var targetProperty = target.GetType().GetProperty(propertyInfo.Name);
                if (targetProperty != null)
                    targetProperty.SetValue(target, propertyInfo.GetValue(command, null), null);
            }
        }
    }
}
