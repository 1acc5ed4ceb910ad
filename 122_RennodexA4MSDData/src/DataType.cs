/*
 * Holds the scan data type codes; MSTableUtils.LoadFromBinStream accepts only Float.
 */
namespace Rennodex.A4MSD.Data {
    public static class DataType {
        public const int Float = 0x01;
    }
}
