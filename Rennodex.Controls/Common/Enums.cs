/*
 * Resource managers are kept in one shared list, locked on each use, and searched in the order
 * they were registered. The first non-empty text found for a value wins; managers that lack the
 * resources are skipped, and the value's own name is the fallback.
 */
using System;
using System.Collections.Generic;
using System.Resources;

namespace Rennodex.Controls.Common
{
    /// <summary>Display texts of enum values, looked up as "{EnumType}_{Value}" in the registered resources.</summary>
    public static class Enums
    {
        private static readonly List<ResourceManager> Managers = new List<ResourceManager>();

        public static void AddResourceManager(ResourceManager manager)
        {
            lock (Managers)
            {
                // A null manager is ignored, and so is one already in the list, so it is never
                // searched twice.
                if (manager != null && !Managers.Contains(manager)) Managers.Add(manager);
            }
        }

        /// <summary>The registered text of the value; the value's name when none has one.</summary>
        public static string ConvertToString(Enum value)
        {
            if (value == null) return null;
            // For a value Red of an enum Color the key is "Color_Red"; a value with no named
            // member gives its number instead of a name.
            var key = string.Format("{0}_{1}", value.GetType().Name, value);
            lock (Managers)
            {
                foreach (var manager in Managers)
                {
                    string text;
                    try
                    {
                        text = manager.GetString(key);
                    }
                    catch (MissingManifestResourceException)
                    {
                        continue;
                    }
                    // An empty text counts as missing, so the search goes on to the next manager.
                    if (!string.IsNullOrEmpty(text)) return text;
                }
            }
            return value.ToString();
        }
    }
}
