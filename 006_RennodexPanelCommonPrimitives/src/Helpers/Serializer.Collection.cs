using System.Collections;
using System.Xml;
using System.Xml.Serialization;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    /// <summary>
    /// Fills an existing collection from XML written for its type (e.g. a parameter descriptions file into ParamInfos).
    /// </summary>
    public static partial class Serializer
    {
        public static void Deserialize<T>(T target, XmlReader reader) where T : IList
        {
            var source = (IList)new XmlSerializer(typeof(T)).Deserialize(reader);
            foreach (var item in source)
                target.Add(item);
        }
    }
}
