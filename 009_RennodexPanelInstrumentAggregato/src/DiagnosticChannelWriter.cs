/*
 * Records one diagnostic channel to disk. Construction writes a JSON metadata file into a
 * per-channel folder and opens a new timestamped samples file. After that, the param's Measured
 * change events refill a queue with values resampled to the target frequency, and each Write call
 * appends one value. The queue is filled on event threads and drained by Write, which falls back
 * to the live measured value when the queue is empty. A serial-number change on the owning
 * instrument rewrites the metadata file, and Dispose closes the samples file, compresses every
 * samples file in the folder and unsubscribes both handlers.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Analytic4.MSD.Converter;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    /// <summary>
    /// Serialized as JSON into the channel's metadata file and read back by ReadMetaData and by
    /// DiagnosticReaderEx.GetChannels and LoadMetaData.
    /// </summary>
    public class DiagnosticChannelMetaData
    {
        public string Id { get; set; }
        public string InstrumentName { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public int DeviceNumber { get; set; }
        public string ParamName { get; set; }
        public string ParamId { get; set; }
        /// <summary>
        /// The rate at which samples are written to the file, which can differ from the source
        /// channel's rate.
        /// </summary>
        public double Frequency { get; set; }

        public string InstrumentId { get; set; }
        public string InstrumentPluginId { get; set; }
        public string InstrumentSerialNumber { get; set; }
        
    }

    public class DiagnosticChannelWriter : IDisposable
    {
        private readonly SessionChannel _sessionChannel;
        private readonly double _frequency;
        private readonly FileStream _samplesStream;

        public const string SamplesFileExtension = ".sam";

        public const string MetaDataFileName = "channel.met";

        private readonly Param _param;
        private readonly DiagnosticChannelMetaData _metaData;
        private readonly string _channelDir;
        private readonly InstrumentInfo _instrumentInfo;

        /// <summary>
        /// Serializes Write against Dispose, so no value is written after the stream is closed
        /// inside Dispose.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Holds the resampled values from the latest Measured update; it is cleared and refilled
        /// on every update.
        /// </summary>
        private readonly ConcurrentQueue<float> _valuesQueue = new ConcurrentQueue<float>();

        public DiagnosticChannelWriter(SessionChannel sessionChannel, double frequency, string diagnosticDirectory)
        {
            _sessionChannel = sessionChannel;
            _frequency = frequency;
            // Set through the type rather than an instance, so the setting is not tied to this
            // writer.
            CircularBuffer<float>.Capacity = 10;
            _param = ((ChannelInfo)sessionChannel.Info).SignalParam;
            // Dispose is the only place that detaches this handler.
            _param.PropertyChanged += ParamPropertyChanged;
            // Null when the param has no owner or the owner's tag is not an InstrumentInfo;
            // serial-number changes are then not watched.
            _instrumentInfo = _param.Owner?.Tag as InstrumentInfo;
            if (_instrumentInfo != null)
            {
                _instrumentInfo.PropertyChanged += InstrumentInfoPropertyChanged;
            }

            _metaData = GetMetaData(((ChannelInfo)sessionChannel.Info).SignalParam, frequency);
            // The folder name is the channel id from the metadata, giving one folder per channel
            // under the given directory.
            _channelDir = Path.Combine(diagnosticDirectory, _metaData.Id);
            if (!Directory.Exists(_channelDir))
            {
                Directory.CreateDirectory(_channelDir);
            }
            WriteMetaData(_channelDir, _metaData);
            // FileShare.ReadWrite lets other code open the samples file while it is being written.
            _samplesStream = new FileStream(GetSamplesFileName(_channelDir), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
        }

        public static void WriteMetaData(string channelDir, DiagnosticChannelMetaData metaData)
        {
            Serializer.JsonSerializeToFile(metaData, Path.Combine(channelDir, MetaDataFileName));
        }

        public static DiagnosticChannelMetaData ReadMetaData(string channelDir)
        {
            var fileName = Path.Combine(channelDir, MetaDataFileName);
            // Returns null when the folder has no metadata file instead of throwing.
            return !File.Exists(fileName) ? null : Serializer.JsonDeserializeFromFile<DiagnosticChannelMetaData>(fileName);
        }

        private string GetSamplesFileName(string directory)
        {
            // The name is the local time to the second in "yyyy-MM-dd HH-mm-ss" followed by
            // ".sam"; DiagnosticReaderEx.GetDate parses the same stamp back, so both formats must
            // stay identical.
            return Path.Combine(directory,
                DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + SamplesFileExtension);
        }

        private DiagnosticChannelMetaData GetMetaData(Param param, double frequency)
        {
            // The instrument fields stay null without an InstrumentInfo tag, while param.Info, its
            // Device and param.Id are dereferenced and must be set.
            var instrumentInfo = param.Owner?.Tag as InstrumentInfo;
            return new DiagnosticChannelMetaData
            {
                Id = SessionChannelId.GetChannelId(param),
                InstrumentName = instrumentInfo?.Name,
                InstrumentId = instrumentInfo?.Id,
                InstrumentPluginId = instrumentInfo?.PluginId,
                InstrumentSerialNumber = instrumentInfo?.SerialNumber,
                DeviceName = param.Info.Device.Name,
                DeviceNumber = param.Id.DeviceNumber,
                DeviceId = param.Id.DeviceId,
                ParamId = param.Info.Id.ParamId,
                ParamName = param.Info.Name,
                Frequency = frequency,
            };
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _samplesStream.Dispose();
                // The stream is disposed first so its file can be compressed; every .sam file in
                // the channel folder is compressed, including ones left by earlier writers.
                var samples = Directory.EnumerateFiles(Path.GetDirectoryName(_samplesStream.Name), "*.sam");
                foreach (var sample in samples)
                {
                    ZipHelper.Compress(sample, true, null);
                }

                _param.PropertyChanged -= ParamPropertyChanged;
                if (_instrumentInfo != null)
                {
                    _instrumentInfo.PropertyChanged -= InstrumentInfoPropertyChanged;
                }
            }
        }

        private void InstrumentInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only serial-number changes cause a rewrite; other instrument properties are ignored.
            if (e.PropertyName != nameof(InstrumentInfo.SerialNumber))
            {
                return;
            }

            // Metadata is rebuilt from the current param and instrument state and written out; the
            // _metaData field itself is not updated.
            var metaData = GetMetaData(_param, _frequency);
            WriteMetaData(_channelDir, metaData);
        }

        private void ParamPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Param.Measured)) { return; }
            
            var values = ParamValueHelper
                .GetValues<float>(_param, p => p.Measured)
                .ToArray();

            // k is how many source values to step per written value. For example, a 50 Hz source
            // channel and a 10 Hz writer give k = 5; fifty values yield indices 0, 5, …, 45, which
            // is ten values, and the last value is appended after the loop, making eleven.
            var k = _sessionChannel.Info.Frequency / _frequency;

            // Values not yet read from the previous update are dropped, so Write always works from
            // the newest batch.
            _valuesQueue.Clear();

            double i = 0;
            while (i < values.Length)
            {
                // Math.Min keeps a rounded-up index in range: with 5 values and k = 0.6, i = 4.8
                // rounds to 5 and is clamped to index 4.
                _valuesQueue.Enqueue(values[Math.Min((int)Math.Round(i), values.Length - 1)]);
                i += k;
            }
            // LastOrDefault gives 0 for an update with no values, so an empty batch still queues a
            // single 0.
            _valuesQueue.Enqueue(values.LastOrDefault());

        }

        public void Write()
        {
            lock (_sync)
            {
                try
                {
                    // Flushing after each value lets readers of the shared file see every sample
                    // at once.
                    Helper.WriteFloat(_samplesStream, GetValue());
                    _samplesStream.Flush();
                }
                catch(Exception ex)
                {
                    EventsLogger.Error(this, ex, "{D570796D-1EAC-4A8B-B5EF-12ECE32D5A50}");
                }
            }
        }

        private float GetValue()
        {
            // An empty queue falls back to the current measured value, so every Write produces a
            // sample even between updates.
            return !_valuesQueue.TryDequeue(out var value) ? ParamValueHelper.GetValue<float>(_param, p => p.Measured) : value;
        }
    }
}
