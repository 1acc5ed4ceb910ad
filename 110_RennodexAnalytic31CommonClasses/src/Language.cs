using System;
using System.Globalization;
using System.Threading;
using Microsoft.Win32;

namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>The language of the programs, chosen for all panels in the registry (HKLM\SOFTWARE\Rennodex\Panels, "Language": "rus" or "eng").</summary>
    public static class Language
    {
        /// <summary>Sets the culture of the program from the registry; false (and nothing set) when no language is chosen there.</summary>
        public static bool SetupRegLanguage()
        {
            try
            {
                var value = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Rennodex\Panels", "Language", "unknown") ?? "unknown").ToString().ToLower();
                var culture = value == "eng" ? CultureInfo.GetCultureInfo("en-US") : value == "rus" ? CultureInfo.GetCultureInfo("ru-RU") : null;
                if (culture == null) return false;
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
