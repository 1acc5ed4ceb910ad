/*
 * Data request command. ResetInjectionFlag maps to a one-byte payload of 0x55 or 0x00.
 */
namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class GetDetectorDataPacket : CommandPacket
    {
        private const byte ID = 0x48;

        public override byte Id => ID;

        public bool ResetInjectionFlag
        {
            get { return PayLoad != null && PayLoad.Length > 0 && PayLoad[0] == 0x55; }
            // Setting the flag replaces the payload, which makes MaxLength 5.
            set { PayLoad = new byte[] {(byte)(value ? 0x55 : 0x00)}; }
        }
    }
}
