/*
 * Presents one TimeSpan field of a shared counters object of type T as an IMsdCounter. The getter
 * and setter delegates read and write that field. Update swaps in a new counters object and raises
 * a Value change. Reset writes TimeSpan.MaxValue into a counters object and hands that object to
 * OnReset subscribers.
 */
using System;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.MsdOld.Maintenance
{
	class MsdCounterWrapper<T> : NotifyPropertyChanged, IMsdCounter
	{
		private readonly TimeSpan _maxValue;
		private readonly MsdCounterUnit _unit;
		private readonly Func<T, TimeSpan> _getter;
		private readonly Action<T, TimeSpan> _setter;
		private readonly string _id;
		private T _counters;

		public MsdCounterWrapper(string id, T counters, Func<T, TimeSpan> getter, Action<T, TimeSpan> setter, TimeSpan maxValue, string name, string action,
			MsdCounterUnit unit)
		{
			Name = name;
			Action = action;
			_id = id;
			_counters = counters;
			_maxValue = maxValue;
			_unit = unit;
			_getter = getter;
			_setter = setter;
		}

		public TimeSpan DefaultMax
		{
			get { return _maxValue; }
		}

		public TimeSpan Value
		{
			get { return _getter(_counters); }
			set
			{
				_setter(_counters, value);
				RaisePropertyChanged("Value");
			}
		}

		public string Name { get; private set; }
		public string Action { get; private set; }
		public IMsdCounterUnit Unit { get { return _unit; } }

		internal event Action<T> OnReset;


		public string Id { get { return _id; } }

		void IMsdCounter.Reset()
		{
			// T needs a public parameterless constructor, or Activator.CreateInstance throws. The
			// fresh object, not _counters, is the one reset and passed to OnReset, so Value stays
			// unchanged until Update is called.
			Reset((T)Activator.CreateInstance(typeof(T)));
		}

		public void Update(T counters)
		{
			_counters = counters;
			RaisePropertyChanged("Value");
		}

		public void Reset(T counters)
		{
			// Writes through the setter into the object passed in, not into _counters, and raises
			// no Value change.
			_setter(counters, TimeSpan.MaxValue);
			RaiseOnReset(counters);
		}

		protected virtual void RaiseOnReset(T counters)
		{
			var handler = OnReset;
			if (handler != null) handler(counters);
		}
	}
}
