/*
 * Copies a LogMessage into a LogMessageProxy, turning the prototype and parameters into strings.
 */
using Rennodex.Panel.Common;
using System.Linq;

namespace Rennodex.Panel3.Model;

public class LogMessageProxy
{
    public string Message { get; set; }

    public string MessageProtoType { get; set; }

    public string[] Parameters { get; set; }

    public LogMessageType MessageType { get; set; }

    public DateTime Time { get; set; } 
}

public static class LogMessageHelper
{
    public static LogMessageProxy ToMessageProxy(this LogMessage source)
    {
        // Dots are stripped from the prototype, so "A.B" becomes "AB". Each parameter is
        // concatenated with "", so null becomes "" and other values become their ToString text. A
        // null prototype or parameter array stays null.
        return new LogMessageProxy()
        {
            Message = source.Message,
            MessageType = source.MessageType,
            Time = source.Time,
            MessageProtoType = source.MessagePrototype?.Replace(".", ""),
            Parameters = source.Parameters?.Select(p => p + "" ?? "").ToArray()
        };
    }
}
