/*
 * Mutable struct that groups a concentration with two related double values.
 */
namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public struct CalcValues
    {
        public double Concentration;
        public double SConcentration;
        public double SUndefines;
    }
}
