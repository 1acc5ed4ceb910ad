/*
 * Chromatograph command values, written by System.Text.Json as names; None is zero and the
 * default.
 */
using System.Text.Json.Serialization;

namespace Rennodex.Panel.SvcOps.Model
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ChromatographCommand
    {
        None = 0,
        RunMethod,
        StartAnalysis,
        StopAnalysis,
        Cooling,
        Ignition,
        SaveConfig
    }
}
