/*
 * Passes log calls to a writer from LogManager and moves to a new writer once the current one is a
 * day old. Each move disposes the old writer if it is disposable and gets a new one for a folder
 * named after the entry assembly. It also resets the creation time and queues a sweep of files
 * older than StoreDays. After a move, the new file starts with the assembly version and the
 * previous creation time.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

using Rennodex.Converter.Logger;
using Rennodex.Logger;

namespace ModBusService.Helpers
{
    /// <summary>
    /// Глобальный лог.
    /// </summary>
    internal class GlobalLogWrapper : ILoggerAux
    {
        private int _storeDays = 30;

        private ILogWriter _globalLogger;

        private DateTime _creationTime;

        private readonly string _logFolder;

        public GlobalLogWrapper(int storeDays)
        {
            this.StoreDays = storeDays;
            // The folder is the entry assembly's file name without extension, so
            // ".../ModBusService.exe" gives "ModBusService".
            _logFolder = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().GetName().CodeBase);
            Initialize();
        }

        private void Initialize()
        {
            if (_globalLogger is IDisposable)
            {
                ((IDisposable)_globalLogger).Dispose();
            }
            _globalLogger = LogManager.GetLogWriter(_logFolder, null);
            _creationTime = DateTime.Now;

            // The sweep runs on the thread pool so logging does not wait for it. Its exceptions
            // are swallowed, so a failed cleanup stays silent.
            ThreadPool.QueueUserWorkItem(e => //При смене дня запускаем очистку старых файлов.
                {
                    try
                    {
                        LogManager.Sweep(_logFolder, false, StoreDays);
                    }
                    catch
                    {
                    }
                });
        }

        private int StoreDays
        {
            set
            {
                _storeDays = value;
            }
            get
            {
                return _storeDays;
            }
        }

        public void ChangeStoreDays(int storeDays)
        {
            _globalLogger.Info("Изменены условия хранения логов. Переход на новый файл.");
            // This is set before Initialize because the queued sweep reads StoreDays.
            StoreDays = storeDays;
            var oldCreationTime = _creationTime;
            this.Initialize();
            _globalLogger.Info(GetVersionMessage());
            _globalLogger.Info("Продолжение лога от {0}", oldCreationTime);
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

        public void Warning(string message, params object[] parameters)
        {
            _globalLogger.Warn(message, parameters);
        }

        public void Debug(string message, params object[] parameters)
        {
            CheckTime();
            _globalLogger.Debug(message, parameters);
        }

        public void LogMessage(string message)
        {
            // Only the age check runs here; the message text is not written.
            CheckTime();
        }

        private void CheckTime()
        {
            // Locking makes concurrent callers that find an old writer roll over only once.
            lock (this)
            {
                // Days counts whole days, so a writer created at 10:00 is replaced by the first
                // call at or after 10:00 the next day.
                if ((DateTime.Now - _creationTime).Days < 1)
                {
                    return;
                }
                _globalLogger.Info("Превышен лимит записи лога в текущий файл. Переходим на следующий.");
                // This is saved before Initialize resets it, so the new file can name when the
                // previous one began.
                var oldCreationTime = _creationTime;
                Initialize();
                _globalLogger.Info(GetVersionMessage());
                _globalLogger.Info("Продолжение лога от {0}", oldCreationTime);
            }
        }

        private static string GetVersionMessage()
        {
            var assm = Assembly.GetEntryAssembly();
            if (assm == null)
            {
                // With no entry assembly, the caller logs a null message.
                return null;
            }
            var assmName = assm.GetName();
            return string.Format("Assembly: {0}, Version : {1}", assmName.Name,
                                 assmName.Version);
        }
    }
}
