using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public static class CommandLine
    {
        /*
         * Доступ к параметру предоставляется через get-свойство с именем 
         * параметра после Get
         *      Get[Параметр]
         * Названия параметров в командной строке к регистру не чувствительны.
         */

        #region Init

        private static readonly Dictionary<string, string> Params;

        /// <summary>
        /// Runs once on first use of the class, so every property reads the arguments parsed at
        /// that moment.
        /// </summary>
        static CommandLine()
        {
            Params = new Dictionary<string, string>();
            FillParams();
        }

        private static void FillParams()
        {
            // Skip(1) drops the program path, which comes first.
            foreach (var arg in Environment.GetCommandLineArgs().Skip(1))
            {
                // The slash form never splits on "=": "/Port=5" stores the key "port=5", and Port
                // stays -1. A repeated key keeps its last value.
                if (arg.IndexOf("/", StringComparison.Ordinal) == 0)
                {
                    // это логический параметр
                    // садим в словарь без слэша в начале, в нижнем регистре
                    // значением таких параметров станет строка "Exists"
                    Params[arg.Substring(1).ToLower()] = "Exists";
                }
                else
                {
                    var indexOfDelimiter = arg.IndexOf("=", StringComparison.Ordinal);
                    if (indexOfDelimiter > 0)
                    {
                        // это полноценный параметр
                        // ключ - до знака равно
                        // значение - всё что после, без кавычек
                        Params[arg.Substring(0, indexOfDelimiter).ToLower()] =
                            arg.Substring(indexOfDelimiter + 1).Replace("\"", "");
                    }
                }
            }
        }

        #endregion

        #region Helpers

        private static string GetParam(string key)
        {
            // Both sides lower-case with the current culture, so lookups match the stored keys. A
            // missing key gives null.
            return Params.TryGetValue(key.ToLower(), out var result) ? result : null;
        }

        private static string GetParam(MethodBase method)
        {
            // Only valid when called from a property getter; Substring(4) removes the
            // four-character "get_" prefix.
            return GetParam(method.Name.Substring(4));
        }

        #endregion

        //
        // Параметры, передающиеся через EXE
        #region Params

        /// <summary>Опции запуска экземпляра приложнеия</summary>
        public static string Profile => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Установить английский язык</summary>
        public static bool Eng => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Установить русский язык</summary>
        public static bool Rus => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Установить китайский язык</summary>
        public static bool Chn => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Параметр для совместимости</summary>
        public static bool Update => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Разрешить доступ с мобильного телефона</summary>
        public static bool Mobile => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Отключить авторизацию</summary>
        public static bool NoLogin => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Все полномочия</summary>
        public static bool Expert => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Показать скриншоты</summary>
        public static string HC => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Принудительно закрыть программу</summary>
        public static bool ForceClose => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Режим разрабочика</summary>
        public static bool GodMode => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Использование отдельного каталога для логов</summary>
        public static string LogSuffix => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Включить запись журнала системных событий в файл на диске</summary>
        public static bool R => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Использовать сервера ИД</summary>
        public static string TaskManagers => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Использовать сервера плановых заданий</summary>
        public static string Scheduler => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Для перезапуска</summary>
        public static bool Restart => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Режим поиска образца</summary>
        public static bool Search => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Параметр для совместимости</summary>
        public static bool Settings => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Режим мнемосхемы</summary>
        public static bool MnemoSchema => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Устанавливает путь к данным</summary>
        public static string DataPath => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Установить приложения пакетной обработки</summary>
        public static bool PPM => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Параметр для совместимости</summary>
        public static bool DiagnosticLog => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Параметр для совместимости</summary>
        public static string data_dir => GetParam(MethodInfo.GetCurrentMethod());
        
        /// <summary>Параметр для совместимости</summary>
        public static string TempData_dir => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Задает порт для запуска экземпляра</summary>
        public static int Port =>
            int.TryParse(GetParam(MethodInfo.GetCurrentMethod()), out var num) ? num : -1;

        /// <summary>Задает хост-ip для запуска экземпляра</summary>
        public static string HostIp => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Параметр для совместимости</summary>
        public static bool Main => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Параметр для совместимости</summary>
        public static bool Local => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Id инстанса</summary>
        public static string ProfileId => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Диапазон портов в процессе запуска проекта, например: 8520-8530</summary>
        public static string PortRange => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Дефолтный ip, например: 10.116.32.41</summary>
        public static string DefaultProfileIp => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Путь к папке для логов, примеры: C:\Panel4.0\Configs\Logs\ - path \Logs\Profile1_10-26-2021_10-37-36.txt; Logs\ - path D:\Projects\Rennodex-Panel\Panel.Converge\bin\x64\Debug\Logs\Profile1_10-26-2021_10-38-32.txt</summary>
        public static string LogFolder => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Параметр для совместимости</summary>
        public static string Culture => GetParam(MethodInfo.GetCurrentMethod());
        
        /// <summary>Подключиться к общему профилю по IP. Пример: /Remote RemoteAddress=127.0.0.1 RemotePort=9891</summary>
        public static bool Remote => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Адрес удаленного подключения</summary>
        public static string RemoteAddress => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Порт удаленного подключения. Как правило, 9891.</summary>
        public static int RemotePort =>
            int.TryParse(GetParam(MethodInfo.GetCurrentMethod()), out var num) ? num : -1;

        /// <summary>Параметр для совместимости</summary>
        public static string pnl_url => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Параметр для совместимости</summary>
        public static string db_url => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Параметр для совместимости</summary>
        public static string report_url => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Параметр для совместимости</summary>
        public static string auth_url => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Параметр для совместимости</summary>
        public static string msg_url => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Параметр для совместимости</summary>
        public static string anl_url => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Параметр для совместимости</summary>
        public static bool modbus => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Параметр для совместимости</summary>
        public static bool Raspberry => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Подключение к контроллеру после формирования пакета данных обновлений</summary>
        public static bool AllowAnonymousConnect => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Параметр для совместимости</summary>
        public static bool LogFile => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Параметр для совместимости</summary>
        public static bool StandAlone => GetParam(MethodInfo.GetCurrentMethod()) != null || nginxip == "127.0.0.1";

        /// <summary>Параметр для совместимости</summary>
        public static string nginxip => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Параметр для совместимости</summary>
        public static bool StandAloneChild => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Параметр для совместимости</summary>
        public static int proxy_port =>
            int.TryParse(GetParam(MethodInfo.GetCurrentMethod()), out var num) ? num : -1;

        /// <summary>Параметр для совместимости</summary>
        public static string proxy_target => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Параметр для совместимости</summary>
        public static string UserId => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Продвинутое использование</summary>
        public static bool Super => GetParam(MethodInfo.GetCurrentMethod()) != null || nginxip == "0.0.0.0";

        /// <summary>Параметр для совместимости</summary>
        public static bool PowerMonitor => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Параметр для совместимости</summary>
        public static string loki_url => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Параметр для совместимости</summary>
        public static string log_url => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Параметр для совместимости</summary>
        public static bool UnCloseable => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Токен для работы с анализатором</summary>
        public static string Token => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Вызовите помощь</summary>
        public static bool Help => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Включите запись журнала событий независимо от количества запущенных экземпляров</summary>
        public static bool ForceLog => GetParam(MethodInfo.GetCurrentMethod()) != null;

        /// <summary>Путь к пришедшему с обновлением плееру</summary>
        public static string PlayerLog => GetParam(MethodInfo.GetCurrentMethod());
        
        /// <summary>Время с которого начать воспроизведение лога плеера в формате ISO с опциональной временной зоной через T, используйте C чтобы задать текущее время.</summary>
        public static string PlayerStart => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Скорость-множитель проигрывания лога плеера, по умолчанию 1</summary>
        public static string PlayerSpeed => GetParam(MethodInfo.GetCurrentMethod());

        /// <summary>Диапазоны лога которые нужно воспроизвести вид 18:21:12.331-18:22:12.771+18:23:12.666-18:27:11.445, по умолчанию неопределён и воспроизводятся все</summary>
        public static string PlayerRanges => GetParam(MethodInfo.GetCurrentMethod());
        #endregion

        public static string GetHelp()
        {
            // The list is sorted by name so the help text has a stable order.
            var allProperties = typeof(CommandLine).GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)
                .OrderBy(p => p.Name).ToArray();
            var sb = new StringBuilder();
            var maxLen = allProperties.Select(p => p.Name.Length).Max();
            foreach (var prop in allProperties)
            {
                // Names are padded with spaces to the longest name so the dashes line up. Example:
                // the longest name is AllowAnonymousConnect at 21 characters, so "R" gets 20
                // spaces.
                sb.AppendLine($"{prop.Name}{new string(Enumerable.Repeat(' ', maxLen - prop.Name.Length).ToArray())} - \"{DocumentationExtensions.GetSummary(prop)}\"");

            }

            return sb.ToString();

        }
    }
}
