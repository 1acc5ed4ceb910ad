using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Rennodex.Analytic4.Calculations.Helpers
{
    /// <summary>
    /// Параметры командной строки.
    /// </summary>
    public static class CommandLine
    {
        /// <summary>
        /// Словарь параметров.
        /// </summary>
        private static readonly Dictionary<string, string> Params;

        /// <summary>
        /// Конструктор.
        /// </summary>
        static CommandLine()
        {
            // The static constructor runs once, so arguments are parsed on first access only.
            Params = new Dictionary<string, string>();

            FillParams();
        }

        /// <summary>
        /// Заполнение словаря параметров.
        /// </summary>
        private static void FillParams()
        {
            // The first element of GetCommandLineArgs is the program path, not an argument.
            var args = Environment.GetCommandLineArgs().Skip(1);

            foreach (var arg in args)
            {
                // "/name" marks a flag and stores the value "Exists". Keys are lowercased, so
                // lookups ignore case, and a repeated key keeps its last value.
                if (arg.IndexOf("/", StringComparison.Ordinal) == 0)
                {
                    Params[arg.Substring(1).ToLower()] = "Exists";
                }
                else
                {
                    var pos = arg.IndexOf("=", StringComparison.Ordinal);
                    // Splits at the first "="; arguments without "=" or starting with it are
                    // ignored. For example, data_dir="D:\x" gives key data_dir and value D:\x.
                    if (pos > 0)
                    {
                        Params[arg.Substring(0, pos).ToLower()] = arg.Substring(pos + 1).Replace("\"", "");
                    }
                }
            }
        }

        /// <summary>
        /// Возвращает значение параметра по строковому ключу.
        /// </summary>
        /// <param name="key">Строковый ключ параметра.</param>
        /// <returns>Значение параметра.</returns>
        private static string GetParam(string key)
        {
            return !Params.TryGetValue(key.ToLower(), out var result) ? null : result;
        }

        /// <summary>
        /// Возвращает значение параметра по имени вызывающего метода.
        /// </summary>
        /// <param name="method">Вызывающий метод.</param>
        /// <returns>Значение параметра.</returns>
        private static string GetParam(MethodBase method)
        {
            // A getter is named "get_Port", so [4..] leaves "Port", and the argument name must
            // match the property name.
            return GetParam(method.Name[4..]);
        }

        /// <summary>
        /// Порт подключения W3Service.
        /// </summary>
        public static int Port
        {
            get
            {
                var value = GetParam(MethodInfo.GetCurrentMethod());
                // A missing or non-numeric value falls back to 5000.
                return !int.TryParse(value, out var r) ? 5000 : r;
            }
        }

        /// <summary>
        /// каталог с данными.
        /// </summary>
        public static string data_dir
        {
            get
            {
                // Null when the argument was not given.
                return GetParam(MethodInfo.GetCurrentMethod());
            }
        }
    }
}
