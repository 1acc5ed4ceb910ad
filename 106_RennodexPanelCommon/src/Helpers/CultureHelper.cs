using System.Globalization;
using System.Threading;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// The culture the program works in: set for the calling thread and for every new thread.
    /// </summary>
    public static class CultureHelper
    {
        public static CultureInfo CurrentCulture { get; private set; } = CultureInfo.CurrentCulture;

        public static void SetCulture(CultureInfo culture)
        {
            CurrentCulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        /// <summary>
        /// Makes the system's culture the program's culture (every thread) and returns it.
        /// </summary>
        public static CultureInfo AdjustCulture()
        {
            SetCulture(CultureInfo.CurrentCulture);
            return CurrentCulture;
        }
    }
}
