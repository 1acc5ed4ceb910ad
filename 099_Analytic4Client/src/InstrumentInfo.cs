/*
 * Describes an instrument and its current run state, parsed from XML with XmlSerializer.
 * FromString returns a default instance, with null strings, zero numbers and false flags, when the
 * source is null or empty. It does the same when deserialization throws.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Analytic4.Client
{
    [Serializable]
    public class InstrumentInfo
    {
        public string PluginId { get; set; }

        public string Model { get; set; }

        public string FirmwareVersion { get; set; }

        public string SerialNumber { get; set; }

        public int StartChannel { get; set; }

        public bool IsSchedulerActive { get; set; }

        public int AnalysesCount { get; set; }

        public int CurrentAnalysisNumber { get; set; }
        public string VialNumber { get; set; }

        public int VialSampleNumber { get; set; }
        public string SequenceFileName { get; set; }
        public string PeripheryName { get; set; }

        public string ColumnName { get; set; }

        public static InstrumentInfo FromString(string source)
        {
            try
            {
                if (string.IsNullOrEmpty(source))
                    return new InstrumentInfo();

                using (var s = new StringReader(source))
                {
                    var x = new XmlSerializer(typeof(InstrumentInfo));
                    return (InstrumentInfo)x.Deserialize(s);
                }
            }
            catch
            {
                // Any exception, such as malformed XML or an unexpected root element, is swallowed
                // and replaced by an empty instance, so the caller cannot tell bad input from
                // missing input.
                return new InstrumentInfo();
            }
        }
    }
}
