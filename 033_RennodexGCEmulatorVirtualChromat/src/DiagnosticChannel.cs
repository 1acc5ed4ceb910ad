/*
 * Simulates a thermostat temperature on a 500 ms timer. Each tick takes the setpoint from the
 * program array, advances a rate-limited temperature model by the elapsed clock time, and writes
 * the measured value, the setpoint and an out-of-tolerance flag to the measured param. AddParam
 * and RemoveParam bind and unbind params by id, and the program array is rebuilt whenever the
 * program param changes. Start and Stop switch between idle and analysis; during analysis,
 * StageTime events from the EventBus set the program time. The timer tick, param binding and
 * program rebuild all run under one lock.
 */
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using System;
using System.Linq;
using System.Threading;

namespace Rennodex.GCEmulator.VirtualChromatograph;

internal class Point
{
    public Point(double x, double y)
    {
        X = x;
        Y = y;
    }
    public double X { get; set; }
    public double Y { get; set; }
}

// Builds the measured temperature ("THRT") of a thermostat from the
// temperature program ("THRIsoTherm") assigned to it. The temperature
// follows the setpoint with limited heating and cooling speeds and
// follows the stage time during an analysis.
internal class DiagnosticChannel : IDisposable
{
    /// <summary>
    /// Target while the heater is failed, and the floor for the non-cryo cooling rate limit.
    /// </summary>
    private const double Ambient = 25;
    private const double ReadyTolerance = 0.5;  // error accepted while idle
    private const double AnalysisTolerance = 2; // error accepted during an analysis
    /// <summary>
    /// That is 5 seconds, scaled by EmulatorClock.Speed (at least 1): at speed 4 the step is capped
    /// at 0.333 minutes.
    /// </summary>
    private const double MaxStep = 5.0 / 60.0;  // longest integration step, minutes
    /// <summary>
    /// Each tick is split into 10 equal integration steps.
    /// </summary>
    private const int SubSteps = 10;
    /// <summary>
    /// Noise is added only to the reported Measured value, never to the modelled temperature.
    /// </summary>
    private const double NoiseRange = 0.002;

    private Param _measuredParam;
    private Param _assignedParam;
    private Param _startChannelParam;
    private Param _maxTempParam;
    private Param _heatingSpeedParam;
    private Param _coolingSpeedParam;
    private Param _cryoParam;
    private readonly Timer _updateTimer;
    /// <summary>
    /// An empty program makes every tick do nothing.
    /// </summary>
    private double[] _program = Array.Empty<double>();
    private bool _isAnalysis;
    private double _currentTime;
    private readonly ScaledStopwatch _clock = ScaledStopwatch.StartNew();
    /// <summary>
    /// Taken by the timer tick, AddParam, RemoveParam and program rebuilds, so a tick never runs
    /// while params are rebinding.
    /// </summary>
    private readonly object _sync = new();
    /// <summary>
    /// Null until the first tick that has a program; it is then seeded at the setpoint so no
    /// start-up transient appears.
    /// </summary>
    private double? _temperature;
    /// <summary>
    /// The smoothed rate of change, kept between ticks so each tick continues the previous motion.
    /// </summary>
    private double _rate;
    /// <summary>
    /// The previous setpoint, used for the feed-forward on setpoint changes.
    /// </summary>
    private double _lastSetpoint;
    private double _lastTick;
    private readonly GaussNoise _noise = new(NoiseRange);

    public DiagnosticChannel()
    {
        _updateTimer = new Timer(TimerTick);
        // The first tick runs at once, then one every 500 ms.
        _updateTimer.Change(0, 500);
        EventBus.OnEvent += OnEvent;
    }

    private void OnEvent(EventBundle bundle)
    {
        // Stage times outside an analysis are dropped; Start resets the time to 0.
        if (!_isAnalysis)
            return;
        // Listens to "StageTime" plus the start channel when it is positive, otherwise
        // "StageTime1": StartChannel 3 gives "StageTime3", and -1 gives "StageTime1".
        if (bundle.Name == $"StageTime{(StartChannel > 0 ? StartChannel : 1)}")
            _currentTime = (double)bundle.Value;
    }

    private void TimerTick(object state)
    {
        try
        {
            lock (_sync)
                SetMeasuredValue();
        }
        catch (Exception e)
        {
            // The error is reported and swallowed, so later ticks still run.
            EngineGuard.Report(this, e, "{3B5C2B0E-6F0A-4E58-9A37-0C1D5E2F7A64}");
        }
    }

