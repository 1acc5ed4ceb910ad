/*
 * Numeric minimum and maximum bounds, both stored as doubles.
 */
namespace Rennodex.Panel.ProxyModel
{
    public class RangeProxy
    {
        public double Min { get; set; }

        public double Max { get; set; }
    }
}
