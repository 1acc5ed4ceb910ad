/*
 * Converts pressure between kPa and mmHg using 760 mmHg = 101.325 kPa, so 101.325 kPa gives 760.
 */
namespace Analytic3Core.CheckupCalc.Helpers
{
    public static class UnitsConverter
    {
        public static double ToMmHgSt(double kPa)
        {
            return kPa * 760.0 / 101.325;
        }

        public static double TokPa(double mmRtSt)
        {
            return mmRtSt / 760 * 101.325;
        }
    }
}
