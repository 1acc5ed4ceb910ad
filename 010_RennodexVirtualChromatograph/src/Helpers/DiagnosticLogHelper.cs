/*
 * Keeps one pair of background log writers per diagnostics device, one for received traffic and
 * one for sent traffic. Each frame is written as a direction marker, its bytes in hex and a
 * message. The first Write for a device creates the pair and queues a sweep of both log folders.
 * DestroyWriter disposes the pair and removes it, so a later Write for that device starts a fresh
 * pair.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using Rennodex.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.Helpers
{
    internal class DiagnosticLogHelper
    {
        private readonly ConcurrentDictionary<ILcDiagnosticsLogSupport, AsyncLogWriter[]> _writers = new ConcurrentDictionary<ILcDiagnosticsLogSupport, AsyncLogWriter[]>();

        private string _logFolder;

        public void Write(ILcDiagnosticsLogSupport device, DiagnosticType dignosticType, ArraySegment<byte> data, string message)
        {
            var logWriter = GetLogWriter(device, dignosticType);
            // Example: Rx with bytes 0x01, 0xAB and message "ok" gives "<<<<< 01 AB ok". Any type
            // other than Rx gets the ">>>>>" marker instead.
            logWriter.Write(string.Format(dignosticType==DiagnosticType.Rx ? "<<<<< {0} {1}" : ">>>>> {0} {1}", string.Join(" ", data.Array.Skip(data.Offset).Take(data.Count).Select(b => b.ToString("X2"))),
                message));
        }

        private AsyncLogWriter GetLogWriter(ILcDiagnosticsLogSupport device, DiagnosticType diagnosticType)
        {
            // The lock makes lookup and insertion one step, so concurrent first writes for a
            // device create only one writer pair and its two threads.
            lock (_writers)
            {
                AsyncLogWriter[] asyncLogWriters;
                if (!_writers.TryGetValue(device, out asyncLogWriters))
                {
                    var folderRx = GetLogFolder(device, DiagnosticType.Rx);
                    var folderTx = GetLogFolder(device, DiagnosticType.Tx);
                    PanelThreadHelper.QueueUserWorkItem(() =>
                    {
                        LogManager.Sweep(folderRx, true,7);
                        LogManager.Sweep(folderTx,true,7);
                    });
                    asyncLogWriters = new[]
                    {
                        new AsyncLogWriter(LogManager.GetLogWriter(folderRx), device.Id + " RX"),
                        new AsyncLogWriter(LogManager.GetLogWriter(folderTx), device.Id+ " TX")
                    };
                    _writers[device] = asyncLogWriters;
                }
                // The array order matches the enum ordinals, with Rx at 0 and Tx at 1.
                return asyncLogWriters[(int) diagnosticType];
            }
        }

        private string GetLogFolder(ILcDiagnosticsLogSupport device, DiagnosticType diagnosticType)
        {
            // The root folder is computed once and cached. Example path:
            // CommonApplicationData\Rennodex\Logs\<entry assembly>\<device Id>\Rx.
            return Path.Combine(_logFolder
                                      ?? (_logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rennodex", "Logs",
                                          Assembly.GetEntryAssembly().GetName().Name)),
                device.Id, diagnosticType.ToString());
        }

        /// <summary>
        /// Holding the same lock as GetLogWriter keeps a writer from being handed out while its
        /// pair is being disposed and removed.
        /// </summary>
        public void DestroyWriter(ILcDiagnosticsLogSupport device)
        {
            lock (_writers)
            {
                AsyncLogWriter[] writers;
                if (_writers.TryGetValue(device, out writers))
                {
                    foreach (var disposable in writers.OfType<IDisposable>())
                    {
                        disposable.Dispose();
                    }
                    _writers.TryRemove(device, out writers);
                }
            }
        }
    }
}
