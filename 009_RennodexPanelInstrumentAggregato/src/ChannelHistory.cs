/*
 * Fixed-size ring buffer of doubles that keeps the last Capacity values and lists them oldest
 * first. Add appends until the list reaches Capacity, then overwrites the slot at _cursor, which
 * holds the oldest value; once full, the indexer shifts by _cursor, and enumeration and CopyTo
 * read through the indexer, so they see the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rennodex.Panel.Instrument.Aggregator
{
    [Serializable]
    public class ChannelHistory : IList<double>
    {
        private readonly List<double> _data = new List<double>();
        private int _cursor;

        /// <summary>
        /// Shared by all instances; changing it moves the wrap point of every buffer.
        /// </summary>
        public static int Capacity = 3600;

        /// <summary>
        /// Raw storage order, which after wrapping is not oldest first.
        /// </summary>
        public IList<double> Data => _data;

        public IEnumerator<double> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(double item)
        {
            if (Capacity > Count)
            {
                _data.Add(item);
            }
            else
            {
                _data[_cursor] = item;
            }

            _cursor = (++_cursor) % Capacity;
        }

        public void Clear()
        {
            // The data is cleared and _cursor is reset to the start.
            _data.Clear();
            _cursor = 0;
        }

        public bool Contains(double item)
        {
            return false;
        }

        public void CopyTo(double[] array, int arrayIndex)
        {
            for (var i = 0; i < Count; i++)
            {
                array[arrayIndex + i] = this[i];
            }
        }

        public bool Remove(double item)
        {
            throw new NotImplementedException("Not Supported");
        }

        public int Count => _data.Count;
        public bool IsReadOnly => true;
        public int IndexOf(double item)
        {
            return 0;
        }

        public void Insert(int index, double item)
        {
            throw new NotImplementedException("Not Supported");
        }

        public void RemoveAt(int index)
        {
            throw new NotImplementedException("Not Supported");
        }

        public double this[int index]
        {
            get
            {
                if (Count == Capacity)
                {
                    // Example with Capacity 3: adding 1, 2, 3, 4 leaves storage [4, 2, 3] and
                    // _cursor 1, so indexes 0, 1, 2 read 2, 3, 4.
                    index = (_cursor + index) % Capacity;
                }
                return _data[index];
            }
            set => throw new NotImplementedException("Not Supported");
        }
    }
}
