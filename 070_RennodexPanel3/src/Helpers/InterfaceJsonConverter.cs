/*
 * Binds an interface to one concrete class for System.Text.Json. Reading always builds
 * TImplementation straight from the reader. Writing uses the object's runtime type, so properties
 * of subclasses are included. A null value is written as JSON null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Rennodex.Panel3.Helpers
{
    internal sealed class InterfaceJsonConverter<TInterface, TImplementation> : JsonConverter<TInterface>
        where TImplementation : class, TInterface
    {
        public override TInterface? Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            // The reader is passed through, so the deserializer consumes exactly this one value.
            return JsonSerializer.Deserialize<TImplementation>(ref reader, options);
        }

        public override void Write(
            Utf8JsonWriter writer,
            TInterface? value,
            JsonSerializerOptions options)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
