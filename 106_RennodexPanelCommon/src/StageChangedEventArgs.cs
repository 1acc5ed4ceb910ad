using System;
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Stage change of an instrument on one start channel.
    /// </summary>
    public class StageChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Start channel numbers by name.
        /// </summary>
        public enum StageNumber
        {
            Stage1 = 1
        }

        public StageChangedEventArgs(int startChannel, InstrumentStage oldStage, InstrumentStage newStage)
        {
            StartChannel = startChannel;
            OldStage = oldStage;
            NewStage = newStage;
        }

        public StageChangedEventArgs(StageNumber startChannel, InstrumentStage oldStage, InstrumentStage newStage)
            : this((int)startChannel, oldStage, newStage)
        {
        }

        public int StartChannel { get; }

        public InstrumentStage OldStage { get; }

        public InstrumentStage NewStage { get; }
    }

    /// <summary>
    /// Start or stop of a sequence on one start channel.
    /// </summary>
    public class InstrumentMultiStartEventArgs : EventArgs
    {
        public InstrumentMultiStartEventArgs(int startChannel)
        {
            StartChannel = startChannel;
        }

        public int StartChannel { get; }
    }
}
