/*
 * Keeps a table of emulator faults keyed by kind and device, guarded by one lock that is shared by
 * the public calls and a worker thread started in the static constructor. Set stores a fault as
 * Armed and activates it at once when its trigger is Now. Otherwise the worker's Tick activates it
 * when the instrument stage or the measured analysis time reaches the trigger value. Activation
 * applies an effect to the chromatograph, its device parameters or EngineFaults, and Remove
 * reverts that effect. Tick also drops faults whose device no longer offers that fault kind and
 * expires active faults whose duration has run out.
 */
namespace Rennodex.Panel3.Communication;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.GCEmulator.VirtualChromatograph;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel3.Model;

/// <summary>
/// Неисправности эмулируемого прибора. Включаются сразу или по триггеру:
/// на этапе или на минуте анализа.
/// </summary>
public static class EmulatorFaults
{
    /// <summary>
    /// Fault kinds; Names must hold an entry for each kind, because Set rejects unknown kinds and
    /// the journal lines read Names[kind].
    /// </summary>
    public const string NoFlame = "NoFlame";
    public const string Heater = "Heater";
    public const string Gas = "Gas";
    public const string Lost = "Lost";
    public const string Silence = "Silence";

    /// <summary>
    /// Trigger kinds; Set turns any other string into Now.
    /// </summary>
    public const string Now = "Now";
    public const string AnalysisTime = "AnalysisTime";
    public const string Stage = "Stage";

    /// <summary>
    /// Fault states. A stored Fault is only ever Armed or Active; Off appears only in proxies for
    /// kinds with no stored fault.
    /// </summary>
    public const string Off = "Off";
    public const string Armed = "Armed";
    public const string Active = "Active";

    /// <summary>
    /// Pause between worker ticks, in milliseconds, as passed to Thread.Sleep.
    /// </summary>
    private const int TickInterval = 300;
    /// <summary>
    /// Upper bound on Duration in seconds, since Tick compares it with TotalSeconds; 86400 s is one
    /// day.
    /// </summary>
    private const int MaxDuration = 86400;

    private static readonly Dictionary<string, string> Names = new()
    {
        { NoFlame, "Погасло пламя" },
        { Heater, "Отказ нагревателя" },
        { Gas, "Нет газа" },
        { Lost, "Пропало устройство" },
        { Silence, "Прибор молчит" }
    };

    /// <summary>
    /// Matches parameter ids made of GC, one capital letter and FC, FP, FS or FF, e.g. GCAFP; a
    /// device with any such parameter offers the Gas fault.
    /// </summary>
    private static readonly Regex GasParam = new("^GC[A-Z](FC|FP|FS|FF)$", RegexOptions.Compiled);

    /// <summary>
    /// Guards Faults for both the public calls and the worker thread; the private helpers expect
    /// the caller to hold it already.
    /// </summary>
    private static readonly object Sync = new();
    private static readonly Dictionary<string, Fault> Faults = new();

    static EmulatorFaults()
    {
        PanelThreadHelper.StartThread(Work, nameof(EmulatorFaults), true, ApartmentState.Unknown);
    }

