/*
 * Defines three combine kinds, valued 0 to 2 by declaration order.
 */
namespace Rennodex.Analytic3
{
    public enum TypeCombine{
        ProcessBySample,
        Method,
        Standart,
    }
}
