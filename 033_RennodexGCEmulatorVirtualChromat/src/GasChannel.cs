/*
 * Emulates gas flow and pressure readings. GasEngine routes parameters into GasChannel instances
 * by device id and number, ticks them on a timer, and forwards start, stop and stage-time events.
 * On each tick, a channel moves every recognised controlled quantity toward the setpoint taken
 * from its program parameter with a first-order lag. It adds noise and writes the measured value.
 * After that, follower quantities are rescaled from the gas's flow. During analysis the program is
 * read at the current stage time, otherwise at time zero. The timer, bus events and collection
 * notifications all touch channels only under one shared lock.
 */
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Rennodex.GCEmulator.VirtualChromatograph;

internal class GasChannel
{
    private const double ReadyTolerance = 0.02;
    private const double MinTolerance = 0.05;
    private const double FlowResponse = 0.025;
    private const double PressureResponse = 0.05;
    private const double MaxStep = 1.0 / 12.0;
    private const double NoiseShare = 0.0001;
    private const double NoiseFloor = 0.0005;
    private const string Flow = "FC";

    /// <summary>
    /// With no "Channel" parameter the channel counts as -1, which matches every start and stop
    /// event.
    /// </summary>
    public int StartChannel => GetParam("Channel") is Param channelParam ? ParamValueHelper.GetValue<int>(channelParam, p => p.Assigned) : -1;

    public void AddParam(Param param)
    {
        _params[param.Id.ParamId] = param;
        // Dropping the state makes a replacing parameter start again from its setpoint or measured
        // value.
        _states.Remove(param.Id.ParamId);
    }

    public bool RemoveParam(Param param)
    {
        // Removal happens only for the same instance, so a late removal of a replaced parameter
        // leaves its successor in place.
        if (_params.TryGetValue(param.Id.ParamId, out var p) && ReferenceEquals(p, param))
        {
            _params.Remove(param.Id.ParamId);
            _states.Remove(param.Id.ParamId);
        }
        return _params.Count == 0;
    }

    /// <summary>
    /// Non-positive start channels take stage time from channel 1.
    /// </summary>
    public int TimeChannel { get { return StartChannel <= 0 ? 1 : StartChannel; } }

    public void Start() { _currentTime = 0; _isAnalysis = true; }
    public void Stop() { _isAnalysis = false; }
    public void SetTime(double time) { if (_isAnalysis) _currentTime = time; }

    public void Update(double now)
    {
        // Time is in minutes. The cap of 1/12 minute, scaled up by emulator speed above 1, stops a
        // long gap, such as the first tick after creation, from jumping the value straight to its
        // target.
        var step = Math.Min(now - _lastTick, MaxStep * Math.Max(1, EmulatorClock.Speed));
        _lastTick = now;
        if (step <= 0) return;

        var recognized = _params.Values.Select(p => new { Param = p, Match = GasParam.Match(p.Id.ParamId) }).Where(p => p.Match.Success).ToArray();
        foreach (var item in recognized.Where(p => Programs.ContainsKey(p.Match.Groups[2].Value)))
        {
            UpdateQuantity(item.Param, item.Match.Groups[1].Value, item.Match.Groups[2].Value, step);
        }
        //Ведомые - в конце такта
        foreach (var item in recognized.Where(p => Followers.Contains(p.Match.Groups[2].Value)))
        {
            UpdateFollower(item.Param, item.Match.Groups[1].Value);
        }
    }

