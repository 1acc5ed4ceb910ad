/*
 * Control parameter codes, running from None (0) to Many (4).
 */
namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public enum ControlParameter
    {
        None = 0,
        K = 1,
        Area = 2,
        Height = 3,
        Many = 4
    }
}
