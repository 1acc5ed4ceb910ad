/*
 * Where device proxy settings come from; written to JSON as member names, not numbers.
 */
using System.Text.Json.Serialization;

namespace Rennodex.Panel3.Helpers
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum DeviceProxySettingsSource
    {
        None,
        CommandLine,
        File,
    }
}
