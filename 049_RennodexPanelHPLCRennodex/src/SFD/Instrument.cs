/*
 * Declares an internal type with no members in the SFD namespace.
 */
namespace Rennodex.Panel.HPLC.Rennodex.SFD
{
    internal class Instrument
    {
    }
}
