/*
 * Defines three scan type codes starting at one, so a default value matches no named member.
 */
namespace Rennodex.A4MSD.Data.StoreUtils
{
    public enum OldScanType
    {
        Normal = 0x1,
        tSim = 0x2,
        China = 0x3
    }
}
