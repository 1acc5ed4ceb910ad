/*
 * Keeps a map from profile id to the child process that serves it, and works out whether a profile
 * is still served. Connect runs under a lock on that map. It reuses the live entry for the same
 * user, refuses a live entry held by another user or kills it when forced, and otherwise picks a
 * free port and starts a new process. The new process gets an argument list built from the
 * profile, user, token and server addresses. Entries whose process has exited are dropped when
 * they are next looked up, and Remove releases each dropped entry's ports from ProcessPortsManager
 * so the map and the port registry stay in step.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel3.Helpers;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// Runs each connected profile in a child process of this program in Slave mode
    /// (ProfileId=...), on a port of its own from the global port range, the way
    /// <see cref="EmulatorLauncher"/> runs emulators. One process per profile.
    /// </summary>
    internal static class ProfileLauncher
    {
        /// <summary>
        /// Keyed by profile id, so each profile has at most one entry. Entries leave only through
        /// Remove.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ProcessMetaData> Processes = new();

        /// <summary>
        /// Profiles whose process is still running.
        /// </summary>
        public static string[] ConnectedProfiles =>
            GetActiveProcesses().Select(p => p.ProfileId).ToArray();

        public static ProcessMetaData[] GetActiveProcesses()
        {
            // Exited entries are pruned first, so the result holds only processes that were
            // running when they were checked.
            foreach (var exited in Processes.Where(p => !IsRunning(p.Value.Process)).ToArray())
                Remove(exited.Key);
            return Processes.Values.ToArray();
        }

        public static bool IsProfileConnected(string profileId, out ProcessMetaData process)
        {
            process = null;
            // An empty id or an unknown profile gives false with process left null.
            if (string.IsNullOrEmpty(profileId) || !Processes.TryGetValue(profileId, out var p))
                return false;
            if (!IsRunning(p.Process))
            {
                Remove(profileId);
                return false;
            }
            process = p;
            return true;
        }

        /// <summary>
        /// Starts the profile's process, or finds the one already running. A profile running for
        /// another user is given up only when force is set; otherwise the result is -1.
        /// </summary>
        /// <returns>Port of the profile's process, -1 when it is used by another user.</returns>
        public static int Connect(AggregatorProfile profile, string userId, ServerInfo serverInfo, bool force, string token)
        {
            // Locking the dictionary serialises Connect calls, so two calls for the same profile
            // cannot both start a process.
            lock (Processes)
            {
                if (IsProfileConnected(profile.Id, out var running))
                {
                    // The same user, including two null user ids, gets the existing port back
                    // without a restart.
                    if (running.UserId == userId)
                        return running.Port;
                    if (!force)
                        return -1;
                    EventsLogger.Info(nameof(ProfileLauncher), $"Профиль {profile.Name} перезапускается для пользователя {userId}");
                    // Killing and removing before a port is chosen releases the old reservations,
                    // so the new process can get them.
                    ChildProcessHelper.Kill(running.Process);
                    Remove(profile.Id);
                }

                // Ports already held by any child process are passed in and excluded from the
                // search.
                var port = FreePortScaner.GetFreePort(GlobalFlagsManager.Instance.PortRange[0], 2, ProcessPortsManager.Instance.GetAllPorts());

                var psi = new ProcessStartInfo
                {
                    FileName = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Rennodex.Panel3.exe" : "Rennodex.Panel3"
                };
                // Each ArgumentList entry goes to the child as one argument, so values need no
                // quoting.
                psi.ArgumentList.Add($"ProfileId={profile.Id}");
                psi.ArgumentList.Add($"Port={port}");
                if (!string.IsNullOrEmpty(userId))
                    psi.ArgumentList.Add($"UserId={userId}");
                if (!string.IsNullOrEmpty(token))
                    psi.ArgumentList.Add($"Token={token}");
                // Addresses from serverInfo win over this process's own command line;
                // ProfileManagerChannel passes null, so the command-line values are used there.
                var pnlUrl = serverInfo?.pnl_url ?? CommandLine.pnl_url;
                if (!string.IsNullOrEmpty(pnlUrl))
                    psi.ArgumentList.Add($"pnl_url={pnlUrl}");
                var anlUrl = serverInfo?.anl_url ?? CommandLine.anl_url;
                if (!string.IsNullOrEmpty(anlUrl))
                    psi.ArgumentList.Add($"anl_url={anlUrl}");
                var authUrl = serverInfo?.auth_url ?? CommandLine.auth_url;
                if (!string.IsNullOrEmpty(authUrl))
                    psi.ArgumentList.Add($"auth_url={authUrl}");
                var logUrl = serverInfo?.log_url ?? CommandLine.log_url;
                if (!string.IsNullOrEmpty(logUrl))
                    psi.ArgumentList.Add($"log_url={logUrl}");
                // These settings have no serverInfo counterpart and are always copied from this
                // process's command line.
                if (CommandLine.DiagnosticLog)
                    psi.ArgumentList.Add("/DiagnosticLog");
                if (!string.IsNullOrEmpty(CommandLine.db_url))
                    psi.ArgumentList.Add($"db_url={CommandLine.db_url}");
                if (!string.IsNullOrEmpty(CommandLine.msg_url))
                    psi.ArgumentList.Add($"msg_url={CommandLine.msg_url}");
                if (!string.IsNullOrEmpty(CommandLine.data_dir))
                    psi.ArgumentList.Add($"data_dir={CommandLine.data_dir}");
                psi.ArgumentList.Add($"Culture={PanelThreadHelper.CultureInfo}");

                var process = new Process { StartInfo = psi };
                process.Start();

                // Written only after Start succeeds, and it replaces any entry for the profile.
                // HostIp is null when there is no pnl_url.
                Processes[profile.Id] = new ProcessMetaData
                {
                    Process = process,
                    Port = port,
                    ProfileId = profile.Id,
                    UserId = userId,
                    AnlUrl = anlUrl,
                    HostIp = string.IsNullOrEmpty(pnlUrl) ? null : LocalIpHelper.GetLocalIpFor(pnlUrl)
                };
                // Reserves both the chosen port and the next one for this process.
                ProcessPortsManager.Instance[process] = [port, port + 1];
                EventsLogger.Info(nameof(ProfileLauncher), $"Профиль {profile.Name} запущен на порту {port}");
                return port;
            }
        }

        /// <summary>
        /// Closes the profile process with this pid; false when no profile process has it.
        /// </summary>
        public static bool Close(int pid)
        {
            // When nothing matches, FirstOrDefault returns a default pair whose Value is null,
            // which the check below catches.
            var entry = Processes.FirstOrDefault(p => ChildProcessHelper.GetId(p.Value.Process) == pid);
            if (entry.Value == null)
                return false;
            EventsLogger.Info(nameof(ProfileLauncher), $"Закрываю профиль {entry.Key} на порту {entry.Value.Port}");
            ChildProcessHelper.Kill(entry.Value.Process);
            Remove(entry.Key);
            return true;
        }

        private static void Remove(string profileId)
        {
            // Ports are released only when an entry was actually removed, so removing twice does
            // nothing.
            if (Processes.TryRemove(profileId, out var p))
                ProcessPortsManager.Instance.RemoveProcess(p.Process);
        }

        private static bool IsRunning(Process process)
        {
            try
            {
                // A null process, or any exception from HasExited, counts as not running.
                return process != null && !process.HasExited;
            }
            catch
            {
                return false;
            }
        }
    }
}
