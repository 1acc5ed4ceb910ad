/*
 * In-memory model for writing MRM data. It holds a list of components, a set of scan ids marked as
 * fake, and an index from each scan id to the components that use that scan. Both lookups are
 * concurrent dictionaries keyed by the uint scan id. The index's inner lists are plain lists,
 * handed to callers as they are.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Rennodex.Panel.MSD.Model.MRM
{
    public class MrmWritable
    {
        public bool IsQ3 { get; set; }

        /// <summary>
        /// Used as a set: the stored bool is ignored, a repeated add is harmless, and removing an
        /// unknown id does nothing.
        /// </summary>
        public void AddFakeScan(uint scanId)
        {
            _fakeScans[scanId] = true;
        }
        public void RemoveFakeScan(uint scanId)
        {
            _fakeScans.TryRemove(scanId, out _);
        }
        public bool IsFakeScan(uint scanId)
        {
            return _fakeScans.TryGetValue(scanId, out _);
        }
        readonly ConcurrentDictionary<uint, bool> _fakeScans = new ConcurrentDictionary<uint, bool>();
        
        public List<MrmWritableComponent> Components { get; set; } = new List<MrmWritableComponent>();

        internal void AddComponentByScan(uint scanId, MrmWritableComponent component)
        {
            // Creates the list on the first use of a scan id; Contains then keeps the same
            // component object from being listed twice for that scan.
            var list = _componentsByScans.GetOrAdd(scanId, u => new List<MrmWritableComponent>());
            if (list.Contains(component))
            {
                return;
            }
            list.Add(component);
        }
        /// <summary>
        /// Drops the whole list for the scan; an unknown id is a no-op.
        /// </summary>
        internal void RemoveComponentByScan(uint scanId)
        {
            if (!_componentsByScans.TryGetValue(scanId, out _))
            {
                return;
            }
            _componentsByScans.Remove(scanId, out _);
        }

        public List<MrmWritableComponent> this[uint scanId]
        {
            get
            {
                // Returns null rather than an empty list for an unknown scan id. Otherwise it
                // returns the stored list itself, so changes to that list alter the index.
                if (!_componentsByScans.TryGetValue(scanId, out var list))
                {
                    return null;
                }

                return list;
            }
        }

        readonly ConcurrentDictionary<uint, List<MrmWritableComponent>> _componentsByScans = new ConcurrentDictionary<uint, List<MrmWritableComponent>>();
    }

    public class MrmWritableScan
    {
        public int SegmentNumber { get; set; }
        public int NumberInSegment { get; set; }
        public Range Precursors { get; set; }
        public Range Masses { get; set; }
        public int MassNumber { get; set; }
        public uint Id { get; set; }
        public double CollisionEnergy { get; set; }
    }

    public class MrmWritableComponent
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public double RetentionTime { get; set; }
        public double WindowWidth { get; set; }

        public List<MrmWritableScan> Scans { get; set; } = new List<MrmWritableScan>();
    }
}
