using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Предоставляет методы для сериализации и десериализации значений в строки XML.
    /// </summary>
    public static class StringSerializer
    {
        /// <summary>
        /// Сериализует значение в строку XML.
        /// </summary>
        /// <typeparam name="T">Тип сериализуемого значения.</typeparam>
        /// <param name="value">Сериализуемое значение.</param>
        /// <returns>Строка XML, представляющая сериализованное значение.</returns>
        public static string Serialize<T>(this T value) where T : struct
        {
            var xmlSerializer = new XmlSerializer(typeof(T));

            using (var stringWriter = new StringWriter())
            {
                // The writer is disposed before the text is read, so all buffered output is
                // flushed.
                using (var writer = XmlWriter.Create(stringWriter))
                {
                    xmlSerializer.Serialize(writer, value);
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Десериализует строку XML в значение типа <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">Тип десериализуемого значения.</typeparam>
        /// <param name="xml">Строка XML, представляющая сериализованное значение.</param>
        /// <returns>Десериализованное значение.</returns>
        public static T Deserialize<T>(this string xml) where T : struct
        {
            // An empty or null string returns default(T) without parsing; malformed XML still
            // throws.
            if (string.IsNullOrEmpty(xml)) return default;
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var stringReader = new StringReader(xml))
            {
                using (var reader = XmlReader.Create(stringReader))
                    return (T)xmlSerializer.Deserialize(reader);
            }
        }
    }
}
