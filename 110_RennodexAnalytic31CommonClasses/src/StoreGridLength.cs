/*
 * Persists a grid length as a double, storing star lengths below 10 as negative numbers and every
 * other length as its bare value.
 */
using System;
using System.Windows;

namespace Rennodex.Analytic31.CommonClasses
{
    public class StoreGridLength : Store<double>
    {
        public StoreGridLength()
        {
        }

        public StoreGridLength(string path, GridLength defValue, string name, StorageLocations store)
            : base(path, defValue.Value, name, store)
        {
        }

        #region Overrides of Store

        public override object Convert(object value)
        {
            return FromDouble((double)value);
        }

        public override object ConvertBack(object value)
        {
            return ToDouble((GridLength)value);
        }

        #endregion

        /// <summary>
        /// 2* is stored as -2 and read back as 2*, but 12* is stored as 12 and read back as 12
        /// pixels.
        /// </summary>
        public static double ToDouble(GridLength length)
        {
            return (length.IsStar && length.Value < 10) ? -length.Value : length.Value;
        }

        public static GridLength FromDouble(double value)
        {
            return (value < 0 && value > -10) ? new GridLength(-value, GridUnitType.Star) : new GridLength(Math.Abs(value));
        }
    }
}
