/*
 * Roles this server can run in, from Super and Main to Player, including Unknown.
 */
namespace Rennodex.Panel3
{
    public enum ServerWorkMode
    {
        Super,
        Main,
        RaspberryMain,
        Slave,
        RaspberrySlave,
        Emulator,
        PowerMonitor,
        Unknown,
        Player,
    }
}
