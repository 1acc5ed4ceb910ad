namespace Rennodex.Converter.Logger
{
    /// <summary>
    /// Дополнительный журнал, которому EventsLogger передаёт каждое сообщение.
    /// </summary>
    public interface ILoggerAux
    {
        void Info(string message, params object[] parameters);

        void Error(string message, params object[] parameters);

        void Warning(string message, params object[] parameters);

        void Debug(string message, params object[] parameters);
    }

    /// <summary>
    /// Дополнительный журнал, который принимает и строки без оформления (EventsLogger.Direct).
    /// </summary>
    public interface IDirectLoggerAux : ILoggerAux
    {
        void Direct(string message);
    }
}
