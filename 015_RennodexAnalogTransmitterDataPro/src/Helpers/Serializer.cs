using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Rennodex.Converter.Logger;

namespace Rennodex.AnalogTransmitter.DataProvider.Helpers
{
    /// <summary>
    ///  Класс расширения сериализации.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        ///  Сериализация объекта в xml-строку.
        /// </summary>
        /// <typeparam name="T">Тип сериализуемого значения.</typeparam>
        /// <param name="value">Сериализуемый объект.</param>
        /// <returns>Xml-строка.</returns>
        public static string Serialize<T>(this T value)
        {
            // The XML contains the runtime value's fields only as far as typeof(T) describes them,
            // so derived types unknown to T fail.
            var xsSubmit = new XmlSerializer(typeof(T));
            using (var sww = new StringWriter())
            {
                // The writer is disposed before reading the StringWriter so that all output is
                // flushed.
                using (XmlWriter writer = XmlWriter.Create(sww))
                {
                    xsSubmit.Serialize(writer, value);
                }

                return sww.ToString();
            }
        }
        
        /// <summary>
        ///  Десериализация объекта из xml-строки.
        /// </summary>
        /// <typeparam name="T">Тип создаваемого объекта.</typeparam>
        /// <param name="xml">Xml-строка.</param>
        /// <returns>Деериализованный объект.</returns>
        /// <remarks>
        /// Если xml пустой или ошибка десериализации, вернется default(<typeparamref name="T"/>).
        /// </remarks>
        public static T Deserialize<T>(this string xml)
        {
            try
            {
                // Empty input, malformed XML and a type mismatch all give default(T), so callers
                // cannot tell them apart.
                if (string.IsNullOrEmpty(xml))
                {
                    return default(T);
                }

                var serializer = new XmlSerializer(typeof(T));
                using (var stringReader = new StringReader(xml))
                using (var reader = XmlReader.Create(stringReader))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch
            {
                return default(T);
            }
        }
    }
}
