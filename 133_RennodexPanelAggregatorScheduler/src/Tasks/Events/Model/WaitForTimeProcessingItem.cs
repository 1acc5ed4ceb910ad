/*
 * Waits for WaitTime minutes, polling once a second, and publishes the minutes still left in
 * LeftTime while it runs. Interrupt ends the wait early with an Error result.
 */
using System.Diagnostics;
using System.Threading;
using System.Xml.Serialization;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
    public class WaitForTimeProcessingItem : ProcessingItem, IInterruptibleProcessingItem
    {
        private bool _interrupted;

        public override string Id => "WaitForTimeProcessingItem";
        public override string Name => "WaitForTimeProcessingItem";

        public const string WaitTimePropertyName = "WaitTime";
        private double _waitTime;

        [XmlAttribute]
        public double WaitTime
        {
            get { return _waitTime; }
            set { SetProperty(ref _waitTime, value); }
        }

        /// <summary>
        /// NaN means no wait is running. DoWork sets it back to NaN when it ends, whether it
        /// finished or was interrupted.
        /// </summary>
        private double _leftTime = double.NaN;

        public const string LeftTimePropertyName = "LeftTime";
        [XmlIgnore]
        public double LeftTime
        {
            get { return _leftTime; }
            set { SetProperty(ref _leftTime, value); }
        }



        protected override ProcessingResult DoWork()
        {
            _interrupted = false;
            var s = new Stopwatch();
            s.Start();
            // Interrupt is noticed at the next one-second check, so stopping can lag by up to a
            // second. A WaitTime of zero or less skips the loop and succeeds at once.
            while (s.Elapsed.TotalMinutes < WaitTime && !_interrupted)
            {
                Thread.Sleep(1000);
                // Example: with WaitTime 2, after 30 seconds this leaves 1.5 minutes.
                LeftTime = (WaitTime - s.Elapsed.TotalMinutes);
            }

            LeftTime = double.NaN;
            if (_interrupted)
            {
                return new ProcessingResult(this, ProcessingStatus.Error, "Ожидание прервано");
            }

            return new ProcessingResult(this, ProcessingStatus.Succided, $"Ожидание {WaitTime}мин. прошло успешно");

        }

        public override ProcessingItem CreateInstance()
        {
            return new WaitForTimeProcessingItem();
        }

        public void Interrupt()
        {
            _interrupted = true;
        }
    }
}
