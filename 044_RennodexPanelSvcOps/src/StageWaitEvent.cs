/*
 * Waits until the engine's first start channel reaches the chosen Stage, or until Interrupt is
 * called; Work polls IsFinished until either holds.
 */
using System;
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.SvcOps
{
    [Serializable]
    public class StageWaitEvent : ServiceOperationEvent, IInterruptibleEvent
    {
        private bool _isInterrupted;
        private InstrumentStage _stage;

        public override string Description
        {
            get
            {
                return "StageWaitEvent_Description";
            }
        }

        protected override void DoWork()
        {
            // Clearing the flag here means an Interrupt left from an earlier run, or called before
            // this run starts, does not end the new wait.
            _isInterrupted = false;
        }

        protected override bool IsFinished()
        {
            // Only StartChannels[0] is checked.
            return _isInterrupted || Aggregator.Engine.StartChannels[0].Stage == Stage;
        }

        public override ServiceOperationEvent CreateInstance()
        {
            return new StageWaitEvent();
        }

        public InstrumentStage Stage
        {
            get
            {
                return _stage;
            }

            set
            {
                SetProperty(ref _stage, value);
            }
        }

        #region IInterruptibleEvent members

        public void Interrupt()
        {
            _isInterrupted = true;
        }

        #endregion
    }
}
