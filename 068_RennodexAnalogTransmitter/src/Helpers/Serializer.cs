using System;
using System.IO;
using System.Xml.Serialization;

// ReSharper disable once CheckNamespace
namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Представляет класс для сериализации и десериализации объектов в формате XML
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Сериализует объект в формате XML.
        /// </summary>
        /// <typeparam name="T">Тип сериализуемого объекта.</typeparam>
        /// <param name="source">Сериализуемый объект.</param>
        /// <param name="stream">Поток, в который записывается сериализованный объект.</param>
        public static void Serialize<T>(this T source, Stream stream)
        {
            var serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(stream, source);
        }
        /// <summary>
        /// Десериализует объект из потока в формате XML.
        /// </summary>
        /// <typeparam name="T">Тип десериализуемого объекта.</typeparam>
        /// <param name="stream">Поток, из которого десериализуется объект.</param>
        /// <returns>Десериализованный объект.</returns>
        public static T Deserialize<T>(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(stream);
        }
        /// <summary>
        /// Сериализует объект в файл в формате XML.
        /// </summary>
        /// <typeparam name="T">Тип сериализуемого объекта.</typeparam>
        /// <param name="source">Сериализуемый объект.</param>
        /// <param name="fileName">Имя файла, в который записывается сериализованный объект.</param>
        public static void Serialize<T>(this T source, string fileName)
        {
            // FileMode.Create truncates an existing file before writing.
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                source.Serialize(stream);
        }
        /// <summary>
        /// Десериализует объект из файла в формате XML.
        /// </summary>
        /// <typeparam name="T">Тип десериализуемого объекта.</typeparam>
        /// <param name="fileName">Имя файла, из которого десериализуется объект.</param>
        /// <returns>Десериализованный объект.</returns>
        public static T Deserialize<T>(string fileName)
        {
            try
            {
                // A missing file, or any read or parse error, yields default(T), which is null for
                // reference types.
                if (!File.Exists(fileName)) return default;
                using (var stream = new FileStream(fileName, FileMode.Open))
                    return Deserialize<T>(stream);
            }
            catch (Exception)
            {
                return default;
            }
        }
    }
}
