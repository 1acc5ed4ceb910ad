/*
 * Removes isolated nonzero ADC samples from scans. A sample stays only if a neighbouring sample in
 * its own scan is nonzero, and this test is combined by And or Or with the same index in the
 * previous and next scans that share its segment and scan index. Scans wait in _newScans until a
 * related previous or later scan exists, then are emitted into the caller's buffer. _oldScans
 * keeps the last emitted scan per index pair as the next scan's previous, and the pool recycles
 * the copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Msd.Communication.Helpers;

namespace Rennodex.Msd.Communication.Scanning
{
	internal class Spike3DFilter
	{
		private const int Zero = 0;
		private readonly Queue<ScanBuilded> _newScans = new Queue<ScanBuilded>(64);
		private readonly List<ScanBuilded> _oldScans = new List<ScanBuilded>(64);
		private readonly ObjectPool<ScanBuilded> _poolScans = new ObjectPool<ScanBuilded>(() => new ScanBuilded(0, 0, false), scan => scan.Clear());

		private static int GetItem(IList<int> items, int index)
		{
			// Indexes outside the list, or a missing list, count as Zero.
			return items == null || index < 0 || index >= items.Count ? Zero : items[index];
		}

		private static IEnumerable<int> Filter(IList<int> prevItems, IList<int> currItems, IList<int> nextItems, Spike3DFilterOp operation)
		{
			for (int i = 0; i < currItems.Count; i++)
			{
				if (currItems[i] == Zero)
				{
					yield return Zero;
					continue;
				}

				// For example, [0,5,0] alone drops the 5; with Or and a previous scan [0,3,0] it
				// stays, while And would need both tests to pass.
				var matched = GetItem(currItems, i - 1) != Zero || GetItem(currItems, i + 1) != Zero;
				if (prevItems != null || nextItems != null)
				{
					var matched2 = GetItem(prevItems, i) != Zero || GetItem(nextItems, i) != Zero;
					switch (operation)
					{
						case Spike3DFilterOp.And:
							matched &= matched2;
							break;
						case Spike3DFilterOp.Or:
							matched |= matched2;
							break;
					}
				}

				yield return matched ? currItems[i] : Zero;
			}
		}

		private static bool IsRelated(ScanBuilded scan1, ScanBuilded scan2)
		{
			return scan1.SegmentIndex == scan2.SegmentIndex && scan1.ScanIndex == scan2.ScanIndex;
		}

		private static void Copy(ScanBuilded fromScan, ScanBuilded toScan)
		{
			toScan.Time = fromScan.Time;
			toScan.SegmentIndex = fromScan.SegmentIndex;
			toScan.ScanIndex = fromScan.ScanIndex;
			toScan.MinMass = fromScan.MinMass;
			toScan.MaxMass = fromScan.MaxMass;
			toScan.IsSim = fromScan.IsSim;

			toScan.AdcValues.Clear();
			toScan.AdcValues.AddRange(fromScan.AdcValues);

			toScan.Values.Clear();
			toScan.Values.AddRange(fromScan.Values);
		}

		public void Clear()
		{
			foreach (var scan in _newScans)
			{
				_poolScans.PutObject(scan);
			}
			_newScans.Clear();

			foreach (var scan in _oldScans)
			{
				_poolScans.PutObject(scan);
			}
			_oldScans.Clear();
		}

		private bool Run1(ScanBuilded result, bool canWait, Spike3DFilterOp operation)
		{
			if (_newScans.Count <= 0) return false;

			var currScan = _newScans.Peek();

			Func<ScanBuilded, bool> related = scan => IsRelated(scan, currScan);

			var nextScan = _newScans.Skip(1).Where(related).FirstOrDefault();
			// The removal loop below keeps at most one related old scan, which SingleOrDefault
			// relies on.
			var prevScan = _oldScans.Where(related).SingleOrDefault();

			// When waiting is allowed, a scan with neither a previous nor a later related scan
			// stays queued.
			if (canWait && nextScan == null && prevScan == null)
			{
				return false;
			}

			Copy(currScan, result);

			var values = Filter(prevScan?.AdcValues, currScan?.AdcValues, nextScan?.AdcValues, operation);

			result.AdcValues.Clear();
			result.AdcValues.AddRange(values);

			_newScans.Dequeue();
			for (var i = _oldScans.Count - 1; i >= 0; i--)
			{
				var scan = _oldScans[i];
				if (!IsRelated(scan, currScan)) continue;

				_oldScans.RemoveAt(i);
				_poolScans.PutObject(scan);
			}
			_oldScans.Add(currScan);

			return true;
		}

		public void Run(ScanBuilded scan, bool add, Spike3DFilterOp operation, Action onRan)
		{
			ScanBuilded newScan = null;
			if (add)
			{
				// The incoming scan is copied because Run1 writes its results into that same
				// object.
				newScan = _poolScans.GetObject();

				Copy(scan, newScan);
			}

			if (_newScans.Count > 0)
			{
				// A segment change or a flush drains the queue without waiting, so scans from
				// different segments are never compared.
				if (!add || _newScans.Peek().SegmentIndex != scan.SegmentIndex)
				{
					while (Run1(scan, false, operation))
					{
						onRan();
					}
					Clear();
				}
			}

			if (!add) return;

			_newScans.Enqueue(newScan);

			while (Run1(scan, true, operation))
			{
				onRan();
			}
		}
	}
}
