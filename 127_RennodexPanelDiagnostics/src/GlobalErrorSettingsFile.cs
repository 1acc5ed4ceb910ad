/*
 * XML shape of an exported global-error configuration: the channel, the analytic parameters and
 * the diagnostic parameters. Derived parameter types are handled through the XmlInclude list on
 * DiagnosticParam.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Diagnostics
{
    [XmlRoot(RootName)]
    public class GlobalErrorSettingsFile
    {
        public const string RootName = "GlobalErrorSettings";

        public int Channel { get; set; }

        public AnalyticDiagnosticParam[] AnalyticParams { get; set; }

        public List<DiagnosticParam> Params { get; set; } = new List<DiagnosticParam>();

        public string Serialize()
        {
            var utf8NoBom = new UTF8Encoding(false);
            // The writer is disposed before the stream is read, so its buffered output is flushed.
            // The bytes are then decoded with the same BOM-less UTF-8 encoding used for writing.
            using (var memoryStream = new System.IO.MemoryStream())
            {
                using (var xmlWriter = XmlWriter.Create(
                    memoryStream,
                    new XmlWriterSettings { Encoding = utf8NoBom, Indent = true }))
                {
                    XmlSerializerCache
                        .GetSerializer(typeof(GlobalErrorSettingsFile))
                        .Serialize(xmlWriter, this);
                }
                return utf8NoBom.GetString(memoryStream.ToArray());
            }
        }

        public static GlobalErrorSettingsFile Deserialize(string xml) =>
            Serializer.DeserializeFromString<GlobalErrorSettingsFile>(xml);
    }
}
