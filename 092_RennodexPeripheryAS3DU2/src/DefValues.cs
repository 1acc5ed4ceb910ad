/*
 * Holds the shared default Speed that each of the nine step constructors in this namespace
 * assigns.
 */
namespace Rennodex.Periphery.AS3DU2
{
    internal static class DefValues
    {
        public const int DefSpeed = 300;
    }
}
