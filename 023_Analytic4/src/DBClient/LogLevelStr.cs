/*
 * String constants for log level names: error, warning, info and debug, plus a separate unknown
 * value.
 */
using Analytic4.Client;

namespace Analytic4.DBClient;

public static class LogLevelStr
{
    public const string error = "error";
    public const string warning = "warning";
    public const string info = "info";
    public const string debug = "debug";
    public const string unknown = "unknown";
}
