/*
 * Persists a window state as its enum name and parses it back case-insensitively.
 */
using System;
using System.Windows;

namespace Rennodex.Analytic31.CommonClasses
{
    public class StoreWindowState : Store<string>
    {
        public StoreWindowState()
        {
        }

        public StoreWindowState(string path, WindowState defValue, string name, StorageLocations store)
            : base(path, defValue.ToString(), name, store)
        {
        }

        #region Overrides of Store

        public override object Convert(object value)
        {
            WindowState state;
            // A null or unrecognized string makes TryParse fail and yields Normal; "maximized"
            // yields Maximized.
            if (!Enum.TryParse(value as string, true, out state))
                state = WindowState.Normal;
            return state;
        }

        public override object ConvertBack(object value)
        {
            return ((WindowState)value).ToString();
        }

        #endregion
    }
}
