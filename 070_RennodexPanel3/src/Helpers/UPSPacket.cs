/*
 * Decodes a UPS byte packet, reading byte 4 as either power state or charge, depending on packet
 * length.
 */
namespace Rennodex.Panel3.Helpers
{
    class UPSPacket
    {

        public void Deserialize(byte[] source)
        {
            // A packet of 25 or more bytes sets only IsPowerOn; a shorter one sets only
            // Percentage. Either way, fewer than five bytes throws.
            if (source.Length > 24)
            {
                IsPowerOn = (source[4] > 0);
            }
            else
            {
                Percentage = source[4];
            }
        }

        public int Percentage { get; set; }
        public bool IsPowerOn { get; set; }
        public bool IsBatteryPresent { get; set; }
    }
}
