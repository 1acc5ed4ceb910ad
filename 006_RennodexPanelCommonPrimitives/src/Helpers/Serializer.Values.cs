using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    /// <summary>
    /// Param values as text: the elements of a value in the invariant culture joined by "; ", and
    /// back. Text that does not parse as the type throws FormatException.
    /// </summary>
    public static partial class Serializer
    {
        public static string ToString(IEnumerable values)
        {
            if (values is string text)
                return text;
            return string.Join("; ", values.Cast<object>().Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        public static object ToValue(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type.IsArray)
            {
                var elementType = type.GetElementType();
                var parts = text.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
                var result = Array.CreateInstance(elementType, parts.Length);
                for (var i = 0; i < parts.Length; i++)
                    result.SetValue(ToValue(parts[i], elementType), i);
                return result;
            }
            if (type.IsEnum)
                return Enum.Parse(type, text.Trim(), true);
            return Convert.ChangeType(text.Trim(), Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}
