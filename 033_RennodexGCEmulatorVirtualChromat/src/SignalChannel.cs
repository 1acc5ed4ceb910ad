/*
 * Emulates a single-value detector signal. A timer fires immediately and then every 500 ms, and
 * under a lock works out how many samples are due from a scaled stopwatch and the sampling
 * frequency. It generates each sample and gives every integrable parameter its own copy, adding
 * the count to its Counter. A sample is baseline plus noise, plus the sum of Gaussian peaks during
 * analysis. Peaks come from the device's PeakGenerator or a per-detector default and are jittered
 * each time Prepare runs. Start and Stop set the marker parameter, switch analysis mode and reset
 * the clock and sample counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    public class SignalChannel : ISignalChannel, IDisposable
    {
        /// <summary>
        /// The frequency parameter's assigned value indexes this table directly.
        /// </summary>
        static readonly double[] Frequencyes = new[] { 10d, 25d, 50d, 100d, 200d, 300d, 5d };

        /// <summary>
        /// Static and shared by all instances; GetChannel searches it before falling back to
        /// built-in presets.
        /// </summary>
        public static UniversalPresetChannel[] CachedChannels { get; set; } = new UniversalPresetChannel[0];

        private const int TimerInterval = 500;
        private const double MaxCatchUp = 5;

        private readonly Func<Param, Device> _findDevice;
        private Param _frequencyParam;
        private Param _markerParam;
        private Param _startChannelParam;
        /// <summary>
        /// Every integrable parameter added here receives the same samples, and the first one
        /// identifies the device.
        /// </summary>
        private readonly List<Param> _signalParams = new List<Param>();
        private readonly ScaledStopwatch _clock = new ScaledStopwatch();
        private readonly Timer _timer;
        private readonly object _sync = new object();

        private bool _isAnalysis;
        private bool _saw;
        private GaussPeak[] _peaks = new GaussPeak[0];
        private readonly GaussNoise _noise = new GaussNoise(0);
        /// <summary>
        /// Small fixed jitter applied to retention and widths in Prepare.
        /// </summary>
        private readonly GaussNoise _retentionNoise = new GaussNoise(0.001);
        private readonly GaussNoise _widthNoise = new GaussNoise(0.001);
        /// <summary>
        /// Index of the next sample to generate since the last restart.
        /// </summary>
        private long _sentIndex;
        private double _frequency;
        private Device _device;
        /// <summary>
        /// Default generator, created once and reused while the device has none.
        /// </summary>
        private PeakGenerator _fallback;
        private PeakGenerator _generator;

        public SignalChannel(Func<Param, Device> findDevice)
        {
            _findDevice = findDevice;
            _clock.Start();
            _timer = new Timer(TimerTick);
            _timer.Change(0, TimerInterval);
        }

        private void TimerTick(object state)
        {
            lock (_sync)
            {
                try
                {
                    if (_signalParams.Count == 0)
                        return;
                    var generator = GetGenerator();
                    // A different generator instance triggers Prepare, which also redraws the
                    // jitter.
                    if (generator != _generator)
                        Prepare(generator);
                    var frequency = Frequency();
                    // On a frequency change the index is realigned, so past time is not backfilled
                    // at the new rate.
                    if (frequency != _frequency)
                    {
                        _frequency = frequency;
                        _sentIndex = (long)Math.Ceiling(_clock.Elapsed.TotalSeconds * frequency);
                    }
                    // Ceiling counts a sample as due as soon as its period starts: at 10 per
                    // second and 1.23 s, ceil(12.3) = 13 samples (0 to 12) are due.
                    var index = (long)Math.Ceiling(_clock.Elapsed.TotalSeconds * frequency);
                    // At 10 per second and speed 1, at most 50 samples are generated in one tick;
                    // older ones are skipped.
                    var maxCatchUp = MaxCatchUp * Math.Max(1, EmulatorClock.Speed) * frequency;
                    if (index - _sentIndex > maxCatchUp)
                        _sentIndex = index - (long)maxCatchUp;
                    if (index <= _sentIndex)
                        return;
                    var values = new double[index - _sentIndex];
                    for (var i = 0; i < values.Length; i++)
                    {
                        values[i] = ValueAt(_sentIndex + i, frequency);
                    }
                    _sentIndex = index;
                    // Each parameter receives its own copy of the values.
                    _signalParams.ProcessAll(p =>
                    {
                        p.Counter += values.Length;
                        p.Measured = values.ToArray();
                    });
                }
                catch (Exception ex)
                {
                    EngineGuard.Report("SignalChannel", ex, "{9fa72a43-20eb-430c-bf31-283ad3c312f2}");
                }
            }
        }

        /// <summary>
        /// Time is index divided by frequency, converted to minutes.
        /// </summary>
        private double ValueAt(long index, double frequency)
        {
            // In saw mode the value ramps up from 0 and restarts every frequency * 10 samples,
            // that is every 10 seconds, ignoring baseline and peaks.
            if (_saw)
                return index % (frequency * 10);
            var noise = _noise.Range > 0 ? _noise.NextValue() : 0;
            // Outside analysis the baseline is held at its time-0 value.
            if (!_isAnalysis)
                return _generator.BaseLineAt(0) + noise;
            var time = index / frequency / 60;
            var value = _generator.BaseLineAt(time) + noise;
            for (var i = 0; i < _peaks.Length; i++)
                value += _peaks[i].GetValue(time);
            return value;
        }

        private PeakGenerator GetGenerator()
        {
            // The device is looked up for the first signal param and cached until AddParam adds an
            // integrable param.
            if (_device == null)
                _device = _findDevice(_signalParams[0]);
            var generator = _device?.PeakGenerator;
            if (generator != null)
                return generator;
            // генератор не настроен: генератор по умолчанию для детектора
            var id = _signalParams[0].Id;
            // Keyed by the first param's device id and number, and created only on first need.
            return _fallback ?? (_fallback = PeakGenerator.CreateDefault(id.DeviceId, id.DeviceNumber));
        }

        // Высоты, времена удерживания и ширины пиков получают небольшой случайный разброс;
        // высоты масштабируются объемом пробы, ширины - корнем из него.
        private void Prepare(PeakGenerator generator)
        {
            // Setting _noise.Range first means the height jitter below is drawn with the
            // generator's Noise amplitude. A volume of 4 multiplies heights by 4 and widths by 2.
            _generator = generator;
            _noise.Range = generator.Noise;
            var volume = SignalSimulator.Volume;
            _peaks = generator.Peaks.Select(p => new GaussPeak
            {
                Height = (p.Height + _noise.NextValue()) * volume,
                Retention = p.Retention + _retentionNoise.NextValue(),
                WidthLeft = (p.WidthLeft + _widthNoise.NextValue()) * Math.Sqrt(volume),
                WidthRight = (p.WidthRight + _widthNoise.NextValue()) * Math.Sqrt(volume)
            }).ToArray();
        }

        private double Frequency()
        {
            // Without a frequency parameter the rate is 2 samples per second.
            if (_frequencyParam == null)
                return 2;
            return Frequencyes[Convert.ToInt32(_frequencyParam.Assigned)];
        }

        public void AddParam(Param param)
        {
            lock (_sync)
            {
                // Integrable params are signal outputs, added once each; the cached device is
                // cleared so it is looked up again.
                if (param.Info.Integrable)
                {
                    if (!_signalParams.Contains(param))
                        _signalParams.Add(param);
                    _device = null;
                }
                switch (param.Id.ParamId)
                {
                    case "Frequency":
                        _frequencyParam = param;
                        break;
                    case "M":
                        _markerParam = param;
                        break;
                    case "Channel":
                        _startChannelParam = param;
                        break;
                }

                // Once signal, frequency and marker parameters are all present, the marker is set
                // false, the idle state.
                if (_signalParams.Any() && _frequencyParam != null && _markerParam != null)
                {
                    _markerParam.Measured = false;
                }
            }
        }

        /// <summary>
        /// -1, если параметр канала не задан.
        /// </summary>
        public int StartChannel => _startChannelParam == null
            ? -1
            : ParamValueHelper.GetValue<int>(_startChannelParam, p => p.Assigned);

        public bool RemoveParam(Param param)
        {
            lock (_sync)
            {
                _signalParams.Remove(param);
                if (param == _markerParam)
                    _markerParam = null;
                if (param == _frequencyParam)
                    _frequencyParam = null;
                if (param == _startChannelParam)
                    _startChannelParam = null;
                // The start channel is not counted: true when signal, marker and frequency params
                // are all gone.
                return !_signalParams.Any() && _markerParam == null && _frequencyParam == null;
            }
        }

        public void Start(int channel)
        {
            lock (_sync)
            {
                _isAnalysis = true;
                // GetGenerator reads _signalParams[0], so Prepare is skipped with no signal
                // params. Each start redraws the jitter and picks up the current volume.
                if (_signalParams.Count > 0)
                    Prepare(GetGenerator());
                if (_markerParam != null)
                    _markerParam.Measured = true;
                Restart();
            }
        }

        public void Stop(int channel)
        {
            lock (_sync)
            {
                _isAnalysis = false;
                // Stop also leaves saw mode.
                _saw = false;
                if (_markerParam != null)
                    _markerParam.Measured = false;
                Restart();
            }
        }

        /// <summary>
        /// Callers hold _sync; the counter and clock restart together, so sample times are measured
        /// from this call.
        /// </summary>
        private void Restart()
        {
            _sentIndex = 0;
            _clock.Reset();
            _clock.Start();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        internal static PresetChannel GetChannel(string detector, int deviceNumber)
        {
            // Picks the cached channel by position among those with this detector id: deviceNumber
            // 1 takes the first match and 2 the second. The Where index counts only channels
            // already filtered by detector.
            var universalChannel = CachedChannels
                .Where(c => c.DetectorId == detector)
                .Where((c, i) => i + 1 == deviceNumber)
                .FirstOrDefault();

            if (universalChannel != null)
                return universalChannel;

            // Without a cached match, the preset follows the detector id; unknown ids get the FID
            // preset.
            switch (detector)
            {
                case "HID":
                    return new HidPreset();
                case "FID":
                    return new FidPreset();
                case "ECD":
                    return new EcdPreset();
                case "PDD":
                    return new PddPreset();
                case "TCD":
                    return new TcdPreset();
                case "CCD":
                    return new CcdPreset();
                case "FPD":
                    return new FpdPreset();
                case "NPD":
                    return new NpdPreset();
                case "AAD":
                    return new AadPreset();
                default:
                    return new FidPreset();
            }
        }
    }
}
