/*
 * Represents one saved scheduler log: header data about the plan, connection, sampler and
 * instrument, and the sequences run under it, serialized to and from a file. Handlers on the
 * sequence collection and on each sequence's event collection keep a flat, unsaved Events list of
 * every event across all sequences in step with the tree.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Log
{
    public class Plan : NotifyPropertyChanged
    {
        /// <summary>
        /// Assigning through the Sequences setter rather than the field attaches the
        /// collection-changed handler from the start.
        /// </summary>
        public Plan()
        {
            Sequences = new Sequences();
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        public string File
        {
            get { return _file; }
            set { SetProperty(ref _file, value); }
        }
        public DateTime LastEdit
        {
            get { return _lastEdit; }
            set { SetProperty(ref _lastEdit, value); }
        }
        public string Connection
        {
            get { return _connection; }
            set { SetProperty(ref _connection, value); }
        }
        public string Sampler
        {
            get { return _sampler; }
            set { SetProperty(ref _sampler, value); }
        }
        public string InstrumentSerial
        {
            get { return _instrumentSerial; }
            set { SetProperty(ref _instrumentSerial, value); }
        }
        public Sequences Sequences
        {
            get { return _sequences; }
            // Unhooks the old collection before the swap and hooks the new one after, so only the
            // current collection feeds the flat Events list.
            set
            {
                if (_sequences != null)
                {
                    _sequences.CollectionChanged -= SequencesCollectionChanged;
                }
                SetProperty(ref _sequences, value);
                if (_sequences != null)
                {
                    _sequences.CollectionChanged += SequencesCollectionChanged;
                }
            }
        }

        /// <summary>
        /// For each added sequence, the handler is removed before it is added, so a sequence added
        /// twice still has one subscription; its existing events are then copied into the flat
        /// list. Removed sequences are unhooked and their events taken out of the list.
        /// </summary>
        private void SequencesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<Sequence>())
                {
                    item.Events.CollectionChanged -= EventsCollectionChanged;
                    item.Events.CollectionChanged += EventsCollectionChanged;
                    foreach (var ev in item.Events)
                    {
                        Events.Add(ev);
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<Sequence>())
                {
                    item.Events.CollectionChanged -= EventsCollectionChanged;
                    foreach (var ev in item.Events)
                    {
                        Events.Remove(ev);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors adds and removals within one sequence's events into the flat list.
        /// </summary>
        private void EventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<Event>())
                {
                    Events.Add(item);
                }
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<Event>())
                {
                    Events.Remove(item);
                }
            }
        }

        /// <summary>
        /// XmlIgnore keeps this derived list out of the saved file; it is rebuilt from the change
        /// notifications instead.
        /// </summary>
        private readonly ObservableCollection<Event> _events = new Events();
        [XmlIgnore, Browsable(false)]
        public ObservableCollection<Event> Events => _events;

        /// <summary>
        /// Opens with FileShare.ReadWrite so a file still held open by a writer can be read. A
        /// deserialization exception is swallowed and yields null.
        /// </summary>
        internal static Plan Load(string fileName)
        {
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (!System.IO.File.Exists(fileName))
                {
                    return null;
                }
                try
                {
                    return Serializer.DeserializeFromStream<Plan>(file);
                }
                catch { }
                return null;
            }
        }

        private string _name;

        private string _file;

        private DateTime _lastEdit;

        private string _connection;

        private string _sampler;

        private string _instrumentSerial;

        private Sequences _sequences;

        /// <summary>
        /// Writes the whole plan, with every sequence and event, to the given file through the
        /// shared serializer.
        /// </summary>
        public void Save(string fileName)
        {
            Serializer.SerializeToFile(this, fileName);
        }
    }
}
