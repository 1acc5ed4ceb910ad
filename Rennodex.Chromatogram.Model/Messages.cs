using System;
using System.Collections.Generic;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>One message a plugin reported: error (with its exception) or warning (with an operation offered).</summary>
    public class Message
    {
        public bool IsError { get; set; }
        public string Text { get; set; }
        public Exception Exception { get; set; }
        public Action Action { get; set; }
    }

    /// <summary>The messages of a processing run, kept in order.</summary>
    public class Messages : List<Message>, ILog
    {
        public void Error(string message, Exception exception)
        {
            Add(new Message { IsError = true, Text = message, Exception = exception });
        }

        public void Warn(string message, Action action)
        {
            Add(new Message { Text = message, Action = action });
        }
    }
}
