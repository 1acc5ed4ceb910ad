/*
 * XML serialization helpers for maintenance data that turn objects into and out of strings,
 * seekable streams and files, and deep-clone objects by round-tripping through memory. Every
 * overload uses the same cached serializer for T, which is given the type list TypesCollector
 * returns for MaintenanceOperation so that derived operations can be written and read. Stream
 * overloads rewind first, so callers need not position the stream.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel3.Maintenance.Operations;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Rennodex.Panel3.Maintenance.Helpers
{
    public static class SerializerCache<T>
    {
        /// <summary>
        /// Being a static field of a generic class, this is built once per closed T and then reused
        /// by every call for that T.
        /// </summary>
        public static readonly XmlSerializer Serializer = new XmlSerializer( typeof(T), MaintenanceSerializer.Types);
    }

    public static class MaintenanceSerializer
    {
        public static readonly Type[] Types = TypesCollector.GetTypes<MaintenanceOperation>().ToArray();

        public static string Serialize<T>(this T source)
        {
            using var sw = new StringWriter(new StringBuilder());
            using var xw = XmlWriter.Create(sw);

            SerializerCache<T>.Serializer.Serialize(xw, source);

            return sw.ToString();
        }

        public static T? Deserialize<T>(string source)
        {
            // Null or empty input yields a new default instance, which needs a public
            // parameterless constructor on T.
            if (string.IsNullOrEmpty(source))
                return Activator.CreateInstance<T>();
            
            using var sw = new StringReader(source);
            // Disabling character checking lets the reader accept characters that are not allowed
            // in XML instead of throwing.
            using var rw = XmlReader.Create(sw, new() { CheckCharacters = false });
            
            return (T?)SerializerCache<T>.Serializer.Deserialize(rw);
        }

        public static void Serialize<T>(this T source, Stream stream)
        {
            // Truncating before writing stops a shorter document from leaving old trailing bytes;
            // the stream must be seekable.
            stream.SetLength(0);
            stream.Position = 0;
            
            SerializerCache<T>.Serializer.Serialize(stream, source);

            stream.Flush();
        }

        public static void Serialize<T>(this T source, string fileName)
        {
            // OpenOrCreate does not shorten an existing file; the stream overload's SetLength(0)
            // does.
            using var stream = new FileStream( fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
           
            source.Serialize(stream);
        }
        
        public static T? Deserialize<T>(Stream stream)
        {
            // Reading always starts from the beginning, whatever the caller's position was.
            stream.Position = 0;
            
            return (T?) SerializerCache<T>.Serializer.Deserialize(stream);
        }

        public static T? DeserializeF<T>(string fileName)
        {
            using var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            
            return Deserialize<T>(stream);
        }

        public static T? Clone<T>(T source)
        {
            using var rw = new MemoryStream();
            
            SerializerCache<T>.Serializer.Serialize(rw, source);
            // Rewind so the read starts at the XML just written.
            rw.Position = 0;
            return (T?) SerializerCache<T>.Serializer.Deserialize(rw);
        }
    }
}