    private void UpdateQuantity(Param param, string gas, string quantity, double step)
    {
        var measured = GetDouble(param.Measured);
        var setpoint = GetSetpoint(GetParam(gas + Programs[quantity]));
        if (measured == null && setpoint == null) return;
        // A new state starts at the setpoint, falling back to the measured value, so there is no
        // ramp-up. Later, a measured value that differs from the last one written was set from
        // outside and is adopted.
        if (!_states.TryGetValue(param.Id.ParamId, out var state)) _states[param.Id.ParamId] = state = new State { Value = setpoint ?? measured!.Value };
        else if (measured != null && state.Written != null && measured != state.Written) state.Value = measured.Value;
        var failed = EngineFaults.IsGasFailed(param.Id.DeviceId, param.Id.DeviceNumber);
        // First-order lag with time constant 0.025 min for FC and 0.05 min otherwise. A 500 ms
        // tick at speed 1 is about 0.00833 min, which closes about 28% of the gap for FC and 15%
        // for the others. On a gas fault the target becomes 0.
        if (setpoint.HasValue) state.Value += ((failed ? 0 : setpoint.Value) - state.Value) * (1 - Math.Exp(-step / (quantity == Flow ? FlowResponse : PressureResponse)));
        Write(param, state);
        if (setpoint == null) return;
        if (param.Controlled != null && GetDouble(param.Controlled) != setpoint) param.Controlled = setpoint.Value;
        // The tolerance is the larger of 2% of the setpoint and 0.05. For example, setpoint 100
        // allows 2 and setpoint 1 allows 0.05. Outside a fault, deviation is flagged only when no
        // analysis is running and IgnoreOutOfRange is off.
        var wrong = (failed || !_isAnalysis && !IgnoreOutOfRange) && Math.Abs(state.Value - setpoint.Value) > Math.Max(Math.Abs(setpoint.Value) * ReadyTolerance, MinTolerance);
        // Wrong is written only when it changes, or again when something else cleared it while it
        // still applies.
        if (wrong != state.Wrong || wrong && !param.Wrong) { state.Wrong = wrong; param.Wrong = wrong; }
    }

    private void UpdateFollower(Param param, string gas)
    {
        // A follower needs a numeric reading and a state for its gas's FC entry, which exists only
        // after that quantity has been updated.
        if (GetDouble(param.Measured) is not double measured || !_states.TryGetValue(gas + Flow, out var flow)) return;
        if (!_states.TryGetValue(param.Id.ParamId, out var state)) _states[param.Id.ParamId] = state = new();
        // The ratio is recomputed only after an outside change. For example, measured 10 with flow
        // 20 gives 0.5, and a later flow of 30 then writes 15.
        if (measured != state.Written) state.Factor = flow.Value > 0 ? measured / flow.Value : 0;
        // Storing the reading as written stops the ratio from being recomputed until the value
        // changes again, and the parameter is left as it is.
        if (state.Factor <= 0) { state.Written = measured; return; }
        state.Value = state.Factor * flow.Value;
        Write(param, state);
    }

    private void Write(Param param, State state)
    {
        // Noise could push a small value negative, so the result is clamped at 0.
        var written = Math.Max(state.Value + GetNoise(state.Value), 0);
        if (state.Written == written) return;
        param.Measured = written;
        // The stored value is read back from the parameter, so the next tick compares like with
        // like when detecting outside changes.
        state.Written = GetDouble(param.Measured);
    }

    /// <summary>
    /// The spread is |value|·0.0001 + 0.0005 times the noise sample. For example, 100 gives a scale
    /// of 0.0105. Values under 1e-6 get no noise, so zero stays zero.
    /// </summary>
    private double GetNoise(double value) => Math.Abs(value) < 1e-6 ? 0 : _noise.NextValue() * (Math.Abs(value) * NoiseShare + NoiseFloor);

    private double? GetSetpoint(Param? programParam)
    {
        if (programParam?.Assigned == null) return null;
        var values = ParamValueHelper.GetValues<double>(programParam, p => p.Assigned).ToArray();
        if (values.Length == 0) return null;
        return DiagnosticChannel.GetProgramValue(values, _isAnalysis ? _currentTime : 0);
    }

    private bool IgnoreOutOfRange => GetParam("IgnoreOutOfRange") is Param ignoreParam && ignoreParam.Assigned != null && ParamValueHelper.GetValue<bool>(ignoreParam, p => p.Assigned);

    private Param? GetParam(string paramId) => _params.TryGetValue(paramId, out var param) ? param : null;

    private static double? GetDouble(object? value)
    {
        // Strings implement IEnumerable, so a string value such as "12.5" also yields null.
        if (value == null || value is System.Collections.IEnumerable) return null;
        try { return Convert.ToDouble(value, CultureInfo.InvariantCulture); }
        catch { return null; }
    }

    private readonly Dictionary<string, Param> _params = [];
    private readonly Dictionary<string, State> _states = [];
    private readonly GaussNoise _noise = new(1);
    private bool _isAnalysis;
    private double _currentTime;
    private double _lastTick;

    private static readonly Dictionary<string, string> Programs = new()
    {
        ["FC"] = "IsoBar",
        ["FP"] = "IsoPress",
        ["FS"] = "IsoSpeed",
        ["FF"] = "IsoFlow",
    };

