/*
 * Sets an integer super-ready value for a start channel.
 */
namespace Rennodex.Panel.Common
{
    public interface ISuperReadySupport
    {
        void SetSuperReady(int startChannel, int val);
    }
}
