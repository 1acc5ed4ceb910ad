/*
 * States of a log player, from waiting through playing to finished.
 */
namespace Rennodex.GCEmulator.VirtualChromatograph
{
    public enum LogPlayerState
    {
        Waiting,
        Playing,
        Paused,
        Stopped,
        Finished
    }
}
