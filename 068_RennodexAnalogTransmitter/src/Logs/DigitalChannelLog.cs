/*
 * Logs the state of digital device channels through ILogWriter instances from LogManager, with one
 * writer per channel. Each writer is stored with its creation time. Log passes through CheckTime,
 * which replaces a writer older than one day, and then through GetWriter, which creates writers on
 * demand. Each new writer also queues a background LogManager.Sweep of its folder. All access
 * happens under a lock on the dictionary; CheckTime takes the same lock again inside Log, which
 * works because Monitor locks are reentrant. Process exit disposes all writers.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter.Logs
{
    internal static class DigitalChannelLog
    {
        #region Constructor

        static DigitalChannelLog()
        {
            AppDomain.CurrentDomain.ProcessExit += ChannelLogDestructor;
        }

        #endregion

        #region Streams

        /// <summary>
        /// Pairs a writer with the time it was created, which CheckTime uses for the age test.
        /// </summary>
        private class WriterContainer
        {
            public WriterContainer(ILogWriter writer, DateTime creationTime)
            {
                Writer = writer;
                CreationTime = creationTime;
            }
            public ILogWriter Writer { get; private set; }
            public DateTime CreationTime { get; private set; }
        }
        private static readonly ConcurrentDictionary<DigitalDeviceChannel, WriterContainer> Streams = new();

        /// <summary>
        /// Columns are left-aligned in 10-character fields after each label.
        /// </summary>
        private const string Format = "Channel: {0,-10}Value: {1,-10}DI: {2,-10}DO: {3,-10}";

        private static void ChannelLogDestructor(object sender, EventArgs eventArgs)
        {
            lock (Streams)
                CloseStreams(Streams);
        }

        /// <summary>
        /// Only writers that implement IDisposable are disposed, and a failure on one does not stop
        /// the rest.
        /// </summary>
        private static void CloseStreams(ConcurrentDictionary<DigitalDeviceChannel, WriterContainer> streams)
        {
            foreach (var stream in streams.Where(s => s.Value != null))
                try
                {
                    (stream.Value.Writer as IDisposable)?.Dispose();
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
        /// A channel with no Device is skipped, because building the folder and the writer both
        /// read Device.
        /// </summary>
        public static void Log(this DigitalDeviceChannel channel)
        {
            lock (Streams)
            {
                if (channel.Device == null)
                    return;
                var stream = CheckTime(channel);
                if (stream == null)
                    return;
                stream.Writer.Info(Format, channel.Number,
                    channel.SignalValue.ToString(CultureInfo.InvariantCulture),
                    channel.DigInput.ToOnOff(), channel.DigOut.ToOnOff());
            }
        }

        private static string ToOnOff(this bool value)
        {
            return value ? "ON" : "OFF";
        }

        /// <summary>
        /// TotalDays &gt; 1 is strict: a writer aged 24h 1min (1.0007 days) is disposed and
        /// removed, while one aged exactly 24h is kept. The second GetWriter call then creates the
        /// replacement.
        /// </summary>
        private static WriterContainer CheckTime(DigitalDeviceChannel channel)
        {
            lock (Streams)
            {
                var stream = GetWriter(channel);
                if (stream != null && (DateTime.Now - stream.CreationTime).TotalDays > 1)
                {
                    ((IDisposable)stream.Writer).Dispose();
                    Streams.TryRemove(channel, out stream);
                }
                return GetWriter(channel);
            }
        }

        /// <summary>
        /// Failures are logged and return null without caching, so the next Log call retries.
        /// </summary>
        private static WriterContainer GetWriter(this DigitalDeviceChannel channel)
        {
            try
            {
                if (Streams.TryGetValue(channel, out var stream))
                    return stream;
                var folder = FolderPath(channel);
                stream = new WriterContainer(LogManager.GetLogWriter(folder, channel.Device.E12.IpAddressAsString), DateTime.Now);
                // The sweep runs off the calling thread so file cleanup does not delay logging. It
                // is queued each time a writer is created.
                PanelThreadHelper.QueueUserWorkItem(() =>
                {
                    LogManager.Sweep(folder, true, 7);
                });
                Streams[channel] = stream;
                return stream;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(ChannelLog), ex, "{a3512f3c-dd72-41f9-bd81-0008d0150411}");
                return null;
            }
        }

        /// <summary>
        /// Builds &lt;log folder&gt;/&lt;device type&gt;Log&lt;IP text&gt;/Channel&lt;number&gt;,
        /// creating it if missing; returns null on failure.
        /// </summary>
        private static string FolderPath(this DigitalDeviceChannel channel)
        {
            try
            {
                var path = Path.Combine(
                    EventsLogger.GetLogFolder(),
                    channel.Device.Type + "Log" + channel.Device.E12.Ip?.ToString(),
                    "Channel" + channel.Number.ToString()
                );
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(ChannelLog), ex, "{89430f9b-231c-4365-8a2e-14beec1a027a}");
                return null;
            }
        }
        #endregion
    }
}
