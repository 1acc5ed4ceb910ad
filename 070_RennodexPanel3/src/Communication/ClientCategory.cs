/*
 * Client kinds; TunnelChannel.TunnelKey gives a session-based key only to Main.
 */
namespace Rennodex.Panel3.Communication
{
    public enum ClientCategory
    {
        Main,
        Slave,
        RaspberryMain,
        RaspberrySlave,
    }
}
