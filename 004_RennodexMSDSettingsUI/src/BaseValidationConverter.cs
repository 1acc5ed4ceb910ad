/*
 * Base class for WPF text converters that turn typed numbers into values clamped to a Min/Max
 * range, and that merge an incoming RangeParameter into PrevValue. Subclasses call
 * PrepereConvertBack first, which resets the message flags and stores CurValue, then call GetValue
 * and MakeInRange. The two flags let each ConvertBack show at most one message box of each kind.
 * OldValue and the error strings are static, so every converter built on the same T shares one
 * OldValue. GetNewValue treats a negative field as "not set" and fills it from the earlier value
 * or from fixed defaults.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Rennodex.MSD.Settings.UI
{
    public abstract class BaseValidationConverter<T> : IValueConverter
    {
        /// <summary>
        /// Last text handed to the UI; subclasses compare CurValue with it so that text the user
        /// has not changed raises no message.
        /// </summary>
        protected static string OldValue = String.Empty;
        protected static string ErrRange = Rennodex.MSD.Settings.UI.Properties.Resources.BaseValidationConverter_ErrRange;
        protected static string ErrNotNumber = Rennodex.MSD.Settings.UI.Properties.Resources.BaseValidationConverter_ErrNotNumber;
        protected static string ErrNotRange = Rennodex.MSD.Settings.UI.Properties.Resources.BaseValidationConverter_ErrNotRange;
        protected static string ErrSameRange = Rennodex.MSD.Settings.UI.Properties.Resources.BaseValidationConverter_ErrSameRange;
        protected T _min;
        protected T _max;

        public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        public abstract object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        /// <summary>
        /// Returns the smallest positive integer that no entry uses as its Mass, e.g. masses {1, 2,
        /// 4} give 3. At 1200 or more entries it returns 1 without checking. Each try scans the
        /// whole list.
        /// </summary>
        private int FindFreeMass(ObservableCollection<SingleValue> listValues)
        {
            if (listValues.Count >= 1200) return 1;
            bool conflict = true;
            var result = 1;
            while (conflict)
            {
                conflict = false;
                if (listValues.Any(t => t.Mass == result))
                {
                    result++;
                    conflict = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Alters PrevValue or the incoming object in place and returns whichever one now stands
        /// for the parameter; it does not assign PrevValue itself. A null input returns PrevValue
        /// untouched, with Duration left as it was.
        /// </summary>
        protected RangeParameter GetNewValue(RangeParameter value)
        {
            RangeParameter res = PrevValue;
            if (ReferenceEquals(value, null)) return res;
            // With no earlier value the input is adopted, and its unset fields get defaults: mass
            // 1, scan length 0.1, SIM width 1, and a range of 1 to 1200.
            if (res == null)
            {
                res = value;
                if (res is ISingleValue)
                {
                    var sv = res as ISingleValue;
                    sv.Mass = sv.Mass < 0 ? 1 : sv.Mass;
                    sv.ScanLength = sv.ScanLength < 0 ? 0.1 : sv.ScanLength;
                    sv.SimWidth = sv.SimWidth < 0 ? 1 : sv.SimWidth;
                }
                else if (res is IRangeValue)
                {
                    var rv = res as IRangeValue;
                    rv.MinMass = rv.MinMass < 0 ? 1 : rv.MinMass;
                    rv.MaxMass = rv.MaxMass < 0 ? 1200 : rv.MaxMass;
                    rv.ScanLength = rv.ScanLength < 0 ? 0.1 : rv.ScanLength;
                }
                else if (res is IListValue)
                {
                    var lv = res as IListValue;
                    foreach (var sv in lv.Value)
                    {
                        // The list passed in includes this entry, but its own negative Mass cannot
                        // collide, so it gets the lowest mass that no other entry uses.
                        sv.Mass = sv.Mass < 0 ? FindFreeMass(lv.Value) : sv.Mass;
                        sv.ScanLength = sv.ScanLength < 0 ? 0.1 : sv.ScanLength;
                        sv.SimWidth = sv.SimWidth < 0 ? 1 : sv.SimWidth;
                    }
                }
            }
            else if (res is ISingleValue && value is ISingleValue)
            {
                var ores = res as ISingleValue;
                var nval = value as ISingleValue;
                ores.Mass = nval.Mass < 0 ? ores.Mass : nval.Mass;
                ores.ScanLength = nval.ScanLength < 0 ? ores.ScanLength : nval.ScanLength;
                ores.SimWidth = nval.SimWidth < 0 ? ores.SimWidth : nval.SimWidth;
            }
            else if (res is ISingleValue && value is IRangeValue)
            {
                var sv = res as ISingleValue;
                var rv = value as IRangeValue;
                // Switching from single to range carries over only the scan length, because a
                // single mass has no bounds to supply.
                rv.ScanLength = rv.ScanLength < 0 ? sv.ScanLength : rv.ScanLength;
                res = value;
            }
            else if (res is ISingleValue && value is IListValue)
            {
                var sv = res as ISingleValue;
                var lv = value as IListValue;
                if (lv.Value.Count > 0)
                {
                    // The first list entry inherits the earlier single value's fields; the other
                    // entries get free masses and the defaults.
                    lv.Value[0].Mass = lv.Value[0].Mass < 0 ? sv.Mass : lv.Value[0].Mass;
                    lv.Value[0].ScanLength = lv.Value[0].ScanLength < 0 ? sv.ScanLength : lv.Value[0].ScanLength;
                    lv.Value[0].SimWidth = lv.Value[0].SimWidth < 0 ? sv.SimWidth : lv.Value[0].SimWidth;
                }
                for (int i = 1; i < lv.Value.Count; i++)
                {
                    lv.Value[i].Mass = lv.Value[i].Mass < 0 ? FindFreeMass(lv.Value) : lv.Value[i].Mass;
                    lv.Value[i].ScanLength = lv.Value[i].ScanLength < 0 ? 0.1 : lv.Value[i].ScanLength;
                    lv.Value[i].SimWidth = lv.Value[i].SimWidth < 0 ? 1 : lv.Value[i].SimWidth;
                }
                res = value;
            }
            else if (res is IRangeValue && value is ISingleValue)
            {
                var rv = res as IRangeValue;
                var sv = value as ISingleValue;
                // The result becomes a single value only when the input's Mass is positive. With
                // Mass zero or unset the range stays, and only its scan length may change.
                if (sv.Mass > 0)
                {
                    sv.ScanLength = sv.ScanLength < 0 ? rv.ScanLength : sv.ScanLength;
                    sv.SimWidth = sv.SimWidth < 0 ? 1 : sv.SimWidth;
                    res = value;
                }
                else
                    rv.ScanLength = sv.ScanLength < 0 ? rv.ScanLength : sv.ScanLength;
            }
            else if (res is IRangeValue && value is IRangeValue)
            {
                var ores = res as IRangeValue;
                var nval = value as IRangeValue;
                ores.MinMass = nval.MinMass < 0 ? ores.MinMass : nval.MinMass;
                ores.MaxMass = nval.MaxMass < 0 ? ores.MaxMass : nval.MaxMass;
                ores.ScanLength = nval.ScanLength < 0 ? ores.ScanLength : nval.ScanLength;
            }
            else if (res is IRangeValue && value is IListValue)
            {
                var rv = res as IRangeValue;
                var lv = value as IListValue;
                if (lv.Value.Count > 0)
                {
                    // The first entry takes MinMass and the second takes MaxMass, so a two-entry
                    // list keeps the range's ends. Entries after those get free masses.
                    lv.Value[0].Mass = lv.Value[0].Mass < 0 ? rv.MinMass : lv.Value[0].Mass;
                    lv.Value[0].ScanLength = lv.Value[0].ScanLength < 0 ? rv.ScanLength : lv.Value[0].ScanLength;
                    lv.Value[0].SimWidth = lv.Value[0].SimWidth < 0 ? 1 : lv.Value[0].SimWidth;
                }
                for (int i = 1; i < lv.Value.Count; i++)
                {
                    if (i == 1)
                    {
                        lv.Value[i].Mass = lv.Value[i].Mass < 0 ? rv.MaxMass : lv.Value[i].Mass;
                    }
                    else
                        lv.Value[i].Mass = lv.Value[i].Mass < 0 ? FindFreeMass(lv.Value) : lv.Value[i].Mass;
                    lv.Value[i].ScanLength = lv.Value[i].ScanLength < 0 ? 0.1 : lv.Value[i].ScanLength;
                    lv.Value[i].SimWidth = lv.Value[i].SimWidth < 0 ? 1 : lv.Value[i].SimWidth;
                }
                res = value;
            }
            else if (res is IListValue && value is ISingleValue)
            {
                var lv = res as IListValue;
                var sv = value as ISingleValue;
                // The first list entry supplies any unset field. An empty list falls back to 1 for
                // all three fields, scan length included.
                sv.Mass = sv.Mass < 0 ? lv.Value.Count > 0 ? lv.Value[0].Mass : 1 : sv.Mass;
                sv.ScanLength = sv.ScanLength < 0 ? lv.Value.Count > 0 ? lv.Value[0].ScanLength : 1 : sv.ScanLength;
                sv.SimWidth = sv.SimWidth < 0 ? lv.Value.Count > 0 ? lv.Value[0].SimWidth : 1 : sv.SimWidth;
                res = value;
            }
            else if (res is IListValue && value is IRangeValue)
            {
                var lv = res as IListValue;
                var rv = value as IRangeValue;
                rv.MinMass = rv.MinMass < 0 ? lv.Value.Count > 0 ? lv.Value[0].Mass : 1 : rv.MinMass;
                // MaxMass comes from the second entry, so it needs at least two entries and
                // otherwise defaults to 1200.
                rv.MaxMass = rv.MaxMass < 0 ? lv.Value.Count > 1 ? lv.Value[1].Mass : 1200 : rv.MaxMass;
                rv.ScanLength = rv.ScanLength < 0 ? lv.Value.Count > 0 ? lv.Value[0].ScanLength : 0.1 : rv.ScanLength;
                res = value;
            }
            else if (res is IListValue && value is IListValue)
            {
                var lv1 = res as IListValue;
                var lv2 = value as IListValue;
                // Resizes the earlier list to match the new count before merging entry by entry.
                // For example, 3 old entries and 2 new ones remove index 2 once; 1 old and 3 new
                // append two entries with free masses.
                if (lv1.Value.Count > lv2.Value.Count)
                {
                    int toRemove = lv1.Value.Count - lv2.Value.Count;
                    int index = lv2.Value.Count;
                    for (int i = 0; i < toRemove; i++)
                        lv1.Value.RemoveAt(index);
                }
                if (lv1.Value.Count < lv2.Value.Count)
                {
                    int toAdd = lv2.Value.Count - lv1.Value.Count;
                    for (int i = 0; i < toAdd; i++)
                        lv1.Value.Add(new SingleValue { Mass = FindFreeMass(lv1.Value), ScanLength = 0.1, SimWidth = 1 });
                }
                for (int i = 0; i < lv2.Value.Count; i++)
                {
                    var sog = lv1.Value[i];
                    var snew = lv2.Value[i];
                    sog.Mass = snew.Mass < 0 ? sog.Mass : snew.Mass;
                    sog.ScanLength = snew.ScanLength < 0 ? sog.ScanLength : snew.ScanLength;
                    sog.SimWidth = snew.SimWidth < 0 ? sog.SimWidth : snew.SimWidth;
                }
            }
            // Every result that gets this far has Duration cleared to NaN, whichever branch
            // produced it.
            res.Duration = Double.NaN;
            return res;
        }

        /// <summary>
        /// The earlier parameter that GetNewValue merges into; it is assigned from outside this
        /// class.
        /// </summary>
        public RangeParameter PrevValue { get; set; }

        protected string CurValue { get; private set; }
        protected bool IsRangeMessageShown { get; private set; }
        protected bool IsErrNotNumberShown { get; private set; }

        /// <summary>
        /// By default there is no clamping; subclasses apply Min and Max.
        /// </summary>
        protected virtual T MakeInRange(T value)
        {
            return value;
        }

        /// <summary>
        /// By default any text yields defValue; subclasses do the parsing.
        /// </summary>
        protected virtual T GetValue(string value, T defValue)
        {
            return defValue;
        }

        public T Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public T Max
        {
            get { return _max; }
            set { _max = value; }
        }

        /// <summary>
        /// Must run at the start of each ConvertBack so that the message flags from the previous
        /// conversion do not suppress messages for this one.
        /// </summary>
        protected void PrepereConvertBack(string value)
        {
            IsRangeMessageShown = false;
            IsErrNotNumberShown = false;
            CurValue = value;
        }

        protected void RangeMessageBeenShown(string message)
        {
            // The flag is set before the message box is shown, so later checks in the same
            // conversion skip a second message.
            IsRangeMessageShown = true;
            MessageBox.Show(message);
        }

        protected void ErrNotNumberBeenShown(string message)
        {
            IsErrNotNumberShown = true;
            MessageBox.Show(message);
        }
    }
}
