/*
 * Codes scan resolution and scan type; MethodScan_Type fits in one byte.
 */
namespace Rennodex.Panel.MSD
{
    public enum MethodScanResolution
    {
        Unit = 0,
        Wide = 1,
        Widest = 2
    }

    public enum MethodScan_Type : byte
    {
        Usual = 0,
        TmrmPrimary = 1,
        TmrmSecondary = 2
    }
}
