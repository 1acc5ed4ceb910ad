using System.Linq;
using System.Reflection;

namespace Rennodex.VirtualChromatograph.Common.Helpers
{
    public static class ObjectHelper
    {
        /// <summary>
        /// The values of the instance fields of source (any access) that hold a T, in declaration order.
        /// </summary>
        public static T[] GetFields<T>(object source)
        {
            return source.GetType()
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => typeof(T).IsAssignableFrom(f.FieldType))
                .Select(f => f.GetValue(source))
                .OfType<T>()
                .ToArray();
        }
    }
}
