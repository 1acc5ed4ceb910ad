/*
 * Extension that reduces a JsonElement to a plain value: arrays become string arrays and every
 * other listed kind becomes its string form, so callers get either a string or a string[].
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;


namespace Rennodex.Panel.ProxyModel
{
    public static class JsonElementToValueConverter
    {
        public static object GetValue(this JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Undefined:
                    return element.ToString();
                case JsonValueKind.Object:
                    return element.ToString();
                case JsonValueKind.Array: 
                    // Each element goes through its own ToString, so nested objects and arrays
                    // stay as raw JSON text.
                    return element.EnumerateArray().Select(v => v.ToString()).ToArray();
                case JsonValueKind.String:
                    return element.ToString();
                case JsonValueKind.Number:
                    // Formatted with the invariant culture, so the decimal separator is always a
                    // point.
                    return element.GetDouble().ToString(CultureInfo.InvariantCulture);
                case JsonValueKind.True:
                case JsonValueKind.False:
                case JsonValueKind.Null:
                    return element.ToString();
                default:
                    // Reached only for a ValueKind outside the listed ones.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
