/*
 * Builds the reply bytes for a UdpAnswerer callback. The reply is one framed packet holding two
 * config commands: a serial number derived from the first active network interface's MAC, and IP
 * settings for the address the callback receives. MacInt turns the same MAC into a number, with
 * fixed fallbacks when no MAC is found or the MAC cannot be parsed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Rennodex.GCEmulator.Communication;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Converter.Logger;
using Command = Rennodex.Panel.CommonPM3.Command;

namespace Rennodex.VirtualChromatograph.Helpers
{
    internal class LcDeviceFinder
    {
        private UdpAnswerer _finder;
        private static string _mac;
        private readonly CommandSerializer _commandSerializer = new CommandSerializer();
        private FrameProcessor _frameProcessor = new FrameProcessor();
        
        public LcDeviceFinder()
        {
            _finder = new UdpAnswerer(2011, GetUdpUnswer, "Hello, Mozg!");
        }
        
        /// <summary>
        /// Serializes the SerialNumber and IPAddr commands back to back into one stream and wraps
        /// the bytes in a single frame. On any error it logs and returns a one-byte array holding
        /// 0.
        /// </summary>
        private byte[] GetUdpUnswer(IPAddress ip)
        {
            try
            {
                var serialMessage = new Command
                {
                    Device =
                        new Device
                        {
                            Id = "LC",
                            Number = 1,
                        },
                    Param =
                        new Param
                        {
                            Id = "SerialNumber",
                            Type = ParamType.Config,
                        },
                    Data = new Data
                    {
                        Type = DataType.String,
                        Item = string.Format("LC-{0}", Mac),
                    }
                };

                var ipMessage = new Command
                {
                    Device =
                        new Device
                        {
                            Id = "LC",
                            Number = 1,
                        },
                    Param =
                        new Param
                        {
                            Id = "IPAddr",
                            Type = ParamType.Config,
                        },
                    Data = new Data
                    {
                        Type = DataType.String,
                        Items =
                            new System.Collections.Generic.List<object>
                            {
                                ip.ToString(),
                                "255.255.255.0",
                                ip.ToString(),
                                "255.255.255.0"
                            },
                    }
                };
                using (var mem = new MemoryStream())
                {
                    _commandSerializer.WriteCommand(serialMessage, mem);
                    _commandSerializer.WriteCommand(ipMessage, mem);
                    mem.Position = 0;
                    var arraySegment = _frameProcessor.CreatePacket(mem.ToArray());
                    // Copies the first Count bytes of the segment's backing array into a new
                    // array.
                    return arraySegment.Array.Take(arraySegment.Count).ToArray();
                }
            }
            catch (Exception exception)
            {
                EventsLogger.Error("Finder", exception, "{4C4B2B12-7CF9-4135-BAE4-A982AEE58835}");
                return new byte[1];
            }
        }

        /// <summary>
        /// Caches the first successful lookup in the static _mac, including "" when no interface is
        /// up, so later calls skip enumeration. An exception is logged and returns "" without
        /// caching anything.
        /// </summary>
        static string Mac
        {
            get
            {
                try
                {
                    return _mac ??
                       (_mac =
                           (NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(i => i.OperationalStatus == OperationalStatus.Up)
                               ?.GetPhysicalAddress().ToString()) ?? "");
                }
                catch (Exception exception)
                {
                    EventsLogger.Error("Finder", exception, "{E79B8A6E-A55A-4A7A-AF9A-EBF5B9CD9EA9}");
                    return "";
                }
            }
        }

        /// <summary>
        /// Drops the first four hex digits of the MAC and parses the rest as base 16. For example,
        /// 001A2B3C4D5E gives 2B3C4D5E, which is 725372254. An empty MAC yields 1234567890, and a
        /// parse failure is logged and yields 12345.
        /// </summary>
        public static int MacInt
        {
            get
            {
                try
                {
                    return string.IsNullOrEmpty(Mac)
                    ? 1234567890
                        : Convert.ToInt32(new string(Mac.Skip(4).ToArray()), 16);
                }
                catch (Exception exception)
                {
                    EventsLogger.Error("Finder", exception, "{685C3713-D486-410D-8E4E-91EFF1DACEBD}");
                    return 12345;
                }
            }
        }
    }
}
