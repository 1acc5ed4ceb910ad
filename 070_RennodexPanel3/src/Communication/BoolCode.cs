/*
 * Named on/off flags: ionization modes, vacuum gauge, generator, rods polarity, cathode, dynode
 * and multiplier.
 */
namespace Rennodex.Panel3.Communication
{
    public enum BoolCode
    {
        ChemicalIonization,
        NegativeIonization,
        Cathode2,
        DeepVacuumGaugeOn,
        GeneratorOn,
        RodsNegative,
        CathodeOn,
        DynodeOn,
        MultiplierOn,
    }
}