    public int StartChannel
    {
        get
        {
            var param = _startChannelParam;
            // -1 when no "Channel" param is bound.
            return param == null ? -1 : param.GetValue<int>(p => p.Assigned);
        }
    }

    private void SetMeasuredValue()
    {
        // A tick needs a measured param, a program param and a non-empty program.
        if (_measuredParam == null || _assignedParam == null || _program.Length == 0)
            return;

        var now = _clock.Elapsed.TotalMinutes;
        // Elapsed minutes since the last tick, capped. At speed 1 a normal 500 ms tick gives about
        // 0.0083, while a one-minute stall is cut to 0.0833.
        var step = Math.Min(now - _lastTick, MaxStep * Math.Max(1, EmulatorClock.Speed));
        _lastTick = now;

        var setpoint = GetSetpoint();
        if (_temperature == null)
        {
            _temperature = setpoint;
            _lastSetpoint = setpoint;
        }

        var failed = EngineFaults.IsHeaterFailed(_measuredParam.Id.DeviceId,
            _measuredParam.Id.DeviceNumber);
        // A failed heater aims at the lower of the setpoint and 25, so it can cool down but never
        // heat up.
        Advance(failed ? Math.Min(setpoint, Ambient) : setpoint, step);

        _measuredParam.Measured = _temperature.Value + _noise.NextValue();
        _measuredParam.Controlled = setpoint;

        // A 0.6 gap (100.6 against 100) is flagged while idle but accepted during an analysis.
        var wrong = Math.Abs(_temperature.Value - setpoint) > (_isAnalysis ? AnalysisTolerance : ReadyTolerance);
        // Wrong is written only when its value differs.
        if (_measuredParam.Wrong != wrong) _measuredParam.Wrong = wrong;
    }

    // Current program value. During an analysis the program time is the
    // stage time; otherwise the value at the program start is used.
    // A positive maximum temperature caps the value.
    private double GetSetpoint()
    {
        var value = GetProgramValue(_program, _isAnalysis ? _currentTime : 0);
        var maxTemp = GetDouble(_maxTempParam);
        // A program value of 300 with a maximum of 250 gives 250; a maximum of 0 or an unset one
        // leaves the value as it is.
        return maxTemp > 0 ? Math.Min(value, maxTemp) : value;
    }

    // Integrates the channel from the current temperature to the setpoint.
    // The cooling speed is limited in proportion to the excess over ambient;
    // in cryo mode only the cooling speed limit applies.
    private void Advance(double setpoint, double step)
    {
        if (step <= 0)
            return;
        // Device id "O" gets a faster response and higher default speed limits than other
        // thermostats.
        var oven = _measuredParam.Id.DeviceId == "O";
        var tau = oven ? 0.15 : 0.3;
        var damping = oven ? 0.08 : 0.15;
        var braking = oven ? 0.35 : 0.12;
        // Limits are in degrees per minute and fall back to these defaults when the param is
        // missing or not positive.
        var maxHeating = Limit(_heatingSpeedParam, oven ? 200 : 60);
        var maxCooling = Limit(_coolingSpeedParam, oven ? 100 : 40);
        var cryo = IsCryo;
        var ambient = cryo ? -200 : Ambient;
        // A setpoint jump of 10 over a 0.1-minute step adds 100 per minute to the desired rate.
        var velocity = (setpoint - _lastSetpoint) / step; // ff on setpoint change
        _lastSetpoint = setpoint;
        var t = _temperature.Value;
        var h = step / SubSteps;
        for (var i = 0; i < SubSteps; ++i)
        {
            var rate = (setpoint - t) / tau + velocity;
            // Outside cryo, cooling slows near ambient: a non-oven channel at 125 may cool by at
            // most min(40, 0.12×100) = 12 per minute.
            var rateLimit = cryo ? maxCooling : Math.Min(maxCooling, braking * Math.Max(t - ambient, 0));
            rate = Math.Max(Math.Min(rate, maxHeating), -rateLimit);
            // First-order lag on the rate: with h = 0.00083 and damping 0.15, each sub-step moves
            // _rate about 0.56% toward the limited rate.
            _rate += (rate - _rate) * h / damping;
            t += _rate * h;
        }

        _temperature = t;
    }

