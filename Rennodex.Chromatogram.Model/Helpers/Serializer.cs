using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Rennodex.Chromatogram.Model.Helpers
{
    public static class Serializer
    {
        /// <summary>A full copy of a [Serializable] object graph (binary serialization; .NET Framework).</summary>
        public static T DeepClone<T>(T source)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>Writes source to the file as XML.</summary>
        public static void SerializeToXml<T>(T source, string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, source);
            }
        }

        /// <summary>Reads an object written by SerializeToXml.</summary>
        public static T DeserializeFromXml<T>(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
