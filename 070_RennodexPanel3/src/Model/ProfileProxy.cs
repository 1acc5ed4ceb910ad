/*
 * A transferable mirror of AggregatorProfile, with helpers that copy in both directions. Each copy
 * sets the scalar settings, then clears the target's Instruments and Sessions lists and refills
 * them with new objects filled through CopyTo. The target therefore receives fresh list elements
 * rather than the source's own objects. RemoteAddress and RemotePort are not copied either way,
 * and IsConnected only flows toward the proxy.
 */
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel3.Helpers;

namespace Rennodex.Panel3.Model;

public class ProfileProxy
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public int StartChannelsCount { get; set; }
    public bool AutoRun { get; set; }
    public int DiagnosticStorageTime { get; set; }
    public string? Method { get; set; }
    public bool AutoLoadMethod { get; set; }
    public bool AutoSaveDiagnosticsLog { get; set; }
    
    /// <summary>
    /// Starting with empty lists lets the copy helpers call Clear without null checks.
    /// </summary>
    public List<InstrumentInfo> Instruments { get; set; } = [];
    public string RemoteAddress { get; set; }
    public int RemotePort { get; set; }
    public List<AggregatorSession> Sessions { get; set; } = [];
    public bool IsConnected { get; set; }
    public string? UserId { get; set; }
    public bool AutoRunScheduler
    {
         get; set;
    }
}


public static class ProfileHelper
{
    /// <summary>
    /// Always builds a new proxy and delegates the filling to CopyToProfileProxy.
    /// </summary>
    public static ProfileProxy ToProfileProxy(this AggregatorProfile source)
    {
        var result = new ProfileProxy();
        source.CopyToProfileProxy(result);
        return result;
    }

    public static void CopyToProfileProxy(this AggregatorProfile source, ProfileProxy target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.StartChannelsCount = source.StartChannelsCount;
        target.DiagnosticStorageTime = source.DiagnosticStorageTime;
        target.AutoRun = source.AutoRun;
        target.AutoLoadMethod = source.AutoLoadMethod;
        target.AutoRunScheduler = source.AutoRunScheduler;
        target.Method = source.Method;
        // Clearing first means repeated copies into the same proxy replace entries instead of
        // adding to them: a proxy holding three instruments ends with two when the profile has
        // two.
        target.Instruments.Clear();
        target.AutoSaveDiagnosticsLog = source.AutoSaveDiagnosticsLog;
        target.IsConnected = source.IsConnected;
        target.UserId = source.UserId;
        foreach (var instrumentInfo in source.Instruments)
        {
            // Each proxy entry is a new InstrumentInfo filled by CopyTo, not the profile's own
            // object.
            var targetInfo = new InstrumentInfo();
            instrumentInfo.CopyTo(targetInfo);
            target.Instruments.Add(targetInfo);
        }
        target.Sessions.Clear();
        foreach (var s in source.Sessions)
        {
            var t = new AggregatorSession();
            s.CopyTo(t);
            target.Sessions.Add(t);
        }

    }

    /// <summary>
    /// The reverse copy keeps the same order and list rebuilding but does not write IsConnected to
    /// the profile.
    /// </summary>
    public static void CopyToProfile(this ProfileProxy source, AggregatorProfile target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.StartChannelsCount = source.StartChannelsCount;
        target.DiagnosticStorageTime = source.DiagnosticStorageTime;
        target.AutoRun = source.AutoRun;
        target.AutoLoadMethod = source.AutoLoadMethod;
        target.AutoRunScheduler = source.AutoRunScheduler;
        target.Method = source.Method;
        target.Instruments.Clear();
        target.AutoSaveDiagnosticsLog = source.AutoSaveDiagnosticsLog;
        target.UserId = source.UserId;
        foreach (var instrumentInfo in source.Instruments)
        {
            var targetInfo = new InstrumentInfo();
            instrumentInfo.CopyTo(targetInfo);
            target.Instruments.Add(targetInfo);
        }
        target.Sessions.Clear();
        foreach (var s in source.Sessions)
        {
            var t = new AggregatorSession();
            s.CopyTo(t);
            target.Sessions.Add(t);
        }
    
    }
}
