/*
 * Plain data describing one command for a device parameter: client, device id and number,
 * parameter id, type, value and whether it was applied.
 */
using System;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    public class EmulatorCommand
    {

        public string Client { get; set; }

        public string DeviceId { get; set; }

        public int DeviceNumber { get; set; }

        public string ParamId { get; set; }

        public string Type { get; set; }

        public object Value { get; set; }

        public bool Applied { get; set; }

    }

}
