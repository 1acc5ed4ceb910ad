/*
 * Data objects for scheduler tasks, shaped for JSON. The abstract base holds the fields shared by
 * all tasks, such as activity, cycle counts, status, group actions and sync points. The subclasses
 * add analysis or detector setup details. The System.Text.Json polymorphism attributes write a
 * type discriminator, so a task read through the base type comes back as its concrete proxy.
 */
using System.Text.Json.Serialization;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.MSD;
using Rennodex.Panel.Common;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy;

/// <summary>
/// The discriminator strings match the class names of the two registered subclasses.
/// </summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(AnalysisTaskProxy), "AnalysisTaskProxy")]
[JsonDerivedType(typeof(SetupMsdTaskProxy), "SetupMsdTaskProxy")]
public abstract class SchedulerTaskProxy
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public bool IsActive { get; set; }
    public int Cycles { get; set; }
    public int CyclesCompleted { get; set; }
    public SchedulerTaskStatus Status { get; set; }
    public string? GroupId { get; set; }
    /// <summary>
    /// Starts as an empty array, so GroupActions is never null unless a caller assigns null.
    /// </summary>
    private ActionProxy[] _groupActions = new ActionProxy[0];
    public ActionProxy[] GroupActions { get => _groupActions; set => _groupActions = value; }
    /// <summary>
    /// null! only silences nullable warnings; the property stays null until it is set.
    /// </summary>
    public SchedulerSyncPointProxy[] SyncPoints { get; set; } = null!;
    /// <summary>
    /// ToEvent matches proxy tasks to model tasks by TaskId, not by Id.
    /// </summary>
    public string? TaskId { get; set; }
}

public class AnalysisTaskProxy : SchedulerTaskProxy
{
    public string? PeripheralPluginId { get; set; }
    public PeripheralSettingsProxy PeripheralSettings { get; set; } = null!;
    public string? Vials { get; set; }
    public AnalysisChromatogramPurpose Purpose { get; set; }
    public bool IsHighPriority { get; set; }
    public PeripheralDeviceProxy? PeripheralDevice { get; set; }
    public int PeripheralNumber { get; set; }
    public ConnectionParameters PeripheralConnection { get; set; } = null!;
    public bool IsDirectConnected { get; set; }
    public SampleInfoProxy[] SampleInfos { get; set; } = null!;
    public Vial? CurrentVial { get; set; }
    public int CurrentVialIndex { get; set; }
    public int StartChannel { get; set; }
    public ActionProxy[]? SingleActions { get; set; }
}

public class SetupMsdTaskProxy : SchedulerTaskProxy
{
    public MsdSetupAction SetupAction { get; set; }
    public TroubleAction TroubleAction { get; set; }
    public string? CommChannelId { get; set; }
    public string? Recepients { get; set; }
    public string? AutoTuneName { get; set; }
}

public class TestTaskProxy : SchedulerTaskProxy
{
    public string TestProperty { get; set; }
    public AnalysisChromatogramPurpose Purpose { get; set; }
    /// <summary>
    /// Starts with one default sample info rather than an empty array.
    /// </summary>
    private AnalysisSampleInfo[] _sampleInfo = new AnalysisSampleInfo[] { new AnalysisSampleInfo() };
    public AnalysisSampleInfo[] SampleInfo { get => _sampleInfo; set => _sampleInfo = value; }
}
