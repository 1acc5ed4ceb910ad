using System;

namespace Rennodex.ModBus.Helpers;

/// <summary>
/// Runs changes of the server's client list one at a time: the accept thread and the read
/// callbacks change it from different threads.
/// </summary>
public static class ModBusThreadHelper
{
    private static readonly object Sync = new();

    public static void Invoke(Action action)
    {
        lock (Sync)
        {
            action();
        }
    }
}
