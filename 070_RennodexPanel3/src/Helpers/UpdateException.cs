/*
 * Exception subclass that adds only a message constructor, so callers can catch it by type.
 */
using System;

namespace Rennodex.Panel3.Helpers
{
    public class UpdateException : Exception
    {
        public UpdateException(string message) : base(message)
        {
        }
    }
}
