/*
 * Remark codes for the grading calculation. Values are set explicitly, and gaps are left in the
 * numbering.
 */
namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public enum Gost53367GradRemarks
    {
        // ReSharper disable InconsistentNaming
        UndefinesMoreThanOne = 1,
        ConcentrationAboveNormal = 2,
        UndefinesAboveNormal = 3,
        UndefinesNotSet = 4,
        /// <summary>
        /// Codes from 10 upward form a second group, placed apart from the first four.
        /// </summary>
        DefinesMoreThanOneConcentration = 10,
        CountGradPointsLess3 = 11,
        ContGradPointsMore3 = 12,
        CountGradLevelLess2 = 13,
        CountGradLevelMore2 = 14,
        CountGradPointsInLevelNot3 = 15,
        CountGradPointsInLevelLess3 = 16,
        UndefinesIsAbsurd = 17,
        RazmahIsAboveNorm = 18,
        AnalyticKoeffIsFail = 19,
        SubRootValueLess0InConcentration15 = 20
        // ReSharper restore InconsistentNaming
    }
}
