using System;
using System.Collections.Concurrent;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// The panel's operator log: messages for the user (070 sends each new one to the clients and
    /// gives the whole list on request). Each message also goes to the program's log file.
    /// </summary>
    public static class PanelLog
    {
        private static readonly ConcurrentQueue<LogMessage> Messages = new ConcurrentQueue<LogMessage>();

        public static PanelLogDetails Details { get; } = new PanelLogDetails();

        public static IReadOnlyCollection<LogMessage> LogMessages => Messages;

        /// <param name="message">Text, or a format when parameters are given</param>
        public static void InfoMessage(string message, params object[] parameters)
        {
            EventsLogger.Info(nameof(PanelLog), message, parameters);
            Add(new LogMessage(LogMessageType.Info, message, parameters, null));
        }

        public static void ErrorMessage(string message, Exception exception = null, params object[] parameters)
        {
            if (exception != null)
                EventsLogger.Error(nameof(PanelLog), exception, message, parameters);
            else
                EventsLogger.Warning(nameof(PanelLog), message, parameters);
            Add(new LogMessage(LogMessageType.Error, message, parameters, exception));
        }

        private static void Add(LogMessage message)
        {
            Messages.Enqueue(message);
            Details.RaiseLastMessageChanged(message);
        }
    }

    public class PanelLogDetails
    {
        public LogMessage LastMessage { get; private set; }

        public event Action<LogMessage> LastMessageChanged;

        internal void RaiseLastMessageChanged(LogMessage message)
        {
            LastMessage = message;
            LastMessageChanged?.Invoke(message);
        }
    }

    /// <summary>
    /// One message of the operator log: its text or format (MessagePrototype) with its parameters.
    /// </summary>
    public class LogMessage
    {
        public LogMessage(LogMessageType messageType, string messagePrototype, object[] parameters, Exception exception)
        {
            MessageType = messageType;
            MessagePrototype = messagePrototype;
            Parameters = parameters;
            Exception = exception;
            Time = DateTime.Now;
        }

        public LogMessageType MessageType { get; }

        public string MessagePrototype { get; }

        public object[] Parameters { get; }

        public Exception Exception { get; }

        public DateTime Time { get; }

        public string Message => Parameters == null || Parameters.Length == 0
            ? MessagePrototype
            : string.Format(MessagePrototype, Parameters);
    }
}
