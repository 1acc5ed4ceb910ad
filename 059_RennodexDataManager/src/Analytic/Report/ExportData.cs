using System.Text.Json;
using System.Text.Json.Serialization;

namespace Rennodex.DataManager.Analytic.Report
{
    /// <summary>
    /// Results of one project as A4-REPORT stores them (report/store): per syndrome, its tables,
    /// each table a list of parameters. Field names as in the other Analytic 4 data.
    /// </summary>
    public class ExportData
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("tables")]
        public ExportTable[] Tables { get; set; }
    }

    public class ExportTable
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("params")]
        public ExportParam[] Params { get; set; }
    }

    /// <summary>
    /// One result value; kept as the JSON it came in, a number, text or flag.
    /// </summary>
    public class ExportParam
    {
        [JsonPropertyName("key")]
        public string Key { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("value")]
        public JsonElement? Value { get; set; }
    }
}
