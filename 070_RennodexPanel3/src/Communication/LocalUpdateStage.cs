/*
 * Stages of a local update, from up to date through downloading and installing to failure states.
 */
namespace Rennodex.Panel3.Communication
{
    public enum LocalUpdateStage
    {
        UpToDate,
        Postponed,
        WaitingProfiles,
        Queued,
        Downloading,
        Installing,
        DistributiveStale,
        Failed,
        InstallFailed,
    }
}
