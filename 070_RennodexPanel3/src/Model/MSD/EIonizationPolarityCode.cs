/*
 * Ionization polarity; each member's value is its sign character, '+' or '-'.
 */
namespace Rennodex.Panel3.Model.MSD
{
    public enum EIonizationPolarityCode
    {
        Positive = '+',
        Negative = '-',
    }
}
