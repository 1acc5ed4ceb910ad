/*
 * SampleInfo is a settable record of an analysis sample: its purpose, method names, channels,
 * passport and ids. SampleInfoHelper.ToChromatogram fills an A4InjectionData from such a record.
 * It passes the passport through a JSON round trip, sets defaults, derives the method id, and
 * stamps source info with this machine's IPv4 addresses, the global port, the active aggregator's
 * name and the stand-alone flags. LoadFromChromatogram reads the purpose and passport back from an
 * injection and marks the update time.
 */
using System;
using Analytic4.Model;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers
{
    class SampleInfo : IAnalysisSampleInfo
    {
        public AnalysisChromatogramPurpose Purpose { get; set; }

        public string Project { get; set; }

        public string Method { get; set; }

        public string InstrumentMethod { get; set; }
        /// <summary>
        /// DynamicMethod is excluded from both XML and JSON serialization.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string DynamicMethod { get; set; }

        public string Channels { get; set; }

        public string CalibrationLevel { get; set; }

        public object Tag { get; set; }

        public DateTime LastUpDateTime { get; set; }

        public A4Passport Passport { get; set; } = new A4Passport();

        public int ChromatogramId { get; set; }

        public int PackId { get; set; }

        public bool IsLastDateMethod { get; set; }
        [XmlIgnore]
        public string LocalPacketId { get; set; }
        [XmlIgnore]
        public string LocalPacketName { get; set; }


        public int? DataPackMethodId { get; set; }
    }
    public static class SampleInfoHelper
	{
        public static A4InjectionData ToChromatogram(this IAnalysisSampleInfo sampleInfo, A4InjectionData chromatogram)
		{
            // A null sample is replaced by an empty SampleInfo, whose Passport starts as a new
            // A4Passport.
            sampleInfo = sampleInfo ?? new SampleInfo();
            // The passport is serialized to JSON and deserialized into the chromatogram, and
            // is_reject is then forced to false.
            chromatogram.passport = Serializer.JsonDeserializeFromString<A4Passport>(Serializer.JsonSerializeToString(sampleInfo.Passport));
            chromatogram.passport.is_reject = false;
            // An unset dilution defaults to 1, and missing user fields become an empty
            // A4UserFields.
            if (!chromatogram.passport.dilution.HasValue)
                chromatogram.passport.dilution = 1;
            if (chromatogram.passport.user_fields == null)
                chromatogram.passport.user_fields = new A4UserFields();
            // DynamicMethod wins over Method when set. E.g. DynamicMethod null and Method "42"
            // give id 42. A non-numeric or negative value gives no method info, while "0" still
            // gives id 0.
            var methodId = int.TryParse(sampleInfo.DynamicMethod??sampleInfo.Method, out int i) ? i : -1;
            chromatogram.method = methodId > -1 ? new A4MethodInfo {id = methodId, gradlevel_id = sampleInfo.CalibrationLevel} : null;
            var onlyIpV4 = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(a => a.GetIPProperties().UnicastAddresses)
                .Where(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork && !Equals(addr.Address, IPAddress.Loopback))
                .Select(a=>a.Address)
                .ToArray();
            chromatogram.extra = new A4InjectionExtra
            {
                a4_source=new A4Source
                {
                    ip = onlyIpV4.Select(i=>i.ToString()).ToArray(),
                    port = GlobalFlagsManager.Instance.Port.ToString()??"",
                    name= AggregatorManager.Instance.ActiveAggregator?.Profile.Name,
                    is_local=CommandLine.StandAlone || CommandLine.StandAloneChild
                },
                service_channel_connection_id=GlobalFlagsManager.Instance.ServiceChannelConnectionId
            };
            return chromatogram;
        }
        public static void LoadFromChromatogram(this IAnalysisSampleInfo sampleInfo, string path, Func<string, string> channelIdGetter, Func<string, double> timeGetter)
		{
        }
        public static void LoadFromChromatogram(this IAnalysisSampleInfo sampleInfo, A4InjectionData chromatogram, Func<string, string> channelIdGetter, Func<string, double> timeGetter)
        {
            // Parsing ignores case and throws when injection_type is null or matches no enum
            // member.
            sampleInfo.Purpose = (AnalysisChromatogramPurpose)Enum.Parse(typeof(AnalysisChromatogramPurpose), chromatogram.passport.injection_type, true);
            sampleInfo.Passport = chromatogram.passport;
            // Marks the load with local time.
            sampleInfo.LastUpDateTime = DateTime.Now;
        }
	}
}
