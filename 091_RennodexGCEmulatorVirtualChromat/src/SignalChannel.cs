/*
 * Streams simulated detector samples into the "S" parameter in real time. Every 500 ms the timer
 * takes the samples that are due from the active simulator's Buffer and writes them to Measured as
 * an array. The active simulator is either the static one built when "S" is attached or the
 * analysis one built by Start. The count due is elapsed stopwatch seconds times the sampling
 * frequency, minus the samples already sent, so output keeps pace with wall-clock time. The buffer
 * replays from its start once exhausted, and Start and Stop switch simulators and reset the
 * position under the lock the timer uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Rennodex.Converter;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Timer = System.Threading.Timer;
using TimerCallback = System.Threading.TimerCallback;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    public class SignalChannel : IDisposable
    {
        public SignalChannel()
        {
            _timer = new Timer(TimerTick);
            _timer.Change(0, TimerInterval);
            _stopwatch.Start();
        }

        private void TimerTick(object state)
        {
            // During an analysis the analysis simulator feeds the signal; otherwise the static one
            // does.
            if (_isAnalysis)
            {
                SetSignalValue(_anlSimulator);
                return;
            }
            SetSignalValue(_staticSimulator);
        }

        private void SetSignalValue(ISignalSimulator signalSimulator)
        {
            lock (_sync)
                try
                {
                    // Until an "S" parameter is attached, the static simulator is null and ticks
                    // do nothing.
                    if (signalSimulator == null)
                        return;
                    var list = new List<double>();
                    // Example: at 10 Hz with 1.25 s elapsed, Ceiling(12.5) = 13. With 5 samples
                    // already sent, samples 5 to 12 are written.
                    var count = (int)Math.Ceiling(_stopwatch.Elapsed.TotalSeconds* Frequency()) - _lastIndex;
                    for (var i = 0; i < count; i++)
                    {
                        if (signalSimulator.Buffer.Length <= _lastIndex + i)
                            break;

                        list.Add(signalSimulator.Buffer[_lastIndex + i]);
                    }

                    _lastIndex += list.Count;
                    // Measured receives an empty array when no sample is due.
                    _signalParam.Measured = list.ToArray();

                    // Reaching the end of the buffer restarts the stopwatch and the index, so the
                    // buffer loops.
                    if (signalSimulator.Buffer.Length <= _lastIndex)
                    {
                        _stopwatch.Restart();
                        _lastIndex = 0;
                    }

                }
                catch (Exception e)
                {
                    // A failing tick is logged here instead of escaping onto the timer thread.
                    Logger.EventsLogger.Error("ChromatographLogic", e,"{9fa72a43-20eb-430c-bf31-283ad3c312f2}");
                }

        }

        private double Frequency()
        {
            if (_frequencyParam == null)
                return 2d;
            // Assigned is an index into Frequencyes, e.g. 0 gives 10 and 6 gives 5. With no
            // frequency parameter, 2 is used.
            return Frequencyes[(int)_frequencyParam.Assigned];
        }

        public void AddParam(Param param)
        {
            switch (param.Id.ParamId)
            {
                case "S":
                    _signalParam = param;
                    // The preset for this device is resolved once here and reused by every Start.
                    _staticChannel = GetChannel(param.Id.DeviceId, param.Id.DeviceNumber);
                    _staticSimulator = new SignalSimulator(Frequency(), 60, new PresetDummy());
                    break;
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

            // The marker is raised once the signal, frequency and marker parameters are all
            // attached.
            if (_signalParam != null && _frequencyParam != null && _markerParam != null)
                _markerParam.Measured = true;
        }

        public bool RemoveParam(Param param)
        {
            if (param == _signalParam)
                _signalParam = null;
            if (param == _markerParam)
                _markerParam = null;
            if (param == _frequencyParam)
                _frequencyParam = null;
            if (param == _startChannelParam)
                _startChannelParam = null;

            // The "Channel" parameter does not count toward the channel being empty.
            return _signalParam == null && _markerParam == null && _frequencyParam == null;
        }
      

        static readonly double[] Frequencyes =
        {
            10,
            25,
            50,
            100,
            200,
            300,
            5
        };

        /// <summary>
        /// Shared by all channels. GetChannel looks here before falling back to the built-in
        /// presets.
        /// </summary>
        public static UniversalPresetChannel[] CachedChannels { get; set; } = new UniversalPresetChannel[0];
        public int StartChannel { get {return _startChannelParam?.GetValue<int>(p => p.Assigned) ?? -1;} }


        public void Start()
        {
            lock (_sync)
            {
                // A SignalSimulator over this device's preset is used unless the SawSimulator
                // setting is on.
                _anlSimulator = (!Rennodex.GCEmulator.VirtualChromatograph.Properties.Settings.Default.SawSimulator)
                    ? (ISignalSimulator)new SignalSimulator(Frequency(), 60, _staticChannel) : new SawSignalSimulator(Frequency(), 60);
                _isAnalysis = true;
                if (_markerParam != null)
                    _markerParam.Measured = true;
                // Resetting the index and the stopwatch starts the new buffer from its first
                // sample.
                _lastIndex = 0;
                _stopwatch.Restart();
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _isAnalysis = false;
                if (_markerParam != null)
                    _markerParam.Measured = false;
                // Stop also rewinds, so the static buffer resumes from its start.
                _lastIndex = 0;
                _stopwatch.Restart();
            }
        }

        private static PresetChannel GetChannel(string detector, int deviceNumber)
        {
            // Picks the deviceNumber-th cached entry, counting from 1, among those with this
            // detector id. Example: with two "TCD" entries, device number 2 gets the second.
            var universalPreset = CachedChannels.Where(c => c.DetectorId == detector).Where((c,i)=>i+1 == deviceNumber).FirstOrDefault();
            if (universalPreset != null)
                return universalPreset;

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
                // Unknown detector ids fall back to FidPreset.
                default:
                    return new FidPreset();
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

      
        private Param _frequencyParam;
        private Param _signalParam;
        private Param _markerParam;
        private Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Guards the simulator choice, index and stopwatch, which the timer thread and Start/Stop
        /// share.
        /// </summary>
        private object _sync  = new object();
        private bool _isAnalysis;
        private Timer _timer;
        private const int TimerInterval = 500;
        private PresetChannel _staticChannel;
        private ISignalSimulator _staticSimulator;
        private int _lastIndex;
        private ISignalSimulator _anlSimulator;
        private Param _startChannelParam;
    }
}
