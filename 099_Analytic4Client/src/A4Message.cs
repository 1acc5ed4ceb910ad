/*
 * Holds an immutable message text with an info, warning or error severity. The private constructor
 * means messages are created only through Create or the Info, Warning and Error shortcuts, which
 * pass their fixed type on to Create.
 */
using System;

namespace Analytic4.Client
{
    public enum A4MessageType
    {
        Info,
        Warning,
        Error
    }

    public class A4Message
    {
        public static A4Message Create(A4MessageType type, string text)
        {
            return new A4Message(type, text);
        }
        public static A4Message Warning(string text)
        {
            return Create(A4MessageType.Warning, text);
        }
        public static A4Message Error(string text)
        {
            return Create(A4MessageType.Error, text);
        }
        public static A4Message Info(string text)
        {
            return Create(A4MessageType.Info, text);
        }
        private A4Message(A4MessageType type, string text)
        {
            this.Type = type;
            this.Text = text;
        }


        /// <summary>
        /// Private setters keep Type and Text fixed after construction, and Text is stored exactly
        /// as given, null included.
        /// </summary>
        public A4MessageType Type { get; private set; }
        public string Text { get; private set; }
    }
}
