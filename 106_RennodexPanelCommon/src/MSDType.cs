/*
 * MSD models with explicit numbers 0 to 18. Undefined has the same value as Unknown, which is also
 * what default(MSDType) gives.
 */
namespace Rennodex.Panel.Common
{
    public enum MSDType
    {
        Unknown = 0,
        SingleGC = 1,
        SingleLC = 2,
        TripleGC = 3,
        TripleLC = 4,
        Rennodex = 5,
        Malina = 6,
        Prototype = 7,
        Q3Condor = 8,
        Q3Aster = 9,
        Q1qplus = 10,
        Q1rplus = 11,
        TofLowMass = 12,
        TofHighMass = 13,
        GC = 14,
        GC_TSIM = 15,
        GC_Q3 = 16,
        GC_Q3_EI = 17,
        GcMsdOneCatalyst = 18,
        Undefined = Unknown
    }
}
