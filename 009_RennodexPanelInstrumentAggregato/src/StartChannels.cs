/*
 * Fixed-size set of start channels built once by a factory from indices 0 to count-1. It can be
 * indexed and enumerated. Disposing it disposes each channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class StartChannels : IEnumerable<StartChannel>, IDisposable
    {
        private readonly StartChannel[] _channels;

        /// <summary>
        /// The factory is called in index order; a count of 0 gives an empty set, and a negative
        /// count throws OverflowException at allocation.
        /// </summary>
        public StartChannels(int channelsCount, Func<int, StartChannel> factory)
        {
            _channels = new StartChannel[channelsCount];
            for (int i = 0; i < channelsCount; i++)
                _channels[i] = factory(i);
        }

        public StartChannel this[int index]
        {
            get
            {
                // An index at or past Count returns null, while a negative index still throws
                // IndexOutOfRangeException.
                if (index >= _channels.Length)
                    return null;
                return _channels[index];
            }
        }

        public IEnumerator<StartChannel> GetEnumerator() => ((IEnumerable<StartChannel>)_channels).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            // Every element must be non-null here, since a null from the factory makes this call
            // throw.
            foreach (StartChannel startChannel in this)
                startChannel.Dispose();
        }

        public int Count => _channels.Length;
    }
}
