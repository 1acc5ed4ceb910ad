/*
 * Concentration units; its one member is displayed through ConcentracionUnitTypeConverter.
 */
namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public enum ConcentracionUnit
    {
        Standart
    }
}
