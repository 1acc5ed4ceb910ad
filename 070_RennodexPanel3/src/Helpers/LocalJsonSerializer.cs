/*
 * Serializes and deserializes JSON for the analytics database client through System.Text.Json,
 * with one options instance built once and reused for all calls.
 */
using Analytic4.DBClient;
using System.Text.Json;

namespace Rennodex.Panel3.Helpers
{
    internal class LocalJsonSerializer : IJavaSerializer
    {
        private readonly JsonSerializerOptions _options;
        public LocalJsonSerializer()
        {
            // Null properties are left out on write; the converters let IA4PeakRetention values be
            // read as A4PeakRetention and handle A4 functions.
            _options = new JsonSerializerOptions() { IgnoreNullValues = true };
            _options.Converters.Add(new InterfaceJsonConverter<Analytic4.Model.IA4PeakRetention, Analytic4.Model.A4PeakRetention>());
            _options.Converters.Add(new A4FunctionJsonConverter());
        }
        public string Serialize(object obj)
        {
            return JsonSerializer.Serialize(obj, _options);
        }

        public T Deserialize<T>(string value)
        {
            return JsonSerializer.Deserialize<T>(value, _options);
        }

    }
}
