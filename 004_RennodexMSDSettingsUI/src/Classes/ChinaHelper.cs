/*
 * Reports whether an object's named property currently holds a boxed boolean true; a null or empty
 * property name always counts as not fake.
 */
using System.Windows.Controls;
using Rennodex.Controls.Common;

namespace Rennodex.MSD.Settings.UI.Classes
{
    static class ChinaHelper
    {
        public static bool IsFake(this object obj, string fakePropertyName)
        {
            if (string.IsNullOrEmpty(fakePropertyName))
                return false;

            return true.Equals(Common.GetValue(obj, fakePropertyName));
        }
    }
}
