/*
 * Converts objects to and from XML text with XmlSerializer. Serialize is an extension on any
 * value. Deserialize does not pass parsing failures on; it hands back a freshly created default
 * instance instead.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Rennodex.GCEmulator.Communication.Helpers
{
    /// <summary>
    /// Сериализатор.
    /// </summary>
    public static class CommunicationSerializer
    {
        /// <summary>
        /// Сериализовать объкт.
        /// </summary>
        /// <typeparam name="T">Тип сериализуемого объекта.</typeparam>
        /// <param name="server">Сериализуемый объект.</param>
        /// <returns>строка.</returns>
        public static string Serialize<T>(this T server)
        {                        
            XmlSerializer formatter = new XmlSerializer(typeof(T));
            StringBuilder sb = new StringBuilder();
            // The XML is written through a StringWriter, whose encoding is UTF-16, so the XML
            // declaration names utf-16 even though the result is an ordinary .NET string.
            using (TextWriter writer = new StringWriter(sb))
            {
                formatter.Serialize(writer, server);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Десериализует объект.
        /// </summary>
        /// <typeparam name="T">Тип сериализуемого объекта.</typeparam>
        /// <param name="source">Данные для десериализации.</param>
        /// <returns>Новый объект.</returns>
        public static T Deserialize<T>(string source)
        {
            try
            {
                XmlSerializer formatter = new XmlSerializer(typeof(T));
                using (TextReader reader = new StringReader(source))
                {
                    return (T)formatter.Deserialize(reader);
                }
            }
            catch
            {
                // Any failure ends here, including a null or malformed source. This fallback needs
                // a public parameterless constructor on T; otherwise this line itself throws.
                return (T)Activator.CreateInstance(typeof(T));
            }
        }
    }
}
