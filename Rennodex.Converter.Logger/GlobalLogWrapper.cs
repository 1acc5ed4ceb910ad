/*
 * Keeps a Rennodex.Logger file for the program and lets EventsLogger reach it as an added logger.
 * Each write calls CheckTime first. Once a full day has passed since the current writer was made,
 * CheckTime notes the switch in the old file, builds a new writer through Initialize and records
 * where the new file continues from. Initialize also starts a cleanup of old files on a pool
 * thread.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Logger;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Глобальный лог программы: файл Rennodex.Logger в каталоге по имени программы. Раз в сутки
    /// переходит на новый файл и удаляет файлы старше storeDays дней.
    /// </summary>
    public class GlobalLogWrapper : ILoggerAux
    {
        private readonly int _storeDays;
        private readonly string _suffix;
        private readonly string _logFolder;
        private ILogWriter _globalLogger;
        private DateTime _creationTime;

        public GlobalLogWrapper(int storeDays) : this(storeDays, null)
        {
        }

        public GlobalLogWrapper(int storeDays, string suffix)
        {
            _storeDays = storeDays;
            _suffix = suffix;
            // CodeBase is a URI string, and only its last segment without the extension is kept.
            // For example, a code base ending in App.exe gives the folder App.
            _logFolder = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().GetName().CodeBase);
            Initialize();
        }

        private void Initialize()
        {
            (_globalLogger as IDisposable)?.Dispose();
            _globalLogger = LogManager.GetLogWriter(_logFolder, _suffix);
            _creationTime = DateTime.Now;
            // The sweep runs on a pool thread so that construction and rollover don't wait for it.
            // Any exception it throws is swallowed, so a failed cleanup never reaches the caller
            // that is logging.
            ThreadPool.QueueUserWorkItem(x =>
            {
                try
                {
                    LogManager.Sweep(_logFolder, false, _storeDays);
                }
                catch { }
            });
        }

        public void Info(string message, params object[] parameters)
        {
            CheckTime();
            _globalLogger.Info(message, parameters);
        }

        public void Error(string message, params object[] parameters)
        {
            CheckTime();
            _globalLogger.Error(message, parameters);
        }

        /// <summary>
        /// The interface's Warning maps to the writer's Warn.
        /// </summary>
        public void Warning(string message, params object[] parameters)
        {
            CheckTime();
            _globalLogger.Warn(message, parameters);
        }

        public void Debug(string message, params object[] parameters)
        {
            CheckTime();
            _globalLogger.Debug(message, parameters);
        }

        private void CheckTime()
        {
            // The lock on this instance keeps concurrent callers from rolling over twice.
            lock (this)
            {
                // TimeSpan.Days counts whole days only. An age of 23 h 59 min gives 0 and keeps
                // the file, while 24 h gives 1 and starts a new one.
                if ((DateTime.Now - _creationTime).Days < 1) return;
                _globalLogger.Info("Превышен лимит записи лога в текущий файл. Переходим на следующий.");
                // The old creation time is saved first because Initialize overwrites it.
                var oldTime = _creationTime;
                Initialize();
                _globalLogger.Info("Продолжение лога от {0}", oldTime);
            }
        }
    }
}
