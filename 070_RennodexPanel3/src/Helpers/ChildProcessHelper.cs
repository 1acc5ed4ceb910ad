/*
 * Gathers live information about the panel's child processes: instrument profile processes from
 * ProfileLauncher, and emulator or player processes from EmulatorLauncher. GetChildren merges both
 * into ChildProcessInfo records sorted by port, and GetPorts returns the ports of those still
 * running. Describe and IsRunning turn processes that exited or can no longer be queried into null
 * or false instead of throwing. Close, Kill and GetId act on single processes and swallow the
 * exceptions raised once a process is gone.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel3.Communication;
using Rennodex.Panel3.Controllers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace Rennodex.Panel3.Helpers;

/// <summary>
/// Сведения о порождённых процессах панели: профили приборов и эмуляторы.
/// </summary>
static class ChildProcessHelper
{
    /// <summary>
    /// Values written to ChildProcessInfo.Kind.
    /// </summary>
    public const string Profile = "Profile";
    public const string Emulator = "Emulator";
    public const string Player = "Player";

    /// <summary>Сводная коллекция всех выживших процессов панели.</summary>
    public static ChildProcessInfo[] GetChildren()
    {
        List<ChildProcessInfo> items = new();
        foreach (ProcessMetaData data in ProfileLauncher.GetActiveProcesses())
        {
            // Describe returns null for exited processes, so they are skipped rather than reported
            // with stale data.
            ChildProcessInfo info = Describe(data.Process);
            if (info == null)
            {
                continue;
            }
            info.Kind = Profile;
            info.ProfileId = data.ProfileId;
            info.Name = AggregatorProfileManager.Profiles[data.ProfileId]?.Name;
            info.UserId = data.UserId;
            info.AnlUrl = data.AnlUrl;
            info.Port = data.Port;
            items.Add(info);
        }
        foreach (EmulatorProcessMetaData meta in EmulatorLauncher.GetEmulators())
        {
            ChildProcessInfo info = Describe(meta.process);
            if (info == null)
            {
                continue;
            }
            // Entries with the player flag are reported as Player; GcPort carries the emulator's
            // own port, while Port holds the server port.
            info.Kind = meta.player ? Player : Emulator;
            info.Name = meta.config;
            info.Port = meta.serverPort;
            info.GcPort = meta.emulatorPort;
            items.Add(info);
        }
        // Profiles and emulators end up interleaved by port, with no grouping by kind.
        return items.OrderBy(c => c.Port).ToArray();
    }

    /// <summary>Порты всех работающих процессов панели.</summary>
    public static int[] GetPorts()
    {
        IEnumerable<int> profilePorts = from p in ProfileLauncher.GetActiveProcesses()
                                        where IsRunning(p.Process)
                                        select p.Port;
        IEnumerable<int> emulatorPorts = from e in EmulatorLauncher.GetEmulators()
                                         where IsRunning(e.process)
                                         select e.serverPort;
        // Ports of zero or less are dropped and duplicates collapsed: profile ports 5001 and 0
        // plus emulator port 5001 give just [5001].
        return profilePorts.Concat(emulatorPorts).Where(p => p > 0).Distinct().ToArray();
    }

    private static bool IsRunning(Process process)
    {
        try
        {
            // HasExited throws when the object is not tied to a process; that case counts as not
            // running.
            return process != null && !process.HasExited;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Запрос на корректное закрытие профиля или эмулятора по pid.</summary>
    public static bool Close(int pid)
    {
        // Short-circuits: the emulator launcher is asked only when the profile launcher returns
        // false for the pid.
        return ProfileLauncher.Close(pid) || EmulatorLauncher.CloseByPid(pid);
    }

    public static int GetId(Process process)
    {
        try
        {
            return process?.Id ?? -1;
        }
        catch (InvalidOperationException)
        {
            return -1; // процесс уже был освобождён
        }
    }

    public static void Kill(Process process)
    {
        try
        {
            // An exited process is left alone and not waited on; a null process throws here and is
            // logged by the general catch.
            if (process.HasExited)
            {
                return;
            }
            process.Kill(true); // вместе с потомками
        }
        catch (InvalidOperationException)
        {
            return; // процесс уже был освобождён
        }
        catch (Exception ex)
        {
            EventsLogger.Error(nameof(ChildProcessHelper), ex);
            return;
        }
        // Waits up to 5 seconds for the process tree to go; a timeout is not reported.
        try
        {
            process.WaitForExit(5000);
        }
        catch (InvalidOperationException)
        {
        }
    }

    private static ChildProcessInfo Describe(Process process)
    {
        try
        {
            if (process == null || process.HasExited)
            {
                return null;
            }
            // Refresh discards cached values so the memory figure is current.
            process.Refresh();
            // StartTime uses the sortable "s" format (local time, no zone); Memory is private
            // bytes in MiB, e.g. 52428800 bytes gives 50.0.
            return new ChildProcessInfo
            {
                Pid = process.Id,
                StartTime = process.StartTime.ToString("s", CultureInfo.InvariantCulture),
                Memory = process.PrivateMemorySize64 / (1024.0 * 1024.0)
            };
        }
        catch
        {
            return null; // процесс завершился между запросом и чтением
        }
    }
}
