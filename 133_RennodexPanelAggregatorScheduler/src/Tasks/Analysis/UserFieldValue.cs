/*
 * Converts loosely typed user field values, which may arrive as JsonElement, into plain .NET
 * values. A JSON object becomes UserFieldValues, a list of key and raw-JSON pairs. These pairs are
 * stored as XML attributes and are serialized to JSON through UserFieldValuesJsonConverter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Text.Json;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis
{
    [XmlType("UserFieldValues")]
    [System.Text.Json.Serialization.JsonConverter(typeof(UserFieldValuesJsonConverter))]
    public class UserFieldValues : List<UserFieldValue>
    {
        /// <summary>
        /// Values that are not a JsonElement are returned unchanged. Strings, numbers and booleans
        /// become string, double and bool. Arrays stay as raw JSON text, and null or undefined give
        /// null.
        /// </summary>
        public static object FromJson(object value)
        {
            if (!(value is JsonElement))
                return value;

            var jsonValue = (JsonElement)value;
            switch (jsonValue.ValueKind)
            {
                // Each property keeps its value as raw JSON. For example, {"a":1,"b":"x"} gives
                // Key a with Json 1, and Key b with Json "x" including the quotes.
                case JsonValueKind.Object:
                    var res = new UserFieldValues();
                    foreach (var item in jsonValue.EnumerateObject())
                    {
                        res.Add(new UserFieldValue()
                        {
                            Key = item.Name,
                            Json = item.Value.GetRawText()
                        });
                    }
                    return res;
                case JsonValueKind.String:
                    return jsonValue.GetString();
                case JsonValueKind.Number:
                    return jsonValue.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return jsonValue.GetBoolean();
                case JsonValueKind.Array:
                    return jsonValue.GetRawText();
            }
            return null;
        }
    }
    public class UserFieldValue
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Json { get; set; }
    }
}
