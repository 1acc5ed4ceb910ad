/*
 * Runs AutoTune queues on a QueueState through one shared executor, using the generic base
 * executor. Before the items run, it logs the start, sends the method and measures noise, stores
 * that noise in the state, and sets the digital outputs. Afterwards it saves cathode and gas, and
 * logs the end even if that save throws. RunAsync and ScanAsync differ only in a flag that decides
 * whether IsScanning turns on while the queue runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Msd.AutoTune.Helpers;

namespace Rennodex.Msd.AutoTune
{
    public class QueueExecutor : QueueExecutor<QueueState>
    {
        #region Fields

        private static readonly Lazy<QueueExecutor> LazyQueueExecutor = new Lazy<QueueExecutor>();

        private bool _isScanning;
        /// <summary>
        /// Set by RunAsync or ScanAsync before the run starts, and read by the IsRunning setter.
        /// </summary>
        private bool _isScanningStarted;

        #endregion

        #region Properties

        public static QueueExecutor Instance => LazyQueueExecutor.Value;
        public bool IsScanning
        {
            get { return _isScanning; }
            protected set { SetProperty(ref _isScanning, value); }
        }

        public override bool IsRunning
        {
            protected set
            {
                // The base state is updated first. IsScanning then follows it: it turns on only
                // for runs started by ScanAsync, and turns off whenever running stops.
                base.IsRunning = value;

                if (value)
                {
                    if (_isScanningStarted)
                    {
                        IsScanning = true;
                    }
                }
                else
                {
                    IsScanning = false;
                }
            }
        }

        #endregion

        #region Overrides

        protected override bool BeforeRun(QueueState state, Action checkCancellation)
        {
			Log.Instance.Info("BEGIN TUNE");
            // If noise measurement fails, the run stops here before any digital outputs are set.
            if (!state.Msd.SendMethodAndCalcNoise(out var noise)) return false;
            state.Noise = noise;
            return state.Msd.Connection.SetDigital(Communication.Frames.DigitalState.VO_MagCurrent | Communication.Frames.DigitalState.FL_201 | Communication.Frames.DigitalState.FL_101);
        }

        protected override bool AfterRun(QueueState state, Action checkCancellation)
        {
			try
			{
				return state.Msd.SaveCathodeAndGas();
			}
			finally
			{
				Log.Instance.Info("END TUNE");
			}
        }

        #endregion

        private void RunAsyncInternal(IEnumerable<QueueItem> items, QueueState state)
        {
            var array = items.ToArray();
            // With more than one item, each item that is not runnable is replaced by null, and
            // null entries stay null. A single item is passed on as it is, so ScanAsync runs its
            // item even when IsRunnable is false.
            if (array.Length > 1)
            {
                for (var i = 0; i < array.Length; i++)
                {
                    var queueItem = array[i];
                    if (queueItem?.IsRunnable != false) continue;
                    array[i] = null!;
                }
            }

            // The completion callback only logs each exception, so failures are not passed on to
            // the caller.
            RunAsync(array, state, (s, exceptions) =>
            {
                if (exceptions != null)
                {
                    foreach (var exception in exceptions)
                    {
                        Log.Instance.Error(exception);
                    }
                }
            });
        }

        public void RunAsync(IEnumerable<QueueItem> items, QueueState state)
        {
            // Set before the run starts so that the IsRunning setter already sees the right value.
            _isScanningStarted = false;
            RunAsyncInternal(items, state);
        }

        public void ScanAsync(QueueItem item, QueueState state)
        {
            _isScanningStarted = true;
            RunAsyncInternal(new [] { item }, state);
        }
    }
}
