/*
 * A SignalR hub that pushes changes in the active aggregator's maintenance operations to every
 * connected client and lets clients read, edit and reset those operations. All state is static and
 * shared by every hub instance: the constructor subscribes to aggregator connect and disconnect
 * events, and a connect builds a change tracker plus a recurring timer. Tracker events queue the
 * changed operations, and each timer tick sends either a full snapshot or one message per queued
 * operation.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel3.Helpers;
using Rennodex.Panel3.Maintenance;
using Rennodex.Panel3.Maintenance.Operations;
using Rennodex.Panel3.Model.Maintenance;
using Microsoft.AspNetCore.SignalR;

#endregion

namespace Rennodex.Panel3.Communication;

public class MaintenanceChannel : Hub
{
    #region

    private static MaintenanceManager _manager;
    /// <summary>
    /// Holds operations changed since the last tick. It is also the lock object that guards tracker
    /// creation, timer creation and the flush.
    /// </summary>
    private static readonly ConcurrentDictionary<MaintenanceOperation, EventArgs> UpdatedOperations = new();
    private static Timer _updateTimer;
    /// <summary>
    /// Set by collection-level changes. The next tick then sends a full snapshot.
    /// </summary>
    private static bool _fullUpdate;
    private static ChangeTracker _tracker;
    #endregion

    /// <summary>
    /// A hub object can be built many times, so each handler is removed before it is added to keep
    /// a single subscription. If an aggregator is already active, the Connected event has already
    /// fired, so subscription happens here instead.
    /// </summary>
    public MaintenanceChannel(IHubContext<MaintenanceChannel> hubContext)
    {
        HubContextProvider.Maintenance = hubContext;

        AggregatorManager.Instance.Connected -= AggregatorConnected;
        AggregatorManager.Instance.Disconnected -= AggregatorDisconnected;
        AggregatorManager.Instance.Connected += AggregatorConnected;
        AggregatorManager.Instance.Disconnected += AggregatorDisconnected;
        var aggregator = AggregatorManager.Instance.ActiveAggregator;
        if (aggregator != null)
            AggregatorConnected(aggregator.Engine);
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        return base.OnDisconnectedAsync(exception);
    }

    public override Task OnConnectedAsync()
    {
        SignalRAuth.PrepareHeaders(Context);
        SignalRAuth.SetCulture(Context);
        return base.OnConnectedAsync();
    }

    /// <summary>
    /// Stops change delivery by detaching the tracker and disposing the timer. _manager still
    /// refers to the previous manager.
    /// </summary>
    private static void AggregatorDisconnected(AggregatorEngine obj)
    {
        if (_tracker != null)
            _tracker.Changed -= OperationsChanged;
        _tracker = null;

        _updateTimer?.Dispose();
        _updateTimer = null;
    }

    private static void AggregatorConnected(AggregatorEngine obj)
    {
        _manager = AggregatorManager.Instance.ActiveAggregator.MaintenanceManager;

        SubscribeMaintenance();
    }

    private static void SubscribeMaintenance()
    {
        lock (UpdatedOperations)
        {
            // The null checks let every hub construction call this without creating a second
            // tracker or timer.
            if (_tracker == null)
            {
                _tracker = new ChangeTracker(_manager.Maintenances, null, null, 50);
                _tracker.Changed += OperationsChanged;
            }

            if (_updateTimer == null)
                _updateTimer = PanelThreadHelper.LaunchTimer(UpdateOperations, 1000, 0);
        }
    }

    private static void UpdateOperations()
    {
        lock (UpdatedOperations)
        {
            if (_fullUpdate)
            {
                // Queued single-operation updates are dropped because the full snapshot sent next
                // replaces them.
                UpdatedOperations.Clear();
                HubContextProvider.Maintenance.Clients.All.SendAsync("MaintenanceFullUpdate", GetMaintenanceStatic());
                _fullUpdate = false;
            }

            // The keys are copied so entries can be removed during the loop. If a send throws, its
            // entry is not removed and is retried on a later tick.
            var keys = UpdatedOperations.Keys.ToArray();
            foreach (var o in keys)
                try
                {
                    HubContextProvider.Maintenance.Clients.All.SendAsync("MaintenanceOperationChanged", o);
                    Rennodex.Converter.Logger.EventsLogger.Debug("MaintenanceChannel", "MaintenanceOperationChanged " + o.Description);
                    UpdatedOperations.TryRemove(o, out _);
                }
                catch (Exception e)
                {
                    Rennodex.Converter.Logger.EventsLogger.Error("MaintenanceChannel", e, "29E86923-37AC-4D45-B57A-421CE21ADB38");
                }
        }
    }

    private static void OperationsChanged(object sender, EventArgs e)
    {
        if (sender is MaintenanceOperation o)
            lock (UpdatedOperations)
            {
                // TryAdd keeps the first event for an operation that is already queued, so each
                // tick sends at most one message per operation.
                UpdatedOperations.TryAdd(o, e);
            }

        // This check runs for any sender, including ones that are not operations.
        if (e is NotifyCollectionChangedEventArgs) _fullUpdate = true;
    }

    public MaintenanceInstrumentProxy[] GetMaintenance()
    {
        SignalRAuth.SetCulture(Context);
        return GetMaintenanceStatic();
    }

    public static MaintenanceInstrumentProxy[] GetMaintenanceStatic()
    {
        // ID is the Name of the instrument key whose value is this maintenance's instrument. It
        // becomes "" when there is no active aggregator or no instrument matches.
        return _manager.Maintenances.Select(m => new MaintenanceInstrumentProxy
        {
            ID = AggregatorManager.Instance.ActiveAggregator?.Engine?.Instruments
                .FirstOrDefault(i => i.Value == m.Instrument).Key?.Name ?? "",
            Operations = m.Operations.Select(o => MaintenanceOperationHelper.ToProxy(o)).ToArray()
        }).ToArray();
    }

    public void SetMaintenanceOperation(MaintenanceOperationProxy[] operations)
    {
        // Each proxy is matched by OperationId against all operations of all maintenances. The
        // first match is updated in place, and unknown IDs are ignored.
        foreach (var operation in operations)
        {
            var originalOperation = _manager.Maintenances
                .SelectMany(m => m.Operations)
                .FirstOrDefault(o => o.OperationId == operation.OperationId);
            if (originalOperation != null) MaintenanceOperationHelper.ToOperation(operation, originalOperation);
        }
    }

    public void ResetOperation(MaintenanceOperationProxy[] operations)
    {
        // Uses the same OperationId lookup as SetMaintenanceOperation but calls Reset on the
        // match.
        foreach (var operation in operations)
        {
            var originalOperation = _manager.Maintenances
                .SelectMany(m => m.Operations)
                .FirstOrDefault(o => o.OperationId == operation.OperationId);
            if (originalOperation != null) originalOperation.Reset();
        }
    }
}
