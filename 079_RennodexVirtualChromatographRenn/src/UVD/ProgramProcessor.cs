/*
 * Replays a timed program against a stopwatch. Start resets the clock and arms the run from the
 * second item. The caller must then poll Check repeatedly, and each poll emits the next item once
 * its Time, in minutes, has passed. Stop emits the first item.
 */
#region

using System;
using System.Diagnostics;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    internal class ProgramProcessor
    {
        private readonly Stopwatch _stopWatch = new Stopwatch();
        private ProgramItem[] _program;
        private int _index;
        private bool _started = false;

        public ProgramProcessor()
        {
        }

        public void Start(ProgramItem[] program)
        {
            this._program = program;
            this._stopWatch.Restart();
            this._index = -1;
            this._started = false;
            // With fewer than two items nothing is armed and Check stays idle; a null program
            // throws here on Length.
            if (this._program.Length < 2)
            {
                return;
            }
            this._index = 1;
            this._started = true;
        }

        public void Stop()
        {
            this._started = false;
            if (this._program != null && this._program.Length != 0)
            {
                this.OnProgramItem?.Invoke(this._program[0]);
            }
        }

        internal void Check()
        {
            if (!this._started || this._program.Length <= this._index)
            {
                return;
            }
            // Only one item is emitted per call. With times 0, 1.5 and 3, a Check at 3.2 minutes
            // emits item 1, and the next call emits item 2.
            if (!(this._program[this._index].Time <= this._stopWatch.Elapsed.TotalMinutes))
            {
                return;
            }
            this.OnProgramItem?.Invoke(this._program[this._index]);
            this._index++;
        }

        public event Action<ProgramItem> OnProgramItem;
    }
}
