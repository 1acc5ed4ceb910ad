/*
 * Runs a background loop that prunes the diagnostic directory once a day. Subfolders whose name
 * matches no known profile id are deleted outright. For each remaining profile, every channel
 * subfolder loses all its .result files and any .gz archive older than the profile's
 * DiagnosticStorageTime in days. Start and Stop share two static flags: Start launches a worker
 * only when none is running, and Stop only clears the flag that the loop checks between passes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public static class DiagnosticCleanerEx
    {
        /// <summary>
        /// This is the loop condition, and it is cleared by Stop.
        /// </summary>
        private static bool _isActual;
        /// <summary>
        /// Stays set while a worker runs, so a second Start does not launch another one.
        /// </summary>
        private static bool _isRunning;

        public static void Start()
        {
            // Because this is set before the running check, a Start that follows a Stop keeps an
            // already sleeping worker going.
            _isActual = true;
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;
            _isActual = true;
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                while (_isActual)
                {
                    // Profiles are snapshotted once per pass, so a profile added later is seen on
                    // the next pass.
                    var profiles = AggregatorProfileManager.Profiles.ToArray();
                    var diagnosticDirectory = DiagnosticWriterEx.DiagnosticDirectory;
                    if (!Directory.Exists(diagnosticDirectory))
                    {
                        Directory.CreateDirectory(diagnosticDirectory);
                    }

                    var dirs = Directory.EnumerateDirectories(diagnosticDirectory);
                    foreach (var dir in dirs)
                    {
                        try
                        {
                            // The top-level folder name is taken as the profile id.
                            var profileId = Path.GetFileName(dir);

                            var profile = profiles.FirstOrDefault(p => p.Id == profileId);
                            if (profile == null)
                            {
                                // The recursive delete removes all channel folders of a profile
                                // that is no longer known.
                                Directory.Delete(dir, true);
                                continue;
                            }

                            var channels = Directory.EnumerateDirectories(dir);
                            foreach (var channel in channels)
                            {
                                // These are the temporary outputs of
                                // DiagnosticReaderEx.GetChannelSamples, and they are deleted on
                                // every pass regardless of age.
                                var results = Directory.EnumerateFiles(channel, "*.result");
                                foreach (var result in results)
                                {
                                    try
                                    {
                                        File.Delete(result);
                                    }
                                    catch (Exception ex)
                                    {
                                        EventsLogger.Error(nameof(DiagnosticCleanerEx), ex, "{3639b344-761c-42b5-a377-5eb7826c5f34}");
                                    }
                                }

                                var files = Directory.EnumerateFiles(channel, "*.gz");
                                foreach (var file in files)
                                {
                                    try
                                    {
                                        var fileInfo = new FileInfo(file);
                                        // For example, with a storage time of 7 days, an archive
                                        // created 8 days ago is past its creation time plus 7 days
                                        // and is deleted; one created 6 days ago is kept.
                                        if (fileInfo.CreationTime + TimeSpan.FromDays(profile.DiagnosticStorageTime) <
                                            DateTime.Now)
                                        {
                                            File.Delete(file);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        EventsLogger.Error("DiagnosticCleaner", ex,
                                            "{c0657b9e-0aef-4b5e-8409-d7c85cd74a1d}");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            EventsLogger.Error("DiagnosticCleaner", ex, "{e0809595-24ce-4ed9-ab10-5746a4e414bb}");
                        }
                    }

                    // The flag is checked only after this sleep, so Stop can take effect up to a
                    // day later.
                    Thread.Sleep(TimeSpan.FromDays(1));
                }

                _isRunning = false;
            });
        }

        public static void Stop()
        {
            _isActual = false;
        }
    }
}
