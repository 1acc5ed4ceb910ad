using Newtonsoft.Json;

namespace Rennodex.Periphery.ASCommon.Helpers
{
    /// <summary>
    /// JSON exchanged between a periphery device and its settings UI.
    /// </summary>
    public static class UiSerializer
    {
        public static string ToJSONString(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Null or empty text gives default(T).
        /// </summary>
        public static T FromJSONString<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
