/*
 * Tells whether blowing is expected at startup for a start channel.
 */
namespace Rennodex.Panel.Common
{
    public interface IStartUpBlowingSupport
    {
        bool IsBlowingExpected(int startChannel);
    }
}
