/*
 * Declares an internal type named Packets with no members.
 */
namespace Rennodex.Panel.HPLC.Rennodex.SFD
{
    internal class Packets
    {
    }
}