    /// <summary>
    /// Все неисправности, доступные устройствам текущего прибора, с состоянием.
    /// </summary>
    public static List<EmulatorFaultProxy> GetFaults(Chromatograph chromatograph)
    {
        // A null chromatograph yields an empty list rather than an exception.
        List<EmulatorFaultProxy> list = new();

        if (chromatograph == null)
            return list;

        lock (Sync)
        {
            // Silence is instrument-wide, so it is listed once with no device, ahead of the
            // per-device entries.
            list.Add(ToProxy(Silence, null, 0, null));

            // Iterates a snapshot of the device list.
            foreach (Device device in chromatograph.Devices.ToArray())
            {
                foreach (string kind in GetKinds(device))
                {
                    list.Add(ToProxy(kind, device.Id.Id, device.Id.Number, device.Name));
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Counts stored faults that have fired and are currently applied.
    /// </summary>
    public static int ActiveCount
    {
        get
        {
            lock (Sync)
                return Faults.Values.Count(f => f.State == Active);
        }
    }

    public static int ArmedCount
    {
        get
        {
            lock (Sync)
                return Faults.Values.Count(f => f.State == Armed);
        }
    }

    /// <summary>
    /// Создаёт или перезадаёт неисправность. deviceId/deviceNumber - пустые у Silence.
    /// Вернёт false, если неисправности такого типа нет у выбранного устройства.
    /// </summary>
    public static bool Set(Chromatograph chromatograph, string kind, string deviceId, int deviceNumber, string trigger, double triggerValue, int duration)
    {
        if (chromatograph == null)
            return false;

        // For example, a null or misspelled trigger becomes Now, so the fault is activated
        // immediately.
        if (trigger != AnalysisTime && trigger != Stage)
            trigger = Now;

        lock (Sync)
        {
            // Rejects a kind the chosen device does not offer, e.g. Heater on a device lacking
            // THRT or THRIsoTherm, so no fault is stored for it.
            if (kind == null || !Names.ContainsKey(kind) || !IsAvailable(chromatograph, kind, deviceId, deviceNumber))
                return false;

            string key = GetKey(kind, deviceId, deviceNumber);

            // An active fault is reverted before being overwritten, otherwise its effect (mute,
            // forced flame flag, hidden parameters) would stay with nothing left to undo it; an
            // Armed one was never applied, so replacing it is enough.
            if (Faults.TryGetValue(key, out Fault old) && old.State == Active)
                Revert(chromatograph, old);

            Fault fault = new()
            {
                Kind = kind,
                DeviceId = kind == Silence ? null : deviceId,
                DeviceNumber = kind == Silence ? 0 : deviceNumber,
                Trigger = trigger,
                TriggerValue = double.IsNaN(triggerValue) ? 0 : triggerValue,
                Duration = Math.Max(0, Math.Min(MaxDuration, duration)),
                State = Armed,
                Since = DateTime.Now
            };

            Faults[key] = fault;

            if (trigger == Now)
                Activate(chromatograph, fault);
            else
                EmulatorJournal.Add("Fault", GetSource(fault),
                    Names[kind] + ": ждёт " + (trigger == Stage ? "этапа " + fault.TriggerValue.ToString(System.Globalization.CultureInfo.InvariantCulture) : "минуты анализа " + fault.TriggerValue.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        return true;
    }

    /// <summary>
    /// Returns false when no fault is stored under the key; an Armed fault is dropped silently, an
    /// Active one is reverted and logged.
    /// </summary>
    public static bool Clear(Chromatograph chromatograph, string kind, string deviceId, int deviceNumber)
    {
        lock (Sync)
        {
            if (!Faults.TryGetValue(GetKey(kind, deviceId, deviceNumber), out Fault fault))
                return false;

            Remove(chromatograph, fault);
        }

        return true;
    }

    public static void ClearAll(Chromatograph chromatograph)
    {
        lock (Sync)
        {
            // Iterates a copy because Remove deletes from Faults during the loop.
            foreach (Fault fault in Faults.Values.ToArray())
                Remove(chromatograph, fault);
        }
    }

    private static void Work()
    {
        // Catches and logs each tick's exception so one failure does not stop the loop.
        while (true)
        {
            Thread.Sleep(TickInterval);

            try
            {
                Chromatograph chromatograph = PanelActivator.Chromatograph;

                if (chromatograph != null)
                    Tick(chromatograph);
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(EmulatorFaults), ex, "{A9C4E1F7-2B63-4D85-9E0A-7C3F5B1D8E26}");
            }
        }
    }

    private static void Tick(Chromatograph chromatograph)
    {
        lock (Sync)
        {
            if (Faults.Count == 0)
                return;

            // The stage is read once per tick and shared by every fault's trigger check.
            InstrumentStage? stage = EmulatorSeries.GetStage(chromatograph);

            foreach (Fault fault in Faults.Values.ToArray())
            {
                // Drops faults whose device has left the chromatograph or no longer has the
                // parameters for that kind.
                if (!IsAvailable(chromatograph, fault.Kind, fault.DeviceId, fault.DeviceNumber))
                {
                    Remove(chromatograph, fault);
                    continue;
                }

                // A fault activated here is checked for expiry in the same pass, but Since was
                // just reset, so it does not expire at once.
                if (fault.State == Armed && IsTriggered(chromatograph, fault, stage))
                    Activate(chromatograph, fault);

                if (fault.State != Active)
                    continue;

                // Since is reset on activation, so the duration counts from activation, not from
                // arming; e.g. Duration 60 activated at minute 3 of analysis is removed about 60 s
                // later.
                if (fault.Duration > 0 && (DateTime.Now - fault.Since).TotalSeconds >= fault.Duration)
                {
                    Remove(chromatograph, fault);
                    continue;
                }

                // NoFlame is reapplied every tick, so the forced values on the flame parameter win
                // if something else resets them in between.
                if (fault.Kind == NoFlame)
                    Apply(chromatograph, fault);
            }
        }
    }

    private static bool IsTriggered(Chromatograph chromatograph, Fault fault, InstrumentStage? stage)
    {
        switch (fault.Trigger)
        {
            case Stage:
                // The trigger value is rounded to the nearest whole number and compared as an
                // InstrumentStage, e.g. 2.4 matches stage 2.
                return stage == (InstrumentStage)(int)Math.Round(fault.TriggerValue);

            case AnalysisTime:
                // Analysis-time triggers can fire only while the stage is InProgress.
                if (stage != InstrumentStage.InProgress)
                    return false;

                object time = EmulatorSeries.GetStartParam(chromatograph, "CST")?.Measured;

                try
                {
                    // The CST start parameter's measured value is converted with invariant
                    // culture; e.g. trigger 5 fires once it reads 5 or more. A null value or a
                    // failed conversion just leaves the fault armed.
                    return time != null && Convert.ToDouble(time, System.Globalization.CultureInfo.InvariantCulture) >= fault.TriggerValue;
                }
                catch (Exception)
                {
                    return false;
                }

            default:
                // Now triggers always fire.
                return true;
        }
    }

    private static void Activate(Chromatograph chromatograph, Fault fault)
    {
        fault.State = Active;
        fault.Since = DateTime.Now;

        Apply(chromatograph, fault);

        EmulatorJournal.Add("Fault", GetSource(fault), Names[fault.Kind] + ": включена");
        EventsLogger.Info(nameof(EmulatorFaults), $"Неисправность {fault.Kind} {GetSource(fault)} включена");
    }

    /// <summary>
    /// Снимает неисправность: если она была активна - отвязывает её от эмулятора.
    /// </summary>
    private static void Remove(Chromatograph chromatograph, Fault fault)
    {
        // The entry is removed first, so the fault is gone from the table even when it was never
        // applied.
        Faults.Remove(GetKey(fault.Kind, fault.DeviceId, fault.DeviceNumber));

        // An armed fault had no effect applied, so there is nothing to revert or log.
        if (fault.State != Active)
            return;

        Revert(chromatograph, fault);

        EmulatorJournal.Add("Fault", GetSource(fault), Names[fault.Kind] + ": снята");
        EventsLogger.Info(nameof(EmulatorFaults), $"Неисправность {fault.Kind} {GetSource(fault)} снята");
    }

    private static void Apply(Chromatograph chromatograph, Fault fault)
    {
        // Null for Silence, because its DeviceId is null.
        Device device = FindDevice(chromatograph, fault.DeviceId, fault.DeviceNumber);

        switch (fault.Kind)
        {
            case Silence:
                chromatograph.IsMuted = true;
                break;

            case Heater:
                EngineFaults.SetHeater(fault.DeviceId, fault.DeviceNumber, true);
                break;

            case Gas:
                EngineFaults.SetGas(fault.DeviceId, fault.DeviceNumber, true);
                break;

            case NoFlame:
                Param flame = FindParam(device, "NF");

                if (flame != null)
                {
                    // The original flame Tag is captured only on the first application; later
                    // ticks would otherwise record the value this method itself forced.
                    if (!fault.Applied)
                        fault.WasSendable = true.Equals(flame.Tag);

                    if (!true.Equals(flame.Tag))
                        flame.Tag = true;

                    if (!flame.Wrong)
                        flame.Wrong = true;
                }
                break;

            case Lost:
                if (device != null)
                {
                    chromatograph.RemoveDevice(device, false);

                    // Remembers exactly which parameters had Tag true so Revert turns back on only
                    // those, not ones that were already off.
                    fault.Unsent = device.Params.ToArray().Where(p => true.Equals(p.Tag)).ToList();

                    foreach (Param param in fault.Unsent)
                        param.Tag = false;
                }
                break;
        }

        // Marks the first application done so later NoFlame ticks keep the saved WasSendable.
        fault.Applied = true;
    }

    private static void Revert(Chromatograph chromatograph, Fault fault)
    {
        switch (fault.Kind)
        {
            case Silence:
                if (chromatograph != null)
                {
                    chromatograph.IsMuted = false;

                    // After unmuting, all parameters are sent again when communication is running.
                    if (chromatograph.CommunicationManager.IsWorking)
                        chromatograph.SendAllParams();
                }
                break;

            case Heater:
                EngineFaults.SetHeater(fault.DeviceId, fault.DeviceNumber, false);
                break;

            case Gas:
                EngineFaults.SetGas(fault.DeviceId, fault.DeviceNumber, false);
                break;

            case NoFlame:
                Param flame = FindParam(FindDevice(chromatograph, fault.DeviceId, fault.DeviceNumber), "NF");

                if (flame != null)
                {
                    flame.Wrong = false;

                    // Tag is reset only when it was not true before the fault, keeping a flame
                    // parameter that was already selected for sending.
                    if (!fault.WasSendable)
                        flame.Tag = false;
                }
                break;

            case Lost:
                // Unsent may be null when the device was not found on activation, so the empty
                // list makes this a no-op.
                foreach (Param param in fault.Unsent ?? new List<Param>())
                    param.Tag = true;
                break;
        }
    }

    /// <summary>
    /// Kinds a device offers, from its parameter ids; every device offers Lost.
    /// </summary>
    private static IEnumerable<string> GetKinds(Device device)
    {
        // Built from a snapshot of the parameter list.
        HashSet<string> ids = new(device.Params.ToArray().Select(p => p.Id.ParamId));

        if (ids.Contains("NF"))
            yield return NoFlame;

        if (ids.Contains("THRT") && ids.Contains("THRIsoTherm"))
            yield return Heater;

        if (ids.Any(id => GasParam.IsMatch(id)))
            yield return Gas;

        yield return Lost;
    }

    private static bool IsAvailable(Chromatograph chromatograph, string kind, string deviceId, int deviceNumber)
    {
        // Silence needs no device and is always allowed.
        if (kind == Silence)
            return true;

        Device device = FindDevice(chromatograph, deviceId, deviceNumber);

        return device != null && GetKinds(device).Contains(kind);
    }

    private static Device FindDevice(Chromatograph chromatograph, string deviceId, int deviceNumber)
    {
        // A null id never matches a device, which keeps device-less calls from searching.
        if (deviceId == null)
            return null;

        return chromatograph?.Devices.ToArray().FirstOrDefault(d => d.Id.Id == deviceId && d.Id.Number == deviceNumber);
    }

    private static Param FindParam(Device device, string paramId)
    {
        return device?.Params.ToArray().FirstOrDefault(p => p.Id.ParamId == paramId);
    }

    private static string GetKey(string kind, string deviceId, int deviceNumber)
    {
        // Silence has one key for the whole instrument; other kinds combine kind, id and number,
        // e.g. Heater, TH, 2 gives Heater:TH2.
        return kind == Silence ? kind : $"{kind}:{deviceId}{deviceNumber}";
    }

    private static string GetSource(Fault fault)
    {
        // The journal source is the device id followed by its number, or null for Silence.
        return fault.Kind == Silence ? null : $"{fault.DeviceId}{fault.DeviceNumber}";
    }

    private static EmulatorFaultProxy ToProxy(string kind, string deviceId, int deviceNumber, string deviceName)
    {
        // A kind with no stored fault reports the defaults Off, Now, 0 and 0, with Since null.
        Faults.TryGetValue(GetKey(kind, deviceId, deviceNumber), out Fault fault);

        return new EmulatorFaultProxy
        {
            Kind = kind,
            DeviceId = deviceId,
            DeviceNumber = deviceNumber,
            DeviceName = deviceName,
            State = fault?.State ?? Off,
            Trigger = fault?.Trigger ?? Now,
            TriggerValue = fault?.TriggerValue ?? 0,
            Duration = fault?.Duration ?? 0,
            Since = fault == null ? null : fault.Since.ToString("s")
        };
    }

    /// <summary>
    /// Mutable record of one set fault; it is changed only under Sync.
    /// </summary>
    private class Fault
    {
        public string Kind;
        public string DeviceId;
        public int DeviceNumber;

        public string Trigger;
        public double TriggerValue;
        public int Duration;

        /// <summary>
        /// Holds one of the Armed or Active constants.
        /// </summary>
        public string State;
        /// <summary>
        /// Time the fault was set, reset on activation; expiry is measured from it.
        /// </summary>
        public DateTime Since;

        //Параметры, снятые с выдачи при пропаже устройства, для возврата.
        public List<Param> Unsent;

        //Был ли параметр пламени, выбранный для выдачи, до включения неисправности.
        public bool WasSendable;

        /// <summary>
        /// True after the first Apply; it guards the WasSendable capture.
        /// </summary>
        public bool Applied;
    }
}
