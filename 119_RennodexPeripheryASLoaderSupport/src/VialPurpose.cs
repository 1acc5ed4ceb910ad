/*
 * Names the two vial roles; zero, the default, matches neither.
 */
namespace Rennodex.Periphery.ASLoaderSupportiveDevice
{
    public enum VialPurpose
    {
        Sample = 1,
        Standard = 2
    }
}
