/*
 * Plain data holders for a device record and a device state. String properties start empty rather
 * than null, while Device in the state holder stays null until set.
 */
namespace Rennodex.Panel3.Helpers
{
    public class Pm3DeviceProxy
    {
        public string DeviceId { get; set; } = "";
        public string Serial { get; set; } = "";
        public string Address { get; set; } = "";
        public string Mask { get; set; } = "";

        public bool IsPm3 { get; set; }
        public bool IsRaspberry { get; set; }
        public int Port { get; set; }

        public string UsbAddress { get; set; } = "";
        public string UsbMask { get; set; } = "";

        public string ReplyFrom { get; set; } = "";
    }

    public class Pm3DeviceStateProxy
    {
        public Pm3DeviceProxy Device { get; set; }
        public string Target { get; set; } = "";
        public string Reason { get; set; } = "";
    }
}
