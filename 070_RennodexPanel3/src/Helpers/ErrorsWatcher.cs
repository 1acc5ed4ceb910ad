/*
 * Counts error events from EventsLogger and keeps a short, readable form of the latest one. Init
 * subscribes OnError once. Each event increments the counter and overwrites LastErrorTime and
 * LastError. Before it is stored, the message goes through Shorten, which strips the log prefix,
 * keeps the first non-blank line and caps the length.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel3.Helpers
{
    /// <summary>
    /// Считает ошибки из журнала и хранит последнюю.
    /// </summary>
    public static class ErrorsWatcher
    {
        /// <summary>
        /// Cap for LastError. A longer result keeps its first 300 characters plus an ellipsis, so
        /// the stored string can be 301 characters long.
        /// </summary>
        private const int MaxMessageLength = 300;

        /// <summary>
        /// Формат строки EventsLogger: [ дата ] - [ ERROR источник ] : текст.
        /// </summary>
        private static readonly Regex ErrorLine =
            new Regex(@"^\[ [^\]]* \] - \[ ERROR (?<owner>.*?) \] : (?<text>.*)$",
                      RegexOptions.Singleline);

        private static int _count;
        private static int _initialized;

        /// <summary>
        /// Число ошибок
        /// </summary>
        public static int Count => Volatile.Read(ref _count);

        /// <summary>
        /// Самая свежая ошибка
        /// </summary>
        public static string LastError { get; private set; }

        /// <summary>
        /// Время самой свежей ошибки
        /// </summary>
        public static DateTime? LastErrorTime { get; private set; }

        /// <summary>
        /// Подключиться к журналу.
        /// </summary>
        public static void Init()
        {
            // Exchange sets the flag and returns its old value atomically, so only the first
            // caller subscribes, and repeated or concurrent Init calls never attach OnError twice.
            if (Interlocked.Exchange(ref _initialized, 1) == 1)
                return;

            EventsLogger.OnError += OnError;
        }

        private static void OnError(object sender, string message)
        {
            Interlocked.Increment(ref _count);
            LastErrorTime = DateTime.Now;
            LastError = Shorten(message);
        }

        private static string Shorten(string message)
        {
            if (string.IsNullOrEmpty(message))
                return message;

            string owner = "";
            string text = message;

            // Singleline lets text capture every line after the prefix, stack trace included. A
            // message in another format is kept whole, with no owner. Example: "[ t ] - [ ERROR
            // Net ] : Timeout" followed by trace lines gives owner Net and a multi-line text. The
            // loop below cuts that text to "Timeout", so the result is "Net: Timeout".
            var match = ErrorLine.Match(message);
            if (match.Success)
            {
                owner = match.Groups["owner"].Value.Trim();
                text = match.Groups["text"].Value;
            }

            // Полный стектрейс пользователю не показываем, берём первую непустую строку
            foreach (var line in text.Split('\n'))
            {
                string trimmed = line.Trim();
                if (trimmed.Length == 0)
                    continue;

                text = trimmed;
                break;
            }

            string result = owner.Length > 0 ? $"{owner}: {text}" : text;
            if (result.Length <= MaxMessageLength)
                return result;

            return result.Substring(0, MaxMessageLength) + "…";
        }
    }
}
