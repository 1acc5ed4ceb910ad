/*
 * Produces the diode-array signal. A timer ticks every 500 ms under a lock, works out how many
 * scans are due since the last Start or Stop from a scaled stopwatch and the sampling frequency,
 * and writes them to the signal parameter as float arrays, several scans per packet. Each scan
 * spans the generator's wavelength grid. During analysis it sums, per component, the
 * chromatographic Gaussian at the scan time times that component's precomputed spectral Gaussian,
 * then adds drift proportional to time and random noise; outside analysis only noise is emitted.
 * Spectra are rebuilt only when the device hands out a different DadGenerator instance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    /// <summary>
    /// Генератор скан-сигнала фотодиодной матрицы DAD: спектр по длинам волн (хроматографический
    /// профиль компонентов помножен на гауссиану спектра) плюс дрейф фона и шум.
    /// </summary>
    internal class DadSignalChannel : ISignalChannel, IDisposable
    {
        /// <summary>
        /// Also the initial delay: the first tick comes half a second after construction.
        /// </summary>
        private const int TimerInterval = 500;
        /// <summary>
        /// Caps the floats in one Measured assignment; whole scans are packed up to this limit.
        /// </summary>
        private const int MaxValuesPerPacket = 6000;
        /// <summary>
        /// The longest backlog, in seconds at emulator speed 1, generated in one tick; older scans
        /// are skipped.
        /// </summary>
        private const double MaxCatchUp = 5;
        private const double DefaultFrequency = 1;

        private readonly Func<Param, Device> _findDevice;
        private readonly ScaledStopwatch _clock = new ScaledStopwatch();
        private readonly Timer _timer;
        private readonly object _sync = new object();

        private Param _signalParam;
        private Param _frequencyParam;
        private Device _device;
        private bool _isAnalysis;
        /// <summary>
        /// Scans already emitted since the clock was last reset; scan n belongs to n / frequency
        /// seconds.
        /// </summary>
        private long _sentScans;
        private double _frequency;
        /// <summary>
        /// The generator that _spectra and _peaks were built for, compared by reference.
        /// </summary>
        private DadGenerator _cachedGenerator;
        private double[][] _spectra = new double[0][];
        private GaussPeak[] _peaks = new GaussPeak[0];
        private readonly GaussNoise _noise = new GaussNoise(0);

        public DadSignalChannel(Func<Param, Device> findDevice)
        {
            _findDevice = findDevice;
            _clock.Start();
            _timer = new Timer(TimerTick);
            _timer.Change(TimerInterval, TimerInterval);
        }

        /// <summary>
        /// Always -1 for this channel.
        /// </summary>
        public int StartChannel => -1;

        public void AddParam(Param param)
        {
            lock (_sync)
            {
                // A new signal param clears the cached device so the next tick looks it up for
                // that param. Params with other ids are ignored.
                switch (param.Id.ParamId)
                {
                    case DadGenerator.SignalParamId:
                        _signalParam = param;
                        _device = null;
                        break;
                    case DadGenerator.FrequencyParamId:
                        _frequencyParam = param;
                        break;
                }
            }
        }

        public bool RemoveParam(Param param)
        {
            lock (_sync)
            {
                if (param == _signalParam)
                    _signalParam = null;
                if (param == _frequencyParam)
                    _frequencyParam = null;
                // True once neither tracked parameter remains.
                return _signalParam == null && _frequencyParam == null;
            }
        }

        public void Start(int channel) => Restart(true);

        public void Stop(int channel) => Restart(false);

        /// <summary>
        /// Clears the scan counter and restarts the clock together under the lock, so a tick never
        /// sees a fresh clock with an old count.
        /// </summary>
        private void Restart(bool analysis)
        {
            lock (_sync)
            {
                _isAnalysis = analysis;
                _sentScans = 0;
                _clock.Reset();
                _clock.Start();
            }
        }

        private void TimerTick(object state)
        {
            lock (_sync)
            {
                try
                {
                    if (_signalParam == null)
                        return;
                    // The device is looked up once per signal param, but the generator is reread
                    // each tick, so a replaced model takes effect on the next tick.
                    if (_device == null)
                        _device = _findDevice(_signalParam);
                    var generator = _device?.DadGenerator;
                    if (generator == null)
                        return;
                    var frequency = GetFrequency();
                    // On a frequency change the counter is realigned to the current index at the
                    // new rate, so no burst is produced for time already elapsed.
                    if (frequency != _frequency)
                    {
                        _frequency = frequency;
                        _sentScans = (long)(_clock.Elapsed.TotalSeconds * frequency);
                    }
                    // This is the floor of elapsed seconds times frequency: at 1 per second and
                    // 3.7 s, scans 0 to 2 are due.
                    var index = (long)(_clock.Elapsed.TotalSeconds * frequency);
                    // The backlog cap scales with emulator speed. At 1 per second and speed 1 it
                    // is 5 scans: if 12 are due with 0 sent, the counter jumps to 7 and only scans
                    // 7 to 11 are generated.
                    var maxCatchUp = MaxCatchUp * Math.Max(1, EmulatorClock.Speed) * frequency;
                    if (index - _sentScans > maxCatchUp)
                        _sentScans = index - (long)maxCatchUp;
                    if (index <= _sentScans)
                        return;

                    Prepare(generator);
                    var countPerScan = generator.CountPerScan;
                    // With the default 206 points, 6000 / 206 gives 29 scans, or 5974 values per
                    // packet. At least one scan is sent even if a single scan exceeds the limit.
                    var perPacket = Math.Max(1, MaxValuesPerPacket / countPerScan);
                    while (_sentScans < index)
                    {
                        var scans = (int)Math.Min(perPacket, index - _sentScans);
                        var values = new float[scans * countPerScan];
                        for (var scan = 0; scan < scans; scan++)
                            FillScan(generator, (_sentScans + scan) / frequency / 60, values,
                                scan * countPerScan);
                        _sentScans += scans;
                        // Measured is assigned once per packet, so one tick can publish several
                        // packets in turn.
                        _signalParam.Measured = values;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are reported and swallowed, so the timer keeps running.
                    EngineGuard.Report("DadSignalChannel", ex, "{5b1f6f43-0d3a-4c7e-9d3b-6a2e8c1f4a70}");
                }
            }
        }

        /// <summary>
        /// The assigned value is an index into the enum's names, and the chosen name is parsed as
        /// scans per second; names "1", "2", "5" with index 2 would give 5. Missing info or value,
        /// an index out of range, a non-positive number or a format or cast error give 1.
        /// </summary>
        private double GetFrequency()
        {
            try
            {
                if (!(_frequencyParam?.Info is EnumInfo info) || _frequencyParam.Assigned == null)
                    return DefaultFrequency;
                var index = Convert.ToInt32(_frequencyParam.Assigned, CultureInfo.InvariantCulture);
                return index < 0 || index >= info.Names.Count
                    ? DefaultFrequency
                    : double.Parse(info.Names[index], NumberStyles.Float, CultureInfo.InvariantCulture) is var value
                      && value > 0 ? value : DefaultFrequency;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException)
            {
                return DefaultFrequency;
            }
        }

        private void Prepare(DadGenerator generator)
        {
            // Cached by reference only, so edits made to the same instance are not picked up until
            // a new generator is assigned.
            if (generator == _cachedGenerator)
                return;
            _cachedGenerator = generator;
            var count = generator.CountPerScan;
            // спектр компонента на сетке: гауссиана по длине волны, умноженная на высоту
            _spectra = generator.Components.Select(c =>
            {
                // Band is a full width at half height, so dividing by about 2.3548 gives sigma. A
                // band of 30 gives sigma of about 12.7, and a grid point 15 away from the centre
                // gets half the height.
                var sigma = c.Band / FwhmToSigma;
                var spectrum = new double[count];
                for (var i = 0; i < count; i++)
                {
                    var delta = generator.WaveLengthAt(i) - c.WaveLength;
                    spectrum[i] = c.Height * Math.Exp(-delta * delta / (2 * sigma * sigma));
                }
                return spectrum;
            }).ToArray();
            // хроматографический профиль компонента: WidthLeft - половина ширины компонента
            _peaks = generator.Components.Select(c => new GaussPeak
            {
                Retention = c.Retention,
                Height = 1,
                WidthLeft = c.Width / 2
            }).ToArray();
            // The noise amplitude follows the generator's Noise.
            _noise.Range = generator.Noise;
        }

        private void FillScan(DadGenerator generator, double time, float[] values, int offset)
        {
            var count = generator.CountPerScan;
            // A fresh zeroed buffer for each scan; outside analysis it stays zero, so only noise
            // is written.
            var spectrum = new double[count];
            if (_isAnalysis)
            {
                for (var p = 0; p < _peaks.Length; p++)
                {
                    var value = _peaks[p].GetValue(time);
                    // Components whose profile value is below 1e-6 are skipped, sparing the inner
                    // loop.
                    if (value < 1e-6)
                        continue;
                    var shape = _spectra[p];
                    for (var i = 0; i < count; i++)
                        spectrum[i] += value * shape[i];
                }
            }
            // Drift grows linearly with time in minutes: Drift 0.5 at 2 minutes adds 1.0 to every
            // point.
            var drift = _isAnalysis ? generator.Drift * time : 0;
            for (var i = 0; i < count; i++)
                values[offset + i] = (float)Math.Round(spectrum[i] + drift
                    + (_noise.Range > 0 ? _noise.NextValue() : 0), 4);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        // перевод FWHM гауссианы (полная ширина по полувысоте) в sigma
        private static readonly double FwhmToSigma = 2 * Math.Sqrt(2 * Math.Log(2));
    }
}
