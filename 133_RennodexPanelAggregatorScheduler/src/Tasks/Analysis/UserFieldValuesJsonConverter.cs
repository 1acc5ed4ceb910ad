/*
 * Reads and writes UserFieldValues as a single JSON object whose property names are the keys.
 * Reading delegates to UserFieldValues.FromJson, and writing re-emits each stored raw JSON value,
 * so a read followed by a write keeps each value's JSON type.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis
{
    public class UserFieldValuesJsonConverter : JsonConverter<UserFieldValues>
    {
        public override UserFieldValues Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var document = JsonDocument.ParseValue(ref reader);
            // Any JSON value that is not an object yields an empty list rather than null.
            return UserFieldValues.FromJson(document.RootElement) as UserFieldValues ?? new UserFieldValues();
        }

        public override void Write(Utf8JsonWriter writer, UserFieldValues value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            foreach (var item in value)
            {
                // Null items and entries with an empty key are skipped, and duplicate keys are
                // written as repeated properties.
                if (string.IsNullOrEmpty(item?.Key)) continue;
                writer.WritePropertyName(item.Key);
                WriteValue(writer, item.Json);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, string json)
        {
            // Empty text is written as JSON null. Text that does not parse as JSON, such as abc,
            // is written as the string "abc".
            if (string.IsNullOrEmpty(json))
            {
                writer.WriteNullValue();
                return;
            }

            try
            {
                using var doc = JsonDocument.Parse(json);
                doc.RootElement.WriteTo(writer);
            }
            catch (JsonException)
            {
                writer.WriteStringValue(json);
            }
        }
    }
}
