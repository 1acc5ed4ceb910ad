/*
 * Reads JSON for the IA4Function interface by parsing the value into a JsonDocument, reading its
 * "function_type" string and deserializing the raw text again as the matching concrete class.
 * Writing serializes the object as its runtime class. A missing or unlisted type name yields null
 * instead of throwing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Analytic4.Model;

namespace Rennodex.Panel3.Helpers;

internal sealed class A4FunctionJsonConverter : JsonConverter<IA4Function>
{
    public override IA4Function? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Parsing the whole value moves the reader past it, which a converter must do before
        // returning.
        using var doc = JsonDocument.ParseValue(ref reader);

        var rawJson = doc.RootElement.GetRawText();

        // GetString throws if "function_type" is present but is not a string or null.
        var type = doc.RootElement.TryGetProperty("function_type", out var prop)
            ? prop.GetString()
            : null;

        return type switch
        {
            "polynomial" => JsonSerializer.Deserialize<A4PolynomialFunction>(rawJson, options),
            "tabular"    => JsonSerializer.Deserialize<A4TabularFunction>(rawJson, options),
            "piecewise"  => JsonSerializer.Deserialize<A4PiecewiseFunction>(rawJson, options),
            "average"    => JsonSerializer.Deserialize<A4AverageFunction>(rawJson, options),
            _            => null
        };
    }

    public override void Write(Utf8JsonWriter writer, IA4Function? value, JsonSerializerOptions options)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        // Using the runtime type writes the concrete class's own properties rather than only the
        // interface members.
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
