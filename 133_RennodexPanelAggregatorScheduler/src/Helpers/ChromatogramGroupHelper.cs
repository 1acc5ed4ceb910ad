/*
 * Hands out numbered group names by keeping one counter per name in the active aggregator
 * profile's common settings. The counters are stored as a serialized string dictionary and written
 * back to the store on every call.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
    internal static class ChromatogramGroupHelper
    {
        private const string GroupsStorageKey = "ChromatogramGroupStorage";

        public static string GetNewGroupName(string name, string project)
        {
            var dict = Deserialize(AggregatorManager.Instance.ActiveAggregator.Profile.CommonSettings[GroupsStorageKey]);
            // A name seen for the first time starts from 0.
            int iter = dict[name];
            // The finally block runs after the returned string is built, so the incremented
            // counter is saved before the caller gets the name; a stored 2 for "Std" returns "Std
            // - 3" and stores 3.
            try
            {
                iter ++;
                return $"{name} - {iter}";
            }
            finally
            {
                dict[name] = iter;
                AggregatorManager.Instance.ActiveAggregator.Profile.CommonSettings[GroupsStorageKey] = Serializer.SerializeToStrig(dict);
                StoreManager.StoreSettings(nameof(ChromatogramGroupHelper), AggregatorManager.Instance.ActiveAggregator.Profile);
            }
        }

        /// <summary>
        /// Null or empty text, or text that fails to deserialize, yields an empty dictionary, so a
        /// corrupt setting restarts every counter.
        /// </summary>
        private static SerializableDictionary<string, int> Deserialize(string dict)
        {
            try
            {
                return string.IsNullOrEmpty(dict) ? new SerializableDictionary<string, int>() : Serializer.DeserializeFromString<SerializableDictionary<string, int>>(dict);
            }
            catch (Exception)
            {
                return new SerializableDictionary<string, int>();
            }
        }
    }
}
