/*
 * Waits TimeToWait minutes, measured by a stopwatch restarted in DoWork, or until Interrupt is
 * called. Each poll stores the minutes remaining in CurrentTime.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Rennodex.Panel.SvcOps
{
    [Serializable]
    public class TimeWaitEvent : ServiceOperationEvent, IInterruptibleEvent
    {
        private readonly Stopwatch _stopWatch = new Stopwatch();
        private bool _isInterrupted;
        private double _timeToWait;
        /// <summary>
        /// Starts as NaN, before any poll has run.
        /// </summary>
        private double _currentTime = Double.NaN;

        public override string Description
        {
            get
            {
                return "TimeWaitEvent_Description";
            }
        }

        protected override void DoWork()
        {
            _isInterrupted = false;
            // Resetting before Start makes each run count from zero.
            _stopWatch.Reset();
            _stopWatch.Start();
        }

        protected override bool IsFinished()
        {
            // With TimeToWait 2, after 1.5 minutes 0.5 remains. After 2.1 minutes the setter turns
            // -0.1 into NaN, and NaN counts as finished, as does a NaN TimeToWait.
            CurrentTime = TimeToWait - _stopWatch.Elapsed.TotalMinutes;
            return _isInterrupted || CurrentTime <= 0 || Double.IsNaN(CurrentTime);
        }

        public override ServiceOperationEvent CreateInstance()
        {
            return new TimeWaitEvent();
        }

        [XmlIgnore]
        public double CurrentTime
        {
            get
            {
                return _currentTime;
            }
            set
            {
                // A negative remainder is stored as NaN rather than below zero; exactly zero is
                // kept.
                if (value < 0)
                {
                    value = Double.NaN;
                }

                SetProperty(ref _currentTime, value);
            }
        }

        public double TimeToWait
        {
            get
            {
                return _timeToWait;
            }
            set
            {
                SetProperty(ref _timeToWait, value);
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
