/*
 * Reagent gas for a method's Ci setting: none, methane, isobutane or CO2.
 */
namespace Rennodex.Panel3.Model.MSD
{
    public enum EMethodCiGas
    {
        None,
        Methane,
        Isobutane,
        Co2,
    }
}
