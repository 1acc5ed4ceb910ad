/*
 * Writes a channel's measured values as raw doubles to a Y data file in a per-channel folder under
 * the storage folder. Compose hooks the signal parameter's change event and recreates the files;
 * Relax unhooks it, and Dispose also leaves the frequency generator and closes the files. Writes
 * come only from marker channels, and only when Measured changes. Integrable channels write each
 * change at once. Other channels queue the values and, on every generator tick, write one value:
 * the average of what was queued, or the previous value if nothing was.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;
using Logger = Rennodex.Converter.Logger;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class ChannelWriter : IChannelWriter, IDisposable
    {
        /// <summary>
        /// Expected number of samples for the analysis, set by CreateFile; at least 100.
        /// </summary>
        private int _capacity;
        private readonly string _fileNameY;
        private FileStream _fileY;
        private readonly int _dataItemSize;
        internal readonly Param _param;
        /// <summary>
        /// The change handler fills this and Tick drains it, so a concurrent queue lets the two run
        /// on different threads.
        /// </summary>
        private readonly ConcurrentQueue<double> _values = new ConcurrentQueue<double>();

        private double _analysisTime;
        private const int CapacityAddition = 5;
        /// <summary>
        /// Reused by every Tick and cleared at its start.
        /// </summary>
        private readonly List<double> _buffer = new List<double>();
        private readonly string _fileNameX;
        private FileStream _fileX;
        /// <summary>
        /// Last average written, repeated on ticks that find the queue empty.
        /// </summary>
        private double _lastValue;

        public ChannelWriter(SessionChannel channel, string storageFolder)
        {
            var channelFolder = Path.Combine(storageFolder, ChromatogramWrapper.ChannelsFolderName, channel.Id);
            Directory.CreateDirectory(channelFolder);

            _fileNameY = Path.Combine(channelFolder, ChromatogramWrapper.ChannelYDataFileName);
            _fileNameX = Path.Combine(channelFolder, ChromatogramWrapper.ChannelXDataFileName);

            var format = channel.Info.DataFormat;
            _dataItemSize = format == ChannelDataFormat.Double ? 8 : 4;
            Channel = channel;
            _param = ((ChannelInfo)channel.Info).SignalParam;
            // Only non-integrable channels follow the generator; Dispose unsubscribes.
            if (IsDiagnosticCustomFrequency())
            {
                DiagnosticChannelFrequencyGenerator.Tick += Tick;
                // The starting value comes from the current Measured, so an empty tick before any
                // update still has something to write. An empty Measured collection starts from 0.
                _lastValue = GetData(_param.Measured).DefaultIfEmpty().Average();
            }
        }

        private bool IsDiagnosticCustomFrequency()
        {
            return !Channel.Info.Integrable;
        }

        /// <summary>
        /// Example: with 1, 2 and 6 queued, 3 is written and kept; a following tick with nothing
        /// queued writes 3 again. Errors are logged, not rethrown, so one bad tick does not reach
        /// the generator.
        /// </summary>
        private void Tick()
        {
            try
            {
                _buffer.Clear();
                while (_values.TryDequeue(out var value))
                {
                    _buffer.Add(value);
                }

                if (_buffer.Count > 0)
                {
                    var average = _buffer.Average();
                    WriteValue(new[] { average });
                    _lastValue = average;
                }
                else
                {
                    WriteValue(new[] { _lastValue });
                }
            }
            catch (Exception e)
            {
                Converter.Logger.EventsLogger.Error(this, e, "{4A0C2382-1B9B-4994-90DE-111FE5A10BCE}");
            }
        }

        public ISessionChannel Channel { get; }

        public void Compose(double analysisTime)
        {
            // Removing before adding keeps a repeated Compose from subscribing the handler twice.
            _param.PropertyChanged -= SignalParamChanged;
            _param.PropertyChanged += SignalParamChanged;

            _analysisTime = analysisTime;
            // Position restarts at 0 because CreateFile truncates both files.
            Position = 0;

            CreateFile();
        }

        public void Relax()
        {
            _param.PropertyChanged -= SignalParamChanged;
        }

        /// <summary>
        /// Ignores non-marker channels and any property other than Measured.
        /// </summary>
        private void SignalParamChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Channel.Info.Marker)
            {
                return;
            }

            if (e.PropertyName != nameof(_param.Measured))
            {
                return;
            }

            if (!IsDiagnosticCustomFrequency())
            {
                // Integrable channels append every current Measured value at once.
                Write(_fileY, param => GetData(_param.Measured));

            }
            else
            {
                // Non-integrable channels only queue values; Tick averages and writes them.
                foreach (var value in GetData(_param.Measured))
                {
                    _values.Enqueue(value);
                }
            }
        }

        private void WriteValue(double[] value)
        {
            Write(_fileY, param => value);
        }

        /// <summary>
        /// A collection yields each element converted to double, anything else a one-element array;
        /// for example, an int array of 1 and 2 gives 1.0 and 2.0, and 5 gives 5.0.
        /// </summary>
        private static double[] GetData(object source)
        {
            if (source is System.Collections.IEnumerable arrayValue)
            {
                return arrayValue.OfType<object>().Select(Convert.ToDouble).ToArray();
            }

            return new[] { Convert.ToDouble(source) };
        }

        public string FileNameY => _fileNameY;

        public string FileNameX => _fileNameX;

        private void CreateFile()
        {
            try
            {
                CloseFile();

                // Frequency times 60 times analysis time, truncated and raised to 100 if lower;
                // for example, frequency 10 and time 2 give 1200, and a 3D channel with 4 values
                // per scan gets 4800.
                _capacity = Math.Max((int) (Channel.Info.ActualFrequency * 60 * _analysisTime * 1),
                    100);
                if (Channel.Info.Is3D)
                {
                    _capacity *= Channel.Info.CountPerScan;
                }

                Converter.Logger.EventsLogger.Debug(this, "Создаю файл для канала {0} {1}", Channel.Id, FileNameY);
                // FileMode.Create truncates an existing file; FileShare.ReadWrite lets others open
                // it while it is written.
                _fileY = new FileStream(_fileNameY, FileMode.Create,
                    FileAccess.Write, FileShare.ReadWrite);

                Converter.Logger.EventsLogger.Debug(this, "Создаю файл для канала {0} {1}", Channel.Id, FileNameX);
                _fileX = new FileStream(_fileNameX, FileMode.Create,
                    FileAccess.Write, FileShare.ReadWrite);
            }
            catch (Exception e)
            {
                Converter.Logger.EventsLogger.Error(this, e, "{EFF9B736-EE9A-4B31-8D23-72F96130D915}");
            }
        }

        private void CloseFile()
        {
            try
            {
                if (_fileY != null)
                {
                    _fileY.Dispose();
                    // Nulling after disposing keeps a second CloseFile, as from Dispose after
                    // Compose, from disposing again, and lets Write skip the stream.
                    _fileY = null;
                    Converter.Logger.EventsLogger.Debug(this, "Файл канала {0} {1} закрыт", Channel.Info.Name, _fileNameY);
                }

                if (_fileX != null)
                {
                    _fileX.Dispose();
                    _fileX = null;
                    Converter.Logger.EventsLogger.Debug(this, "Файл канала {0} {1} закрыт", Channel.Info.Name, _fileNameX);
                }
            }
            catch (Exception e)
            {
                Converter.Logger.EventsLogger.Error(this, e, "{CB37C020-947B-4A84-B66D-581335F626F9}");
            }
        }

        private void Write(Stream stream, Func<Param, double[]> dataGetter)
        {
            // Locking this instance keeps writes from Tick and from the change handler from
            // interleaving.
            lock (this)
            {
                if (stream == null)
                {
                    return;
                }

                var buffer = new byte[0];
                dataGetter(_param).ProcessAll(d =>
                {
                    // Each double adds its 8 bytes from BitConverter, in the machine's byte order.
                    buffer = buffer.Concat(BitConverter.GetBytes(d)).ToArray();
                });

                stream.Write(buffer, 0, buffer.Length);
                stream.Flush();
                // Position counts doubles in the file: after three single-value writes the length
                // is 24 bytes, so Position is 3.
                Position = (int) stream.Length / 8;
            }
        }

        public int Position { get; private set; }

        public int Capacity => _capacity;

        /// <summary>
        /// Removing a Tick handler that was never added has no effect, so this also works for
        /// integrable channels.
        /// </summary>
        public void Dispose()
        {
            DiagnosticChannelFrequencyGenerator.Tick -= Tick;
            Relax();
            CloseFile();
        }
    }
}
