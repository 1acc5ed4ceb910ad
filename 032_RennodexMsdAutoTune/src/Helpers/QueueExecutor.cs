using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Rennodex.Msd.Communication.Helpers;

namespace Rennodex.Msd.AutoTune.Helpers
{
    /// <summary>
    /// Runs a queue of items one after another on a worker thread, reporting each item's phases through
    /// OnProgress; the whole queue reports with index int.MinValue when it begins and int.MaxValue when it ends.
    /// </summary>
    public abstract class QueueExecutor<TState> : NotifyPropertyChanged
    {
        private bool _isRunning;
        private CancellationTokenSource _cancellation;

        public virtual bool IsRunning
        {
            get { return _isRunning; }
            protected set { SetProperty(ref _isRunning, value); }
        }

        /// <summary>
        /// A failed item does not stop the queue.
        /// </summary>
        public bool IsSkipErrors { get; set; }

        /// <summary>
        /// The queue starts again from its first item until it fails or is cancelled.
        /// </summary>
        public bool IsRunInfinite { get; set; }

        public event Action<TState, IQueueItem<TState>, int, QueueItemPhase> OnProgress;

        protected virtual bool BeforeRun(TState state, Action checkCancellation)
        {
            return true;
        }

        protected virtual bool AfterRun(TState state, Action checkCancellation)
        {
            return true;
        }

        private void Progress(TState state, IQueueItem<TState> item, int index, QueueItemPhase phase)
        {
            OnProgress?.Invoke(state, item, index, phase);
        }

        public void Cancel()
        {
            _cancellation?.Cancel();
        }

        /// <summary>
        /// Starts the queue unless one is running (then false). Null items are skipped. completed gets the
        /// exceptions the run threw, or null.
        /// </summary>
        public bool RunAsync(IList<IQueueItem<TState>> items, TState state, Action<TState, IEnumerable<Exception>> completed)
        {
            lock (this)
            {
                if (IsRunning) return false;
                IsRunning = true;
                _cancellation = new CancellationTokenSource();
            }
            var token = _cancellation.Token;
            Action checkCancellation = () => token.ThrowIfCancellationRequested();
            Task.Factory.StartNew(() =>
            {
                List<Exception> exceptions = null;
                var phase = QueueItemPhase.Successful;
                Progress(state, null, int.MinValue, QueueItemPhase.Begin);
                try
                {
                    var isFailed = !BeforeRun(state, checkCancellation);
                    while (!isFailed)
                    {
                        for (var i = 0; i < items.Count && !isFailed; i++)
                        {
                            var item = items[i];
                            if (item == null) continue;
                            checkCancellation();
                            Progress(state, item, i, QueueItemPhase.Begin);
                            var isDone = item.Run(state, checkCancellation);
                            Progress(state, item, i, isDone ? QueueItemPhase.Done : QueueItemPhase.Error);
                            isFailed = !isDone && !IsSkipErrors;
                        }
                        if (!IsRunInfinite) break;
                    }
                    isFailed |= !AfterRun(state, checkCancellation);
                    phase = isFailed ? QueueItemPhase.Fail : QueueItemPhase.Successful;
                }
                catch (OperationCanceledException)
                {
                    phase = QueueItemPhase.Cancel;
                }
                catch (Exception ex)
                {
                    exceptions = new List<Exception> { ex };
                    phase = QueueItemPhase.Fail;
                }
                finally
                {
                    IsRunning = false;
                }
                Progress(state, null, int.MaxValue, phase);
                completed?.Invoke(state, exceptions);
            }, TaskCreationOptions.LongRunning);
            return true;
        }
    }
}
