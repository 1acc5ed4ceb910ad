/*
 * Holds one vial's number, purpose and current position as mutable properties.
 */
namespace Rennodex.Periphery.ASLoaderSupportiveDevice
{
    public class LoadableVial
    {
        public int Number { get; set; }
        public VialPurpose VialPurpose {  get; set; }
        public int CurrentPosition { get; set; }
    }
}
