namespace Rennodex.Msd.AutoTune.Helpers
{
    /// <summary>
    /// Lifecycle stage of a queue item, and of the whole queue (reported with index int.MinValue at its start and
    /// int.MaxValue at its end). The other names stand for the same stages.
    /// </summary>
    public enum QueueItemPhase : sbyte
    {
        Starting,
        Completed,
        Faulted,
        Cancel,

        Begin = Starting,
        Done = Completed,
        Finished = Completed,
        Successful = Completed,
        Error = Faulted,
        Fail = Faulted,
    }
}
