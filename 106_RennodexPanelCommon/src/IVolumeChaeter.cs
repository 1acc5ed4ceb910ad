/*
 * Sets a volume given as a double.
 */
namespace Rennodex.Panel.Common
{
    public interface IVolumeChaeter
    {
        void SetVolume(double volume);
    }
}
