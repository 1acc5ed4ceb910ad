/*
 * Read-only point with double-precision X and Y coordinates.
 */
namespace Rennodex.Analytic31.CommonClasses
{
    public interface IPointD
    {
        double X { get; }
        double Y { get; }
    }
}
