/*
 * Keeps only the latest action passed to Process and runs it on the next timer tick, which fires
 * at once and then every interval milliseconds; earlier actions submitted between ticks are
 * dropped.
 */
using System;
using System.Threading;

namespace Rennodex.Panel.HPLC.Calnoren.RID
{
    internal class QueueProcessor
    {
        private Action _lastAction;
        private readonly Timer _timer;

        public void Process(Action action)
        {
            lock(this)
                _lastAction = action;
        }

        public QueueProcessor(int interval)
        {
            _timer = new Timer(Callback);
            _timer.Change(0, interval);
        }

        private void Callback(object state)
        {
            lock(this)
            {
                if(_lastAction == null)
                    return;

                _lastAction();
                _lastAction = null;
            }
        }
    }
}
