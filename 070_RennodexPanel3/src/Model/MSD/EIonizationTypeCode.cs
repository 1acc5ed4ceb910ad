/*
 * Ionization type; each member's value is a letter, 'C' or 'E'.
 */
namespace Rennodex.Panel3.Model.MSD
{
    public enum EIonizationTypeCode
    {
        Chemical = 'C',
        Electron = 'E',
    }
}
