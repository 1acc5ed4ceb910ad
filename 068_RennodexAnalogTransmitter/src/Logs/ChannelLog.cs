/*
 * Writes fixed-width text logs for output channels: one file gets signal samples and a separate
 * file gets alarm lines. Open file streams are kept per channel in two dictionaries, and each
 * dictionary is also the lock that guards it. The first write for a channel creates a file named
 * by the current time under a per-device, per-channel folder and writes a header row; later writes
 * append to that stream. A background loop started by the static constructor closes every stream
 * when the calendar date changes, so the next write opens new files. Process exit closes them too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter.Logs
{
    internal static class ChannelLog
    {
        #region Constructor

        /// <summary>
        /// Subscribes the exit handler and starts the daily rotation loop once, when the type is
        /// first used.
        /// </summary>
        static ChannelLog()
        {
            AppDomain.CurrentDomain.ProcessExit += ChannelLogDestructor;
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                // Runs until the exit handler clears the flag; the loop checks the date once per
                // second.
                while (_isActual)
                {
                    Thread.Sleep(1000);
                    // Compares only the date parts, so rotation happens at the first check after
                    // local midnight, e.g. last 23:59:59, now 00:00:01 of the next day.
                    if (DateTime.Now.Date > _lastCreationDate.Date)
                    {
                        // Updated before closing so the following checks on the same day do not
                        // close the new streams again.
                        _lastCreationDate = DateTime.Now;
                        // Holding the lock keeps a SignalLog write from using a stream while it is
                        // being closed.
                        lock (Streams)
                            try
                            {
                                CloseStreams(Streams);
                            }
                            catch
                            {
                                // ignored
                            }
                        lock (AlarmStreams)
                            try
                            {
                                CloseStreams(AlarmStreams);
                            }
                            catch
                            {
                                // ignored
                            }
                    }
                }
            });
        }

        #endregion

        #region Streams

        /// <summary>
        /// Lazily filled by GetStream and emptied by CloseStreams; a channel missing here gets a
        /// new file on its next write.
        /// </summary>
        private static readonly Dictionary<OutputChannel, Stream> Streams = new();
        private static readonly Dictionary<OutputChannel, Stream> AlarmStreams = new();
        /// <summary>
        /// Used for row timestamps and for file names; it has no colons, so it can be used in a
        /// file name.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH-mm-ss";
        /// <summary>
        /// Negative widths left-align and pad each column, e.g. the timestamp is padded to 20
        /// characters.
        /// </summary>
        private const string Format = "{0,-20}{1,-30}{2,-20}{3,-5}";
        private const string AlarmFormat = "{0,-20}{1,-20}";

        /// <summary>
        /// Cleared on process exit to end the rotation loop.
        /// </summary>
        private static bool _isActual = true;
        private static DateTime _lastCreationDate = DateTime.Now;

        /// <summary>
        /// Sets the flag first so the loop stops, then closes both stream sets under their locks.
        /// </summary>
        private static void ChannelLogDestructor(object sender, EventArgs eventArgs)
        {
            _isActual = false;
            lock (Streams)
                CloseStreams(Streams);
            lock (AlarmStreams)
                CloseStreams(AlarmStreams);
        }

        /// <summary>
        /// Errors on one stream are swallowed so the rest still close. Clearing afterwards makes
        /// the next write create a fresh file.
        /// </summary>
        private static void CloseStreams(Dictionary<OutputChannel, Stream> streams)
        {
            foreach (var stream in streams)
                try
                {
                    if (stream.Value == null)
                        continue;
                    stream.Value.Flush();
                    stream.Value.Close();
                }
                catch
                {
                    // ignored
                }
            streams.Clear();
        }

        #endregion

        #region Log

        /// <summary>
        /// The lock is held across stream lookup or creation and the write, so rotation cannot
        /// interleave. If no stream can be opened, the sample is dropped silently.
        /// </summary>
        public static void SignalLog(this OutputChannel channel)
        {
            lock (Streams)
            {
                var stream = GetStream(channel);
                if (stream == null)
                    return;
                // Unit text comes from the TypeConverter registered for the ChannelRange value.
                var unitString = TypeDescriptor.GetConverter(channel.ChannelRange).ConvertToString(channel.ChannelRange);
                // The writer is not disposed because disposing a StreamWriter closes the shared
                // stream; the Flush below pushes the line out instead.
                var writer = new StreamWriter(stream);
                // Invariant culture keeps '.' as the decimal separator whatever the machine locale
                // is.
                writer.WriteLine(Format, DateTime.Now.ToString(DateFormat),
                    channel.SignalValue.ToString(CultureInfo.InvariantCulture),
                    channel.OutputValue.ToString(CultureInfo.InvariantCulture), unitString);
                writer.Flush();
            }
        }

        /// <summary>
        /// Same pattern as SignalLog, but it uses the alarm streams and their own lock.
        /// </summary>
        public static void AlarmLog(this OutputChannel channel, string alarm)
        {
            lock (AlarmStreams)
            {
                var stream = GetAlarmStream(channel);
                if (stream == null)
                    return;
                var writer = new StreamWriter(stream);
                writer.WriteLine(AlarmFormat, DateTime.Now.ToString(DateFormat), alarm);
                writer.Flush();
            }
        }

        /// <summary>
        /// Returns the cached stream or creates a new file. FileMode.Create truncates any file of
        /// the same name, and FileShare.Read lets other readers open it. On any failure, including
        /// a null path, the error is logged and null is returned without caching, so the next call
        /// tries again.
        /// </summary>
        private static Stream GetAlarmStream(this OutputChannel channel)
        {
            try
            {
                if (AlarmStreams.TryGetValue(channel, out var stream))
                    return stream;
                stream = new FileStream(AlarmFilePath(channel), FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                var writer = new StreamWriter(stream);
                // nameof yields the literal identifiers "Date" and "Crash", not the localized
                // resource text.
                writer.WriteLine(AlarmFormat,
                    nameof(Properties.Resources.Date),
                    nameof(Properties.Resources.Crash));
                writer.Flush();
                AlarmStreams[channel] = stream;
                return stream;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(ChannelLog), ex, "{DDCA4E5F-F37F-4C72-B8F2-4F9D7A9122F7}");
                return null;
            }
        }

        /// <summary>
        /// Same as GetAlarmStream, but it writes the four-column header for signal samples.
        /// </summary>
        private static Stream GetStream(this OutputChannel channel)
        {
            try
            {
                if (Streams.TryGetValue(channel, out var stream))
                    return stream;
                stream = new FileStream(FilePath(channel), FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                var writer = new StreamWriter(stream);
                writer.WriteLine(Format,
                    nameof(Properties.Resources.Date),
                    nameof(Properties.Resources.Concentration),
                    nameof(Properties.Resources.OutputSignal),
                    nameof(Properties.Resources.Unit));
                writer.Flush();
                Streams[channel] = stream;
                return stream;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(ChannelLog), ex, "{DDCA4E5F-F37F-4C72-B8F2-4F9D7A9122F7}");
                return null;
            }
        }

        /// <summary>
        /// Builds &lt;log folder&gt;/E1241Log&lt;IP text&gt;/Channel&lt;number&gt;; a null Ip
        /// leaves just "E1241Log". CreateDirectory also creates missing parent folders. Returns
        /// null on failure.
        /// </summary>
        private static string FolderPath(this OutputChannel channel)
        {
            try
            {
                var path = Path.Combine(
                    EventsLogger.GetLogFolder(),
                    "E1241Log" + channel.AnalogDevice.Connection.Ip?.ToString(),
                    "Channel" + channel.Number.ToString()
                );
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(ChannelLog), ex, "{E1A599AF-2E5B-4AC4-9A3F-C9C74A448803}");
                return null;
            }
        }

        /// <summary>
        /// A null folder makes Path.Combine throw; the exception is caught here and null is
        /// returned. Two files created within the same second share a name.
        /// </summary>
        private static string FilePath(this OutputChannel channel)
        {
            try
            {
                var folder = FolderPath(channel);
                return Path.Combine(folder, $"{DateTime.Now.ToString(DateFormat)}.log");
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(ChannelLog), ex, "{8D99D237-4F4D-40EC-9168-11C870EAB5AB}");
                return null;
            }
        }

        private static string AlarmFilePath(this OutputChannel channel)
        {
            try
            {
                // Alarm files go in an Alarms subfolder of the channel folder.
                var folder = Path.Combine(FolderPath(channel), "Alarms");
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                return Path.Combine(folder, $"{DateTime.Now.ToString(DateFormat)}.log");
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(ChannelLog), ex, "{9DF674FC-800E-4FE7-AE68-0BA136DF432C}");
                return null;
            }
        }

        #endregion
    }
}
