/*
 * Holds a list of SingleValue entries as one range parameter. Each entry's
 * NeedRecalcTimeInAllSegments is forwarded as this object's own event, and each collection change
 * is reported as a PropertyChanged for "Value". Subscriptions use remove-then-add so repeated
 * calls never double them. Bulk add, duplicate-free add and sorting all go through the observable
 * collection, so each single Add or Clear raises the notifications.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Rennodex.MSD.Settings
{
    [Serializable]
    public class ListValue : RangeParameter, IListValue
    {
        private ObservableCollection<SingleValue> _value;

        public ObservableCollection<SingleValue> Value
        {
            get => _value;
            private set => _value = value;
        }

        public ListValue()
        {
            Value = new ObservableCollection<SingleValue>();
            SubscribeEvents();
        }

        /// <summary>
        /// Can be called any number of times, for example after loading, because every handler is
        /// removed before being added.
        /// </summary>
        public override void SubscribeEvents()
        {
            SubscribeNeedRecalcEvent();
            Value.CollectionChanged -= ValueCollectionChanged;
            Value.CollectionChanged += ValueCollectionChanged;
        }

        private void ValueCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Re-runs over all items on each change, so newly added entries get hooked. Entries
            // already present are left with one handler.
            SubscribeNeedRecalcEvent();
            OnPropertyChanged("Value");
        }

        private void SubscribeNeedRecalcEvent()
        {
            foreach (var singleValue in Value)
            {
                singleValue.NeedRecalcTimeInAllSegments -= SingleValueNeedRecalcTimeInAllSegments;
                singleValue.NeedRecalcTimeInAllSegments += SingleValueNeedRecalcTimeInAllSegments;
            }
        }

        public void AddRange(System.Collections.Generic.IEnumerable<SingleValue> ranges)
        {
            foreach (var singleValue in ranges)
            {
                Value.Add(singleValue);
            }
        }

        public void AddRangeUnique(System.Collections.Generic.IEnumerable<SingleValue> ranges)
        {
            foreach (var singleValue in ranges)
            {
                // Treats masses closer than 0.01 as duplicates. That includes entries added
                // earlier in the same call: with 100 present, adding 100.005 is skipped and 100.02
                // is added.
                if (Value.Any(a => Math.Abs(a.Mass - singleValue.Mass) < 0.01))
                    continue;
                Value.Add(singleValue);
            }
        }

        public void Order()
        {
            // The sorted snapshot is taken before Clear, because OrderBy is lazy and would
            // otherwise read the emptied collection. OrderBy is stable, so equal masses keep their
            // relative order.
            var l = Value.OrderBy(a => a.Mass).ToArray();
            Value.Clear();
            foreach (var v in l)
            {
                Value.Add(v);
            }
        }

        private void SingleValueNeedRecalcTimeInAllSegments(object sender)
        {
            OnNeedRecalcTimeInAllSegments();
        }

        public override void CorrectScanLength()
        {
            foreach (var singleValue in Value)
            {
                singleValue.CorrectScanLength();
            }
        }

        /// <summary>
        /// Joins the entries' strings, in the given format, with ", ". An empty list yields an
        /// empty string.
        /// </summary>
        public override string ToString(string format, IFormatProvider formatProvider)
        {
            var str = string.Empty;
            foreach (var singleValue in Value)
            {
                if (string.IsNullOrEmpty(str))
                    str = singleValue.ToString(format, formatProvider);
                else
                    str += ", " + singleValue.ToString(format, formatProvider);
            }
            return str;
        }

        /// <summary>
        /// Uses only the first entry's delta, which is its SimWidth, so scan-length limits follow
        /// that entry. With no first entry the result is NaN.
        /// </summary>
        public override double GetDelta()
        {
            var singleValue = Value.FirstOrDefault();
            if(singleValue.IsNull())
                return Double.NaN;
            return singleValue.GetDelta();
        }
    }
}
