/*
 * Integer codes for range operations, with zero standing for None.
 */
namespace Rennodex.A4MSD.ChannelBuilder.RuleDefs
{
    public static class RangeOperations
    {
        public const int None = 0;
        public const int Add = 1;
        public const int Sub = 2;
    }
}
