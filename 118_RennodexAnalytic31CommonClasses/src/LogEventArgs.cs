using System;

namespace Rennodex.Analytic31.CommonClasses
{
    public delegate void LogEvent(object sender, LogEventArgs args);

    /// <summary>
    /// One log message: text and type, or an exception.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        public const string Error = "Error";
        public const string Info = "Info";

        public Exception Exception { get; private set; }
        public string Text { get; private set; }
        public string Type { get; private set; }
        /// <summary>Set when the exception was raised while a chromatogram was being processed.</summary>
        public bool IsProcessing { get; private set; }
        /// <summary>Messages of one group are shown collapsed under one line.</summary>
        public string CollapsedGroup { get; set; }

        public LogEventArgs(Exception ex, bool isProcessing = false)
        {
            Exception = ex;
            Text = ex == null ? null : ex.Message;
            Type = Error;
            IsProcessing = isProcessing;
        }

        public LogEventArgs(string text, string type = null)
        {
            Text = text;
            Type = string.IsNullOrEmpty(type) ? Info : type;
        }
    }

    /// <summary>
    /// Aggregate taken over the numbers found along a property path (Common.GetCollectionValue).
    /// </summary>
    public enum CollectionFunction
    {
        Sum,
        Avg,
        Min,
        Max
    }
}
