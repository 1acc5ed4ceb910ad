/*
 * UVD 9020 signal output source: A, B, A+B, A−B or B−A.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum SigOutChannel {
        A = 0,
        B = 1,
        APlusB = 2,
        AMinusB = 3,
        BMinusA = 4
    }
}
