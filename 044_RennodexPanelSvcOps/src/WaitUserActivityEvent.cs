/*
 * Waits for something outside Work to clear IsWaiting: DoWork sets it to true, and Work keeps
 * polling until it is false again or the operation is cancelled.
 */
namespace Rennodex.Panel.SvcOps
{
    public class WaitUserActivityEvent : ServiceOperationEvent
    {
        private bool _isWaiting;

        public bool IsWaiting
        {
            get
            {
                return _isWaiting;
            }
            set
            {
                // SetProperty notifies on change, so observers can see when the wait starts and
                // ends.
                SetProperty(ref _isWaiting, value);
            }
        }

        public override string Description
        {
            get
            {
                return "WaitUserActivityEvent_Description";
            }
        }

        protected override void DoWork()
        {
            IsWaiting = true;
        }

        protected override bool IsFinished()
        {
            return !IsWaiting;
        }

        public override ServiceOperationEvent CreateInstance()
        {
            return new WaitUserActivityEvent();
        }
    }
}
