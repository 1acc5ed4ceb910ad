/*
 * Two-value enum marking MSD data as Compressed or Raw.
 */
namespace Rennodex.Analytic31.CommonClasses
{
    public enum MSDDataType
    {
        Compressed,
        Raw
    }
}
