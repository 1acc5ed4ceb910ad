/*
 * Reads single settings from the Panel4 key under HKEY_LOCAL_MACHINE and converts each one to the
 * type the caller asks for.
 */
using System;
using Microsoft.Win32;

namespace Rennodex.Panel4.Launcher.Helpers
{
    /// <summary>
    /// Работа с ключами реестра
    /// </summary>
    public static class RegistryHelper
    {
        private const string Root = @"Software\Rennodex\Panel4";

        /// <summary>
        /// Получить значение
        /// </summary>
        /// <param name="valuePath">Путь до параметра</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T GetValue<T>(string valuePath)
        {
            using (RegistryKey localKey = Microsoft.Win32.Registry.LocalMachine)
            {
                using (RegistryKey key = localKey.OpenSubKey(Root))
                {
                    // A missing key gives default(T) instead of an error, for example null for
                    // string or 0 for int.
                    if (key == null) return default(T);

                    var value = key.GetValue(valuePath);
                    // A missing value also gives default(T). A present value goes through
                    // Convert.ChangeType, so a registry string "8080" read as int becomes 8080.
                    return (value != null) ? (T)Convert.ChangeType(value, typeof(T)) : default(T);
                }
            }
        }
    }
}
