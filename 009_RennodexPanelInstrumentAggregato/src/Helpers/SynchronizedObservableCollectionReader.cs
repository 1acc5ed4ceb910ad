/*
 * Scoped read access: constructing the reader locks the source against writes and Dispose unlocks
 * it. Read returns the source itself, so enumerate it inside a using block.
 */
using System;
using System.Collections.Generic;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    public class SynchronizedObservableCollectionReader<T> : IDisposable
    {
        private readonly SynchronizedObservableCollection<T> _source;

        public SynchronizedObservableCollectionReader(SynchronizedObservableCollection<T> source)
        {
            _source = source;
            source.Lock();
        }

        public IEnumerable<T> Read()
        {
            return _source;
        }

        public void Dispose()
        {
            _source.Unlock();
        }
    }
}
