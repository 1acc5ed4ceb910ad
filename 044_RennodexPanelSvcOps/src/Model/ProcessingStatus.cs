/*
 * Processing outcome, written by System.Text.Json as names, with Succided as zero.
 */
using System.Text.Json.Serialization;

namespace Rennodex.Panel.SvcOps.Model
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ProcessingStatus
    {
        Succided,
        Error,
        Failed
    }
}
