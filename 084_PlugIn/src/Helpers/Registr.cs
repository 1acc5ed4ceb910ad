using Microsoft.Win32;

namespace PlugIn.Helpers
{
    /// <summary>
    /// Reads the product's values from HKEY_LOCAL_MACHINE\SOFTWARE plus the given key path, e.g.
    /// ("\Rennodex\Energetic3", "DataBase"). Returns null when the key or value is absent.
    /// </summary>
    public static class Registr
    {
        public static string GetRegistrValue(string keyPath, string valueName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + keyPath.TrimStart('\\')))
            {
                var value = key == null ? null : key.GetValue(valueName);
                return value == null ? null : value.ToString();
            }
        }
    }
}
