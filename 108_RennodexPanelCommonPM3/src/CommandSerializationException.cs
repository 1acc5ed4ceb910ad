/*
 * Error type raised when bytes cannot be parsed into a command.
 */
using System;

namespace Rennodex.Panel.CommonPM3
{
    public class CommandSerializationException : ApplicationException
    {
        public CommandSerializationException(string message) : base(message)
        {
        }
    }
}
