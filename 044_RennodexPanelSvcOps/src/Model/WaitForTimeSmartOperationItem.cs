/*
 * Waits for WaitTime minutes, checking once a second and publishing the remaining minutes in
 * LeftTime. Continue lets the user end the wait early, which still counts as success. Interrupt,
 * called by the engine's Stop, ends the wait with Error so the run stops.
 */
using System.Diagnostics;
using Rennodex.Panel.Common;

namespace Rennodex.Panel.SvcOps.Model
{
    public class WaitForTimeSmartOperationItem : SmartOperationItem, IInterruptibleProcessingItem
    {
	    private bool _interrupted;
	    private bool _skipped;
	    private double _waitTime;
	    /// <summary>
	    /// NaN means no wait is in progress. Continue uses this to refuse when nothing is waiting.
	    /// </summary>
	    private double _leftTime = double.NaN;

	    public override string Id => "WaitForTimeSmartOperationItem";
	    public override string Name => "Ожидание";

	    public double WaitTime
		{
			get => _waitTime;
			set => SetProperty(ref _waitTime, value, WaitTimePropertyName);
		}

        [System.Xml.Serialization.XmlIgnore]
        public double LeftTime
		{
			get => _leftTime;
			set => SetProperty(ref _leftTime, value, LeftTimePropertyName);
		}

        protected override ProcessingResult DoWork()
        {
	        _interrupted = false;
			Volatile.Write(ref _skipped, false);
	        var stopwatch = new Stopwatch();
	        stopwatch.Start();
	        // Time is in minutes and checked after each one-second sleep, so the wait may end up
	        // to about a second late. A WaitTime of 0 or less skips the loop and succeeds at once.
	        while (stopwatch.Elapsed.TotalMinutes < WaitTime && !_interrupted && !Volatile.Read(ref _skipped))
	        {
		        Thread.Sleep(1000);
		        // Example: with WaitTime 2, after 30 seconds LeftTime is 1.5.
		        LeftTime = WaitTime - stopwatch.Elapsed.TotalMinutes;
	        }
			var skipped = Volatile.Read(ref _skipped);
			var elapsed = stopwatch.Elapsed.TotalMinutes;
	        LeftTime = double.NaN;
	        return _interrupted
		        ? new ProcessingResult(this, ProcessingStatus.Error, "Ожидание прервано")
		        : new ProcessingResult(this, ProcessingStatus.Succided, skipped
			        ? $"Ожидание прервано пользователем: прошло {elapsed:0.#} мин. из {WaitTime}"
			        : $"Ожидание {WaitTime}мин. прошло успешно");
        }

        public bool Continue()
        {
			// LeftTime is first set after the first one-second sleep, so a call during that first
			// second returns false and the wait goes on.
			if (double.IsNaN(LeftTime))
				return false;
			Volatile.Write(ref _skipped, true);
			return true;
        }

        public override SmartOperationItem CreateInstance()
        {
	        return new WaitForTimeSmartOperationItem();
        }

        public void Interrupt()
        {
			_interrupted = true;
        }

		public const string WaitTimePropertyName = "WaitTime";
        public const string LeftTimePropertyName = "LeftTime";
    }
}
