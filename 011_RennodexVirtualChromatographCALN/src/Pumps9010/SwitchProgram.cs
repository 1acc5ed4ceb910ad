/*
 * Runs a switching timetable on a thread-pool thread. The switch flips at each distinct program
 * time, taken in ascending order, once SetStageTime reports that many minutes, and it returns to
 * its starting position after Stop.
 */
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Pumps9010
{
    class SwitchProgram
    {
        private bool _isActual;
        private double _stageTime;

        public void Start(bool initialPosition, float[] program, System.Action<bool> switchAction)
        {
            _isActual = true;
            ThreadPool.QueueUserWorkItem(s => Work(initialPosition, program, switchAction));
        }

        private void Work(bool initialPosition, float[] program, System.Action<bool> switchAction)
        {
            // An empty program returns before the try, so switchAction is never called.
            if (program.Length == 0) return;
            var oldState = initialPosition;
            try
            {

                if(!_isActual) return;

                // The reset here discards any SetStageTime call made before this work item starts.
                _stageTime = 0;

                // With initial false and program {2, 1, 2}, the times are 1 and 2: the switch goes
                // true at minute 1 and false at minute 2.
                foreach (var minute in program.Distinct().OrderBy(t => t))
                {
                    if (!_isActual) return;

                    var tmpTime = minute;
                    if (!WaitHelper.Wait(() => _stageTime >= tmpTime, 100, () => !_isActual)) return;

                    switchAction.Invoke(!oldState);

                    oldState = !oldState;
                }

                WaitHelper.Wait(() => !_isActual, 1000, () => !_isActual);
            }
            finally
            {
                // Runs on every exit after the empty check, including Stop and a failed wait.
                switchAction.Invoke(initialPosition);
            }
        }

        public void Stop()
        {
            _isActual = false;
        }

        public void SetStageTime(double minutes)
        {
            _stageTime = minutes;
        }
    }
}
