/*
 * Traffic direction; the ordinal indexes each device's diagnostic writer pair.
 */
namespace Rennodex.VirtualChromatograph.Helpers
{
    internal enum DiagnosticType
    {
        Rx,
        Tx
    }
}
