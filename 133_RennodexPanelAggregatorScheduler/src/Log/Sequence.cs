/*
 * Groups the events of one run under a run label. It keeps each event's Sequence back-reference
 * pointing at the sequence whose collection currently holds it.
 */
using System.Collections.Specialized;
using System.Linq;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Log
{
    public class Sequence : NotifyPropertyChanged
    {
        public Sequence()
        {
            Events = new Events();
        }

        public string Run
        {
            get { return _run; }
            set { SetProperty(ref _run, value); }
        }

        private string _run;
        private Events _events;

        public Events Events
        {
            get { return _events; }
            // Moves the handler from the old collection to the new one, so back-references follow
            // only the collection in use.
            set
            {
                if (_events != null)
                {
                    _events.CollectionChanged -= EventsCollectionChanged;
                }
                SetProperty(ref _events, value);
                if (_events != null)
                {
                    _events.CollectionChanged += EventsCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Removed items are cleared before added items are set, so an event that is both removed
        /// and added in one change ends up pointing here.
        /// </summary>
        private void EventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<Event>())
                {
                    item.Sequence = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<Event>())
                {
                    item.Sequence = this;
                }
            }
        }

        /// <summary>
        /// Copies the run label, then pads the target's events or trims them from the front until
        /// the counts match, and copies each event by index. New events added to the target get the
        /// target as owner through its handler.
        /// </summary>
        public void CopyTo(Sequence target)
        {
            target.Run = Run;
            while (target.Events.Count < this.Events.Count)
            {
                target.Events.Add(new Event());
            }
            while (target.Events.Count > this.Events.Count)
            {
                target.Events.RemoveAt(0);
            }
            for (int i = 0; i < this.Events.Count; i++)
            {
                this.Events[i].CopyTo(target.Events[i]);
            }
        }
    }
}
