/*
 * Supplies a sample volume as a double.
 */
namespace Rennodex.Panel.Common
{
    public interface ISampleVolumeProvider
    {
        double GetSampleVolume();
    }
}
