/*
 * Wraps one log file path and loads its plan only on first access. It can also copy a freshly read
 * plan into an existing one, so views bound to it update in place.
 */
using System;
using System.IO;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Log
{
    public class SchedulerLog : NotifyPropertyChanged
    {
        private readonly string _path;
        private Plan _plan;
        private SchedulerLogPlace _logPlace;

        public SchedulerLog(string path)
        {
            _path = path;
        }

        public string Path => _path;

        public string Name => !string.IsNullOrEmpty(Path) ? System.IO.Path.GetFileNameWithoutExtension(Path) : null;

        /// <summary>
        /// A failed load leaves the field null, so the next access tries the file again.
        /// </summary>
        public Plan Plan => _plan ?? (_plan = Plan.Load(Path));

        public SchedulerLogPlace LogPlace
        {
            get { return _logPlace; }
            internal set { SetProperty(ref _logPlace, value); }
        }

        /// <summary>
        /// Pads the target with empty sequences, or drops its first ones, until the counts match,
        /// then copies each sequence by index. With 2 source and 4 target sequences, target
        /// sequences 0 and 1 are dropped and the remaining two are overwritten.
        /// </summary>
        public void CopyTo(SchedulerLog target)
        {
            if (this.Plan == null || target.Plan == null)
            {
                return;
            }
            while (target.Plan.Sequences.Count < this.Plan.Sequences.Count)
            {
                target.Plan.Sequences.Add(new Sequence());
            }
            while (target.Plan.Sequences.Count > this.Plan.Sequences.Count)
            {
                target.Plan.Sequences.RemoveAt(0);
            }
            for (int i = 0; i < this.Plan.Sequences.Count; i++)
            {
                this.Plan.Sequences[i].CopyTo(target.Plan.Sequences[i]);
            }
        }
    }
}
