/*
 * Remark codes 0 and 1, kept apart from the other remark enums.
 */
namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public enum LimitRemark
    {
        HaveNoDataToCalc = 0,
        NotTrueFucntion = 1
    }
}
