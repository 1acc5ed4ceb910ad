/*
 * Keeps one process-wide registry of the ports each started Process holds, set through the indexer
 * and removed either explicitly or by GetAllPorts once a process has exited; each change is
 * logged.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel3.Helpers;

internal class ProcessPortsManager
{
    public static ProcessPortsManager Instance { get; } = new();

    private readonly ConcurrentDictionary<Process, int[]> _processes = new();

    public int[] this[Process process]
    {
        // Returns null for a process that is not registered.
        get => _processes.TryGetValue(process, out int[]? ports) ? ports : null!;
        set
        {
            _processes[process] = value;
            EventsLogger.Info(this, $"Порты занял: {string.Join("; ", value)}");
        }
    }

    public int[] GetAllPorts()
    {
        // The lock serializes GetAllPorts callers only; the indexer and RemoveProcess do not take
        // it.
        lock (_processes)
        {
            foreach (var process in _processes.Keys.Where(p => p.HasExited))
            {
                RemoveProcess(process);
            }

            return _processes.Values.SelectMany(v => v).ToArray();
        }
    }

    public void RemoveProcess(Process process)
    {
        _processes.TryRemove(process, out var ports);
        EventsLogger.Info(this, $"Порты освободил: {string.Join("; ", ports ?? Array.Empty<int>())}");
    }
}