    private static readonly string[] Followers = ["DF", "FV"];

    /// <summary>
    /// Group 1 is the gas prefix, for example "GCA". Group 2 is the quantity, so "GCAFC" takes its
    /// setpoint from "GCAIsoBar".
    /// </summary>
    private static readonly Regex GasParam = new(@"^(GC[A-Z])(FC|FP|FS|FF|DF|FV)$", RegexOptions.Compiled);

    private class State
    {
        public double Value;
        public double? Written;
        public bool Wrong;
        public double Factor;
    }
}

internal class GasEngine : IDisposable
{
    public GasEngine(IEnumerable<Param> @params)
    {
        _params = @params;
        if (_params is INotifyCollectionChanged notifyParams) notifyParams.CollectionChanged += ParamsCollectionChanged;

        // Channels are filled under the lock because the event bus and timer may already call in.
        lock (_sync) AddParams([.. @params]);
        EventBus.OnEvent += OnEvent;

        _updateTimer = new(TimerTick);
        // The first tick runs at once, then every 500 ms.
        _updateTimer.Change(0, UpdateInterval);
    }

    private void TimerTick(object? state)
    {
        try
        {
            lock (_sync)
            {
                //Время в минутах
                var now = _clock.Elapsed.TotalMinutes;
                foreach (var channel in _channels.Values) channel.Update(now);
            }
        }
        catch (Exception ex) { EngineGuard.Report(this, ex, "{7D2A4F61-93B8-4C0E-A5D6-1E8F0B3C2A97}"); }
    }

    private void OnEvent(EventBundle bundle)
    {
        lock (_sync)
        {
            switch (bundle.Name)
            {
                case "Start":
                    GetChannels((int)bundle.Value).ProcessAll(ch => { ch.Start(); });
                    break;
                case "Stop":
                    GetChannels((int)bundle.Value).ProcessAll(ch => { ch.Stop(); });
                    break;
                default:
                    // A name like "StageTime3" gives number 3. The value is unboxed as double and
                    // goes to channels whose TimeChannel is 3.
                    if (!bundle.Name.StartsWith(StageTimeEvent) || !int.TryParse(bundle.Name[StageTimeEvent.Length..], out var number)) break;
                    var time = (double)bundle.Value;
                    _channels.Values.Where(ch => ch.TimeChannel == number).ProcessAll(ch => { ch.SetTime(time); });
                    break;
            }
        }
    }

    private GasChannel[] GetChannels(int startChannel) => _channels.Values.Where(ch => ch.StartChannel != 0 && (ch.StartChannel == startChannel || ch.StartChannel < 0)).ToArray();

    private void ParamsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        lock (_sync)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    // Reset carries no old items, so all channels are dropped at once.
                    _channels.Clear();
                    break;
                default:
                    if (e.OldItems != null) RemoveParams([.. e.OldItems.OfType<Param>()]);
                    if (e.NewItems != null) AddParams([.. e.NewItems.OfType<Param>()]);
                    break;
            }
        }
    }

    private void AddParams(Param[] @params)
    {
        foreach (var param in @params)
        {
            if (!_channels.TryGetValue(GetChannelId(param), out var channel)) _channels[GetChannelId(param)] = channel = new();
            channel.AddParam(param);
        }
    }

    private void RemoveParams(Param[] @params)
    {
        foreach (var param in @params)
            if (_channels.TryGetValue(GetChannelId(param), out var channel) && channel.RemoveParam(param)) _channels.Remove(GetChannelId(param));
    }

    /// <summary>
    /// A dot separates the parts, for example "GC.1".
    /// </summary>
    private static string GetChannelId(Param param) { return $"{param.Id.DeviceId}.{param.Id.DeviceNumber}"; }

    public void Dispose()
    {
        _updateTimer.Dispose();
        EventBus.OnEvent -= OnEvent;
        if (_params is INotifyCollectionChanged notifyParams) notifyParams.CollectionChanged -= ParamsCollectionChanged;
    }


    private const string StageTimeEvent = "StageTime";
    private const int UpdateInterval = 500;
    private readonly IEnumerable<Param> _params;
    private readonly System.Threading.Timer _updateTimer;
    private readonly System.Collections.Generic.Dictionary<string, GasChannel> _channels = [];
    private readonly ScaledStopwatch _clock = ScaledStopwatch.StartNew();
    private readonly object _sync = new();
}
