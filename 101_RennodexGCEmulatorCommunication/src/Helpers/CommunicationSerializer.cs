/*
 * Converts an object to an XML string with XmlSerializer and back, and turns any failure to read
 * the XML into a freshly created default instance instead of an exception.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Rennodex.GCEmulator.Communication.Helpers
{
    public static class CommunicationSerializer
    {
        public static string Serialize<T>(this T server)
        {
            var serializer = new XmlSerializer(typeof(T));
            var sb = new StringBuilder();
            using (TextWriter writer = new StringWriter(sb))
            {
                serializer.Serialize(writer, server);
            }
            return sb.ToString();
        }

        public static T Deserialize<T>(string source)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (TextReader reader = new StringReader(source))
                using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    return (T)serializer.Deserialize(xmlReader);
                }
            }
            catch
            {

                // Any parse or type error ends here. The result is a new instance, which needs a
                // public parameterless constructor, so callers cannot tell bad input from an empty
                // object.
                return (T)Activator.CreateInstance(typeof(T));
            }
        }
    }
}
