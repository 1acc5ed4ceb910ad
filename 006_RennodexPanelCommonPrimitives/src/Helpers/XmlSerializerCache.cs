/*
 * Reuses XmlSerializer instances per main type and extra-type list, keyed by a string built from
 * their full names, in a concurrent dictionary so each combination is normally built once.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public static class XmlSerializerCache
    {
        private static readonly ConcurrentDictionary<string, XmlSerializer> Cache = new ConcurrentDictionary<string, XmlSerializer>();

        public static XmlSerializer GetSerializer<T>()
        {
            return GetSerializer<T>(null);
        }

        public static XmlSerializer GetSerializer<T>(Type[] extraTypes)
        {
            return GetSerializer(typeof(T), extraTypes);
        }

        public static XmlSerializer GetSerializer(Type mainTypeForSerialization)
        {
            return GetSerializer(mainTypeForSerialization, null);
        }

        public static XmlSerializer GetSerializer(Type mainTypeForSerialization, Type[] extraTypes)
        {
            // For example, main type A.B with extras C.D and E.F gives the key "A.B-C.D-E.F";
            // order matters, so the same extras in another order build a separate serializer.
            var fullName = mainTypeForSerialization.FullName ?? "";
            if (extraTypes != null)
                foreach (var type in extraTypes)
                    fullName += "-" + type.FullName;
            return Cache.GetOrAdd(fullName, (s) => extraTypes == null ? new XmlSerializer(mainTypeForSerialization) : new XmlSerializer(mainTypeForSerialization, extraTypes));
        }
    }
}
