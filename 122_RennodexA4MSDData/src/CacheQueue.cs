/*
 * Keeps at most a fixed number of references in a ring buffer ordered from oldest to newest, and
 * hands each evicted or discarded element to the callback given to the constructor. Init must run
 * before Add, because Init allocates the array. A start position of -1 marks an empty cache, and
 * GetEnd unwraps the end index so that the range from start to end can be walked with modulo
 * indexing. Add either moves an item that is already present one slot newer or appends it,
 * evicting the oldest item when the buffer is full.
 */
using System;
using System.Collections.Generic;
using Rennodex.A4MSD.Data.StoreUtils;

namespace Rennodex.A4MSD.Data
{
    /// <summary>
    /// Кэш с заменой самого старого элемента
    /// </summary>
    public class CacheQueue<T> where T : class
    {
        private readonly Action<T> _freeElement;
        private int _cacheStartPos;
        private int _cacheEndPos;
        private int _cacheSize;
        private T[] _cache;

        public CacheQueue(Action<T> freeElement)
        {
            _freeElement = freeElement;
        }

        public void Init(int cacheSize)
        {
            FreeCache();

            if (cacheSize < 1)
            {
                throw new MSDataException("Минимальный размер кэша - 1");
            }

            _cacheSize = cacheSize;
            _cache = new T[_cacheSize];

            // Both positions at -1 mean empty; the first Add sets start to 0 and end to (-1 + 1) %
            // size = 0.
            _cacheStartPos = -1;
            _cacheEndPos = -1;
        }

        private void FreeCache()
        {
            if (_cache == null)
            {
                return;
            }

            int endPos = GetEnd();
            if (_cacheStartPos >= 0)
            {
                for (int i = _cacheStartPos; i <= endPos; i++)
                {
                    _freeElement(_cache[i % _cacheSize]);
                }
            }
        }

        private int GetEnd()
        {
            // With size 3, start 1 and end 0 give 3, so positions 1..3 map to slots 1, 2 and 0.
            return _cacheEndPos < _cacheStartPos ? (_cacheEndPos + _cacheSize) : _cacheEndPos;
        }

        public void Add(T item)
        {
            if (!UpdateItem(item))
            {
                if (_cacheStartPos >= 0)
                {
                    // Full means the unwrapped span covers every slot, for example start 0 and end
                    // 2 for size 3; with size 1 the cache is full after a single item.
                    if (GetEnd() - _cacheStartPos == _cacheSize - 1)
                    {
                        RemoveOld();
                    }
                }
                else
                {
                    _cacheStartPos = 0;
                }

                _cacheEndPos = (_cacheEndPos + 1)%_cacheSize;
                _cache[_cacheEndPos] = item;
            }
        }

        private void RemoveOld()
        {
            _freeElement(_cache[_cacheStartPos]);
            _cacheStartPos = (_cacheStartPos + 1)%_cacheSize;
        }

        private bool UpdateItem(T item)
        {
            if (_cacheStartPos >= 0)
            {
                var endPos = GetEnd();
                // Items are compared by reference, newest first. A hit is swapped with its newer
                // neighbour, so an item used repeatedly climbs one slot per hit and is evicted
                // later; the newest item stays where it is.
                for (int pos = endPos; pos >= _cacheStartPos; pos--)
                {
                    int i = pos % _cacheSize;
                    if (_cache[i] == item)
                    {
                        if (pos < endPos)
                        {
                            int next = (pos+1)%_cacheSize;
                            var tmpItem = _cache[i];
                            _cache[i] = _cache[next];
                            _cache[next] = tmpItem;
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        public IEnumerable<T> GetAllCache()
        {
            if (_cacheStartPos >= 0)
            {
                var endPos = GetEnd();
                for (int i = _cacheStartPos; i <= endPos; i++)
                {
                    yield return _cache[i%_cacheSize];
                }
            }
        }

        public override string ToString()
        {
            return string.Join(" ", GetAllCache());
        }
    }
}
