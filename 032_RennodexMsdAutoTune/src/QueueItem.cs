/*
 * Base class for one step in a queue: it has a display name, a user-switchable IsRunnable flag
 * that raises change notifications, and an IsExecuted mark. The queue calls the explicit interface
 * Run, which clears IsExecuted, runs the subclass step, and then sets the mark.
 */
using System;

namespace Rennodex.Msd.AutoTune
{
    public abstract class QueueItem : Communication.Helpers.NotifyPropertyChanged, Helpers.IQueueItem<QueueState>
    {
        #region Fields

        private bool _isRunnable = true;

        #endregion

        #region Properties

        public abstract string Name { get; }
        public bool IsRunnable
        {
            get { return _isRunnable; }
            set { SetProperty(ref _isRunnable, value); }
        }

        public bool IsExecuted { get; private set; }

        #endregion

        #region Overridable

        bool Helpers.IQueueItem<QueueState>.Run(QueueState state, Action checkCancellation)
        {
            IsExecuted = false;
            var result = Run(state, checkCancellation);
            // There is no finally here, so if the step throws, IsExecuted stays false. It becomes
            // true only after Run returns, whether the result was true or false.
            IsExecuted = true;

            return result;
        }

        protected abstract bool Run(QueueState state, Action checkCancellation);

        /// <summary>
        /// The measuring part of a tune step: scans and sets its Result, showing its progress on the page.
        /// </summary>
        protected virtual void Tune(QueueState state, Communication.Web.IEvent web)
        {
        }

        #endregion
    }
}
