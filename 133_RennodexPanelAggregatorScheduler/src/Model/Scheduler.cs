/*
 * Serializable scheduler model that owns its event list, settings, calibrations and run-state
 * flags, and builds a SchedulerEngine bound to itself. The collection handler ties each event's
 * lifetime to its membership: added events get this scheduler as Parent, and removed ones are
 * detached and disposed. Settings, IsCycled and the runtime-only flags raise change notifications
 * through the inherited SetProperty. Calibrations does not.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Rennodex.Panel.Aggregator.Scheduler.Engines;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
    [Serializable]
    public class Scheduler: SchedulerElement
    {
        private readonly SchedulerEngine _engine;
        private readonly ObservableCollection<SchedulerEvent> _events = new ObservableCollection<SchedulerEvent>();
        private SchedulerSettings _settings;
        private bool _isCycled;
        private bool _isBusy;
        private bool _isPaused;
        private SchedulerEvent _currentEvent;
        private Calibrations _calibrations = new Calibrations();

        public Scheduler()
        {
            _settings = new SchedulerSettings();
            // The engine receives this instance after _settings is assigned, so settings are never
            // null when the engine is built.
            _engine = new SchedulerEngine(this);
            _events.CollectionChanged += EventsCollectionChanged;
        }

        private void EventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Move lists the same item in both OldItems and NewItems, so without this return a
            // reordered event would be disposed and then re-parented.
            if (e.Action == NotifyCollectionChangedAction.Move) return;

            // Clear() raises Reset with no OldItems, so events removed that way are neither
            // detached nor disposed here.
            if (e.OldItems != null)
                foreach (var item in e.OldItems.OfType<SchedulerEvent>())
                {
                    // Parent is cleared before Dispose, so the event is already detached while it
                    // is being disposed.
                    item.Parent = null;
                    item.Dispose();
                }

            if (e.NewItems != null)
                foreach (var item in e.NewItems.OfType<SchedulerEvent>())
                    item.Parent = this;
        }

        [Browsable(false)]
        public SchedulerEngine Engine
        {
            get { return _engine; }
        } 

        public ObservableCollection<SchedulerEvent> Events
        {
            get { return _events; }
        }

        public Calibrations Calibrations
        {
            get { return _calibrations; }
            // Replacing the whole Calibrations object raises no change notification, unlike the
            // other settable properties.
            set { _calibrations = value; }
        }


        public SchedulerSettings Settings
        {
            get { return _settings; }
            set
            {
                SetProperty(ref _settings, value);
            }
        }

        public bool IsCycled
        {
            get { return _isCycled; }
            set
            {
                SetProperty(ref _isCycled, value);
            }
        }

        /// <summary>
        /// IsBusy, IsPaused and CurrentEvent are runtime state and are left out of XML
        /// serialization, so a reloaded scheduler starts with them at default values.
        /// </summary>
        [XmlIgnore]
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                SetProperty(ref _isBusy, value);
            }
        }

        [XmlIgnore]
        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                SetProperty(ref _isPaused, value);
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public SchedulerEvent CurrentEvent
        {
            get { return _currentEvent; }
            set
            {
                SetProperty(ref _currentEvent, value);
            }
        }
    }
}
