/*
 * Log message levels Info, Error and Warning, numbered 0 to 2.
 */
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    public enum LogMessageType
    {
        Info,
        Error,
        Warning
    }
}