    // Program format: triples of (temperature, hold time, rate towards the
    // next temperature). A rate of 0 or less goes to the next temperature
    // at once.
    internal static double GetProgramValue(double[] program, double time)
    {
        // The array must not be empty, which SetMeasuredValue checks first. Trace for [50, 2, 10,
        // 100, 5]: at time 4, the hold ends at 2, the ramp of 50 at rate 10 lasts 5, so the value
        // is 50 + 50×2/5 = 70. At time 10, elapsed is 7 and then 12, giving 100. Past the end, the
        // last temperature is returned.
        var value = program[0];
        var elapsed = 0.0;
        for (var i = 0; i < program.Length; ++i)
        {
            switch (i % 3)
            {
                case 0:
                    value = program[i];
                    break;
                case 1:
                    elapsed += program[i];
                    if (time < elapsed)
                        return value;
                    break;
                case 2:
                    // A rate in the final slot has no next temperature and is ignored.
                    if (i + 1 < program.Length && program[i] > 0)
                    {
                        var next = program[i + 1];
                        var duration = Math.Abs(next - value) / program[i];
                        if (time < elapsed + duration)
                            return value + (next - value) * (time - elapsed) / duration;
                        elapsed += duration;
                    }

                    break;
            }
        }

        return value;
    }

    /// <summary>
    /// Cryo counts only when the param is bound and has an assigned value.
    /// </summary>
    private bool IsCryo => _cryoParam != null && _cryoParam.Assigned != null && _cryoParam.GetValue<bool>(p => p.Assigned);

    private static double GetDouble(Param param)
    {
        // 0 for a missing or unassigned param, which GetSetpoint reads as no cap and Limit reads
        // as use the default.
        return param != null && param.Assigned != null ? param.GetValue<double>(p => p.Assigned) : 0;
    }

    private static double Limit(Param param, double defaultValue)
    {
        var value = GetDouble(param);
        return value > 0 ? value : defaultValue;
    }

    public void AddParam(Param param)
    {
        lock (_sync)
        {
            // Params are matched by param id, and ids not listed here are ignored.
            switch (param.Id.ParamId)
            {
                case "THRT":
                    _measuredParam = param;
                    break;
                case "THRIsoTherm":
                    // The handler moves from the old program param to the new one, so only one
                    // param drives the program.
                    if (_assignedParam != null)
                        _assignedParam.PropertyChanged -= AssignedChanged;
                    _assignedParam = param;
                    CreateProgram();
                    _assignedParam.PropertyChanged += AssignedChanged;
                    break;
                case "Channel":
                    _startChannelParam = param;
                    break;
                case "THRMaxTemp":
                    _maxTempParam = param;
                    break;
                case "THRHeatingSpeed":
                    _heatingSpeedParam = param;
                    break;
                case "THRCoolingSpeed":
                    _coolingSpeedParam = param;
                    break;
                case "THRCryo":
                    _cryoParam = param;
                    break;
            }
        }
    }

    private void AssignedChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Rebuilds on any property change, serialised with the tick.
        lock (_sync)
            CreateProgram();
    }

    private void CreateProgram()
    {
        try
        {
            // A program that cannot be read as doubles becomes empty, which stops updates until it
            // changes again.
            _program = _assignedParam.Assigned == null ? Array.Empty<double>() : _assignedParam.GetValues<double>(p => p.Assigned).ToArray();
        }
        catch
        {
            _program = Array.Empty<double>();
        }
    }

    public bool RemoveParam(Param param)
    {
        lock (_sync)
        {
            if (param == _startChannelParam) _startChannelParam = null;
            if (param == _assignedParam)
            {
                _assignedParam.PropertyChanged -= AssignedChanged;
                _assignedParam = null;
                _program = Array.Empty<double>();
            }

            if (param == _measuredParam) _measuredParam = null;
            if (param == _maxTempParam) _maxTempParam = null;
            if (param == _heatingSpeedParam) _heatingSpeedParam = null;
            if (param == _coolingSpeedParam) _coolingSpeedParam = null;
            if (param == _cryoParam) _cryoParam = null;
            // True once the start channel, program and measured params are all unbound; the limit
            // and cryo params do not count.
            return _startChannelParam == null && _assignedParam == null && _measuredParam == null;
        }
    }

    public void Dispose()
    {
        _updateTimer.Dispose();
        EventBus.OnEvent -= OnEvent;
    }

    public void Start()
    {
        // An analysis cannot start without both a program and a measured param.
        if (_assignedParam == null || _measuredParam == null)
            return;
        // Program time starts at 0 until the first StageTime event arrives.
        _currentTime = 0;
        _isAnalysis = true;
    }

    public void Stop()
    {
        // The setpoint goes back to the program's start value, and the idle tolerance of 0.5
        // applies again.
        _isAnalysis = false;
    }
}
