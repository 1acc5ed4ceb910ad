/*
 * Lets EventsLogger write its own file through the same interfaces as any added logger. Each call
 * is forwarded to a writer from LogManager, Warning goes to Warn, and Direct writes the text at
 * LogLevel.Log.
 */
using Rennodex.Logger;

namespace Rennodex.Converter.Logger.Integration
{
    /// <summary>
    /// Передаёт сообщения EventsLogger в файл журнала Rennodex.Logger (LogManager, источник source).
    /// </summary>
    internal class LogWriterAux : IDirectLoggerAux
    {
        private readonly ILogWriter _writer;

        public LogWriterAux(string source)
        {
            // EventsLogger passes the entry assembly name as source, or its own class name when
            // there is no entry assembly.
            _writer = LogManager.GetLogWriter(source);
        }

        public void Info(string message, params object[] parameters) => _writer.Info(message, parameters);

        public void Error(string message, params object[] parameters) => _writer.Error(message, parameters);

        public void Warning(string message, params object[] parameters) => _writer.Warn(message, parameters);

        public void Debug(string message, params object[] parameters) => _writer.Debug(message, parameters);

        public void Direct(string message) => _writer.Write(LogLevel.Log, message);
    }
}
