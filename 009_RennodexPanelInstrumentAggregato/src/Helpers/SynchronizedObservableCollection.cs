/*
 * Wraps a collection that raises its own change events and adds a reader lock. While Lock is held,
 * Add, Remove and Clear block, and forwarded change events wait too. Writes are serialized on one
 * monitor, and Lock takes that same monitor, so it never closes the gate in the middle of a write.
 * A counter lets locks nest. Reads such as Contains, Count and enumeration go straight to the
 * inner collection without waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    public class SynchronizedObservableCollection<T> : ICollection<T>, INotifyCollectionChanged, INotifyPropertyChanged, ILockable
    {
        private readonly ICollection<T> _collection;

        private readonly object _writeSync = new object();
        private readonly object _countSync = new object();
        /// <summary>
        /// Number of Lock calls not yet matched by Unlock. The gate stays closed while this is
        /// above zero.
        /// </summary>
        private int _lockCount;

        /// <summary>
        /// The wait happens inside _writeSync, so a writer blocked by a reader also holds back
        /// every other writer until Unlock.
        /// </summary>
        public void Add(T item)
        {
            lock (_writeSync)
            {
                WaitLock();
                _collection.Add(item);
            }
        }

        public void Clear()
        {
            lock (_writeSync)
            {
                WaitLock();
                _collection.Clear();
            }
        }

        public bool Contains(T item)
        {
            return _collection.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _collection.Count; }
        }

        public bool IsReadOnly
        {
            get { return _collection.IsReadOnly; }
        }

        public bool Remove(T item)
        {
            lock (_writeSync)
            {
                WaitLock();
                return _collection.Remove(item);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_collection).GetEnumerator();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Handler exceptions are logged and swallowed, so a failing subscriber does not break the
        /// write that raised the event.
        /// </summary>
        private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (CollectionChanged != null)
                {
                    CollectionChanged(this, e);
                }
            }
            catch (Exception e1)
            {
                EventsLogger.Error(this, e1, "{A2E04641-2E14-407E-AB25-2E03B92AB9A6}");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Starts signalled, so writes run freely until the first Lock.
        /// </summary>
        private readonly ManualResetEvent _lockEvent = new ManualResetEvent(true);

        /// <summary>
        /// Throws ArgumentException unless the collection raises both change events. Both handlers
        /// are attached here and forwarded as this object's own events.
        /// </summary>
        public SynchronizedObservableCollection(ICollection<T> collection)
        {
            if (!(collection is INotifyCollectionChanged) || !(collection is INotifyPropertyChanged))
            {
                throw new ArgumentException("Collection must support ICollection, INotifyCollectionChanged and INotifyPropertyChanged interfaces.");
            }

            _collection = collection;
            (collection as INotifyCollectionChanged).CollectionChanged += SourceCollectionChanged;
            (collection as INotifyPropertyChanged).PropertyChanged += SourcePropertyChanged;
        }

        /// <summary>
        /// Property changes are raised from a queued work item after waiting for the gate, not on
        /// the writer's thread.
        /// </summary>
        private void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PanelThreadHelper.QueueUserWorkItem(() =>
                                                    {
                                                        WaitLock();
                                                        lock (this)
                                                        {
                                                            RaisePropertyChanged(e);
                                                        }
                                                    });
        }

        /// <summary>
        /// Raised synchronously on the thread that changed the inner collection. For this wrapper's
        /// own writes, that thread is still inside _writeSync.
        /// </summary>
        private void SourceCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            WaitLock();
            lock (this)
            {
                RaiseCollectionChanged(e);
            }
        }

        private bool WaitLock()
        {
            return _lockEvent.WaitOne();
        }

        /// <summary>
        /// Taking _writeSync first makes Lock wait for any write in progress to finish. Example:
        /// two Locks make the count 2; the first Unlock leaves it at 1, so writers still wait.
        /// </summary>
        public void Lock()
        {
            lock (_writeSync)
            {
                lock (_countSync)
                {
                    if (_lockCount++ == 0)
                    {
                        _lockEvent.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// An Unlock at count zero only sets the gate again, so surplus calls never drive the count
        /// negative.
        /// </summary>
        public void Unlock()
        {
            lock (_countSync)
            {
                if (_lockCount == 0 || --_lockCount == 0)
                {
                    _lockEvent.Set();
                }
            }
        }
    }
}
