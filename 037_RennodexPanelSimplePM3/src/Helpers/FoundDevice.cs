/*
 * Describes one device found by an Ethernet search and converts it to ConnectionParameters with
 * PluginId "PM3". The device type decides which of its two addresses the result carries.
 */
using System;
using System.Net;
using Rennodex.Panel.Common;


namespace Rennodex.Panel.SimplePM3.Helpers
{
    class FoundDevice
    {
        public DeviceType DeviceType { get; set; }
        public string Serial { get; set; }
        public UInt32 Address { get; set; }
        public UInt32 MsdAddress { get; set; }
        public IPEndPoint LocalEndpoint { get; set; }

        public ConnectionParameters ToParameters()
        {
            var cp = new ConnectionParameters
            {
                ConnectionType = ConnectionType.Ethernet,
                Serial = Serial,
                LocalEndpoint = LocalEndpoint,
                PluginId = "PM3",
                DeviceType = DeviceType
            };
            // Mass devices connect through MsdAddress with IsMsdOn set and leave Address unset.
            // Every other type gets Address and no MsdAddress.
            if (DeviceType == DeviceType.Mass)
            {
                cp.MsdAddress = MsdAddress;
                cp.IsMsdOn = true;
            }
            else
            {
                cp.Address = Address;
            }
            return cp;
        }
    }
}
