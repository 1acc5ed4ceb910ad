namespace Rennodex.Msd.AutoTune.Helpers
{
    /// <summary>
    /// Lifecycle stage of a queue item.
    /// </summary>
    public enum QueueItemPhase
    {
        Starting,
        Completed,
        Faulted,
    }
}
