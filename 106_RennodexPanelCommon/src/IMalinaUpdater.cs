/*
 * Reports IsMalinaExists and updates the GC and MSD touch units.
 */
namespace Rennodex.Panel.Common
{
    public interface IMalinaUpdater
    {
        bool IsMalinaExists { get; }
        void UpdateGcTouch();
        void UpdateMsdTouch();
    }
}
