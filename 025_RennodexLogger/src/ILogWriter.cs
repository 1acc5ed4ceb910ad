/*
 * Contract for a log sink. It has per-severity formatted methods, a generic Write taking the level
 * as a string, a collapsed variant keyed by type, and a Target description.
 */
using System;

namespace Rennodex.Logger;

public interface ILogWriter
{
    void Error(Exception exception);

    void Error(string format, params object[] arguments);

    void Warn(string format, params object[] arguments);

    void Info(string format, params object[] arguments);

    void Debug(string format, params object[] arguments);

    void Write(string level, string format, params object[] arguments);

    void WriteCollapsed(string type, string level, string format, params object[] arguments);

    string Target { get; }
}
