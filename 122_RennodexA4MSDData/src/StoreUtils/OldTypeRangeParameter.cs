/*
 * Defines seven codes for how a range parameter is given: ignored, or single, range or list, each
 * with a Double variant.
 */
namespace Rennodex.A4MSD.Data.StoreUtils
{
    public enum OldTypeRangeParameter
    {
        Ignore = 0x0,
        SingleValue = 0x1,
        RangeValue = 0x2,
        ListValue = 0x3,
        SingleDoubleValue = 0x4,
        RangeDoubleValue = 0x5,
        ListDoubleValue = 0x6
    }
}
