using System;
using System.Reflection;
using Rennodex.Converter.Logger.Integration;
using Rennodex.Logger;

namespace Rennodex.Converter.Logger
{
    /// <summary>
    /// Журнал событий программы. Каждое сообщение уходит в собственный файл журнала (пока CreateFile,
    /// через Rennodex.Logger в каталоге LogManager.RootPath) и во все журналы, добавленные AddAuxLogger.
    /// Формат строки: [ дата ] - [ УРОВЕНЬ источник ] : текст.
    /// </summary>
    public class EventsLogger
    {
        private static readonly object Sync = new object();
        private static ILoggerAux[] _auxLoggers = new ILoggerAux[0];
        private static LogWriterAux _fileLogger;

        /// <summary>
        /// Тот же журнал, что и у статических методов.
        /// </summary>
        public static EventsLogger Current { get; } = new EventsLogger();

        /// <summary>
        /// Писать ли собственный файл журнала. Программы, которые добавляют свой файловый журнал
        /// (GlobalLogWrapper), выключают его до первого сообщения.
        /// </summary>
        public static bool CreateFile { get; set; } = true;

        /// <summary>
        /// Приписывается в начало каждого последующего сообщения.
        /// </summary>
        public static string Prefix { get; set; }

        /// <summary>
        /// Вызывается на каждую ошибку: источник и строка журнала.
        /// </summary>
        public static event Action<object, string> OnError;

        public static void AddAuxLogger(ILoggerAux logger)
        {
            lock (Sync)
            {
                var loggers = new ILoggerAux[_auxLoggers.Length + 1];
                _auxLoggers.CopyTo(loggers, 0);
                loggers[_auxLoggers.Length] = logger;
                _auxLoggers = loggers;
            }
        }

        /// <summary>
        /// Корневой каталог журналов.
        /// </summary>
        public static string GetLogFolder()
        {
            return LogManager.RootPath;
        }

        public static void Error(object sender, Exception exception, string message = null, params object[] args)
        {
            Current.ErrorMessage(sender, exception, Format(message, args));
        }

        public static void Warning(object sender, string message, params object[] args)
        {
            Write("WARNING", sender, Format(message, args), null, (logger, text) => logger.Warning("{0}", text));
        }

        public static void Warning(object sender, Exception exception, string message = null, params object[] args)
        {
            Write("WARNING", sender, Format(message, args), exception, (logger, text) => logger.Warning("{0}", text));
        }

        public static void Info(object sender, string message, params object[] args)
        {
            Write("INFO", sender, Format(message, args), null, (logger, text) => logger.Info("{0}", text));
        }

        public static void Debug(object sender, string message, params object[] args)
        {
            Write("DEBUG", sender, Format(message, args), null, (logger, text) => logger.Debug("{0}", text));
        }

        /// <summary>
        /// Записать строку как есть, без даты, уровня и источника.
        /// </summary>
        public static void Direct(string message)
        {
            GetFileLogger()?.Direct(message);
            foreach (var logger in _auxLoggers)
                (logger as IDirectLoggerAux)?.Direct(message);
        }

        /// <summary>
        /// Записать ошибку; notify = false не сообщает о ней подписчикам OnError.
        /// </summary>
        public void ErrorMessage(object sender, Exception exception, string message, bool notify = true)
        {
            var line = Write("ERROR", sender, message, exception, (logger, text) => logger.Error("{0}", text));
            if (notify)
                OnError?.Invoke(sender, line);
        }

        private static string Format(string message, object[] args)
        {
            // Без аргументов сообщение не форматируется: фигурные скобки идентификаторов остаются как есть.
            return args == null || args.Length == 0 || message == null ? message : string.Format(message, args);
        }

        private static string GetOwner(object sender)
        {
            switch (sender)
            {
                case null: return string.Empty;
                case string name: return name;
                case Type type: return type.Name;
                default: return sender.GetType().Name;
            }
        }

        private static string Write(string level, object sender, string message, Exception exception, Action<ILoggerAux, string> write)
        {
            var owner = GetOwner(sender);
            var text = exception == null ? message
                : string.IsNullOrEmpty(message) ? exception.ToString()
                : message + Environment.NewLine + exception;
            var entry = Prefix + owner + " : " + text;
            var fileLogger = GetFileLogger();
            if (fileLogger != null)
                write(fileLogger, entry);
            foreach (var logger in _auxLoggers)
                write(logger, entry);
            return string.Format("[ {0:yyyy-MM-dd HH:mm:ss.fff} ] - [ {1} {2} ] : {3}", DateTime.Now, level, owner, text);
        }

        /// <summary>
        /// Собственный файл журнала создаётся при первом сообщении, в каталоге по имени программы.
        /// </summary>
        private static LogWriterAux GetFileLogger()
        {
            if (!CreateFile)
                return null;
            lock (Sync)
                return _fileLogger ?? (_fileLogger = new LogWriterAux(Assembly.GetEntryAssembly()?.GetName().Name ?? nameof(EventsLogger)));
        }
    }
}
