/*
 * Declares a runnable queue step that receives a state and a cancellation check.
 */
using System;

namespace Rennodex.Msd.AutoTune.Helpers
{
    public interface IQueueItem<in TState>
    {
        bool Run(TState state, Action checkCancellation);
    }
}
