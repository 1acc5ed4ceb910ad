/*
 * Single call that updates the touch screen.
 */
namespace Rennodex.Panel.Common
{
    public interface ITouchScreenUpdater
    {
        void UpdateTouchScreen();
    }
    
}
