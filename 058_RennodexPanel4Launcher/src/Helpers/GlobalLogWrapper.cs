using System;
using System.Reflection;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Logger;

namespace Rennodex.Panel4.Launcher.Helpers
{
    /// <summary>
    /// Класс-обёртка для глобального лога
    /// </summary>
    public class GlobalLogWrapper : ILoggerAux
    {
        /// <summary>
        /// Log wrapper that switches to a new file once the current one is at least a day old and
        /// removes files older than StoreDays.
        /// </summary>
        private readonly string _suffix;
        private ILogWriter _globalLogger;
        private DateTime _creationTime;
        private readonly string _logFolder;
        private int _storeDays = 30;

        /// <summary>
        /// Создать экземпляр класса
        /// </summary>
        public GlobalLogWrapper(int storeDays, string suffix)
        {
            _suffix = suffix;
            StoreDays = storeDays;
            // The log folder name is the entry executable's file name without extension, taken
            // from CodeBase.
            _logFolder = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().GetName().CodeBase);
            Initialize();
            // The last instance created becomes Current.
            Current = this;
        }

        /// <summary>
        /// Инициализировать
        /// </summary>
        private void Initialize()
        {
            (_globalLogger as IDisposable)?.Dispose();
            // The previous writer is disposed just before this, so each rotation leaves one open
            // writer.
            _globalLogger = LogManager.GetLogWriter(_logFolder, _suffix);
            _creationTime = DateTime.Now;
            // Old logs are swept in the background so rotation does not block the caller; sweep
            // errors are swallowed on purpose.
            ThreadPool.QueueUserWorkItem(x => 
            { 
                try
                {
                    LogManager.Sweep(_logFolder, false, StoreDays);
                }
                catch { }
            });
        }

        /// <summary>
        /// Время хранения логов
        /// </summary>
        private int StoreDays
        {
            get => _storeDays;
            set => _storeDays = value;
        }

        /// <summary>
        /// Сменить время хранения логов
        /// </summary>
        /// <param name="storeDays"></param>
        public void ChangeStoreDays(int storeDays)
        {
            // This note goes into the old file; the version and continuation notes below go into
            // the new one.
            _globalLogger.Info("Изменены условия хранения логов. Переход на новый файл.");
            StoreDays = storeDays;
            var oldTime = _creationTime;
            Initialize();
            _globalLogger.Info(GetVersionMessage());
            _globalLogger.Info("Продолжение лога от {0}", oldTime);
        }

        /// <summary>
        /// Записать информационное сообщение
        /// </summary>
        /// <param name="message"></param>
        /// <param name="parameters"></param>
        public void Info(string message, params object[] parameters)
        {
            CheckTime();
            _globalLogger.Info(message, parameters);
        }

        /// <summary>
        /// Записать сообщение об ошибке
        /// </summary>
        /// <param name="message"></param>
        /// <param name="parameters"></param>
        public void Error(string message, params object[] parameters)
        {
            CheckTime();
            _globalLogger.Error(message, parameters);
        }

        /// <summary>
        /// Записать предупреждающее сообщение
        /// </summary>
        /// <param name="message"></param>
        /// <param name="parameters"></param>
        public void Warning(string message, params object[] parameters)
        {
            CheckTime();
            _globalLogger.Warn(message, parameters);
        }

        /// <summary>
        /// Записать сообщение для отладки
        /// </summary>
        /// <param name="message"></param>
        /// <param name="parameters"></param>
        public void Debug(string message, params object[] parameters)
        {
            CheckTime();
            _globalLogger.Debug(message, parameters);
        }

        /// <summary>
        /// Записать сообщение лога
        /// </summary>
        /// <param name="message"></param>
        public void LogMessage(string message)
        {
            // Only rotates; the message itself is not written.
            CheckTime();
        }
        
        /// <summary>
        /// Получить информацию о номере версии
        /// </summary>
        private static string GetVersionMessage()
        {
            var assembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly can be null when hosted from unmanaged code; the caller then logs
            // null.
            if (assembly == null) return null;
            var n = assembly.GetName();
            return $"Assembly: {n.Name}, Version : {n.Version}";
        }

        /// <summary>
        /// Проверить время
        /// </summary>
        private void CheckTime()
        {
            // Locking serialises rotation so two threads cannot both see an expired file and
            // rotate twice.
            lock (this)
            {
                // Days counts whole days only: after 23 h 59 min nothing happens, after 24 h the
                // file rotates.
                if ((DateTime.Now - _creationTime).Days < 1) return;
                _globalLogger.Info("Превышен лимит записи лога в текущий файл. Переходим на следующий.");
                var oldTime = _creationTime;
                Initialize();
                _globalLogger.Info(GetVersionMessage());
                _globalLogger.Info("Продолжение лога от {0}", oldTime);
            }
        }

        public static GlobalLogWrapper Current { get; private set; }

        /// <summary>
        /// Получить путь файла текущего лога
        /// </summary>
        public string GetCurrentLogFile()
        {
            return _globalLogger?.Target;
        }
    }
}
