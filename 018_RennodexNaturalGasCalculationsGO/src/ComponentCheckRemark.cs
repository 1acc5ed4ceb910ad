/*
 * Codes for component check outcomes, numbered explicitly from 0 to 8, so adding a member never
 * renumbers the existing ones.
 */
namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public enum ComponentCheckRemark
    {
        CountMeasureLess6 = 0,
        DefinesMoreThanOneUndefines = 1,
        ConcentrationAboveNormTable1 = 2,
        UndefinesIsAboveNorm = 3,
        FunctionIsDifferent = 4,
        FunctionIsFail = 5,
        UndefinesIsNotSet = 6,
        RazmahIsAboveNorm = 7,
        ControlParameterIsDifferent = 8,
    }
}
