/*
 * SignalR hub that exposes one process-wide scheduler manager to connected clients. Hub methods
 * read and edit events, tasks, sample infos, actions, sync lines and peripheral devices, while
 * static handlers push changes back to clients. Change trackers on the scheduler and on the device
 * list call SchedulerChanged and DevicesChanged, which only record the changed object in pending
 * dictionaries. A timer started by SubscribeScheduler flushes those dictionaries every
 * UpdateInterval milliseconds through UpdateScheduler and UpdateElement. Clients get scheduler
 * pushes only after calling GetScheduler and device pushes only after calling GetDevices, and Init
 * must run first because it creates the shared manager and wires the trackers, handlers and timer.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Communication;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Log;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Proxy;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

#nullable enable

namespace Rennodex.Panel3.Communication {
  public partial class SchedulerChannel : Hub {

	  /// <summary>
	  /// Connection ids of clients that called GetScheduler. Only the keys are used, as the
	  /// recipient list for scheduler, task, event, state and device-data pushes.
	  /// </summary>
	  static readonly ConcurrentDictionary<string, SchedulerManager> SchedulerContext = new();
    /// <summary>
    /// Connection ids of clients that called GetDevices. UpdateScheduler sends
    /// UpdatePeripheralDevice only to these.
    /// </summary>
    static readonly ConcurrentDictionary<string, SchedulerManager> DevicesContext = new();

    /// <summary>
    /// Pending scheduler changes, keyed by the changed object or the SchedulerStateKey sentinel,
    /// with the recorded event args. Recording and flushing both lock on this instance, so a tick
    /// never interleaves with SchedulerChanged.
    /// </summary>
    static readonly ConcurrentDictionary<object, EventArgs> UpdatedSchedulerElements = new();
    /// <summary>
    /// Pending device changes. A later change of the same device overwrites the stored args, so
    /// each device is sent at most once per tick.
    /// </summary>
    static readonly ConcurrentDictionary<IPeripheralDevice, EventArgs> UpdatedDevices = new();
    /// <summary>
    /// Tracker over the current scheduler. It is replaced, and its handler moved, whenever
    /// SubscribeScheduler runs.
    /// </summary>
    static ChangeTracker? _schedulerTracker;
    /// <summary>
    /// Periodic timer whose callback is UpdateScheduler. SubscribeScheduler disposes and recreates
    /// it.
    /// </summary>
    static Timer? _updateTimer;
    static ChangeTracker? _devicesTracker;
    /// <summary>
    /// Guards the dispose-and-recreate of _devicesTracker, which both SubscribeScheduler and
    /// ManagerPropertyChanged can start.
    /// </summary>
    static readonly object _devicesTrackerSync = new();

    /// <summary>
    /// Flush period in milliseconds. Recorded changes reach clients on the next tick, about half a
    /// second later at most.
    /// </summary>
    public const int UpdateInterval = 500;
    /// <summary>
    /// Sentinel key meaning that the scheduler run state changed. UpdateElement turns it into one
    /// UpdateSchedulerState message instead of a full scheduler push.
    /// </summary>
    static readonly object SchedulerStateKey = new();

    /// <summary>
    /// Scheduler properties treated as run state. A change to any of them queues only the sentinel,
    /// not the scheduler itself.
    /// </summary>
    static readonly HashSet<string> StateProperties = new() { nameof(Scheduler.IsCycled), nameof(Scheduler.IsBusy), nameof(Scheduler.IsPaused), nameof(Scheduler.CurrentEvent) };
		/// <summary>
		/// Subset of the state properties that must also be persisted. A change to one of them sets
		/// _stateNeedsStore, so the next flush stores settings.
		/// </summary>
		static readonly HashSet<string> StoredStateProperties = new() { nameof(Scheduler.IsCycled) };
		/// <summary>
		/// Set by SchedulerChanged and cleared by the next flush that stores settings.
		/// </summary>
		static bool _stateNeedsStore;

    /// <summary>
    /// SignalR creates a hub instance for each call, so every call refreshes the shared hub
    /// context. The static timer and event handlers use that context to reach clients outside any
    /// hub call.
    /// </summary>
    public SchedulerChannel(IHubContext<SchedulerChannel> hubContext) {
      HubContextProvider.Scheduler = hubContext;
    }

    /// <summary>
    /// Timer callback that prunes, persists and sends pending scheduler changes, then sends pending
    /// device changes. Each section runs under the lock of its dictionary, which also serialises
    /// timer ticks that overlap.
    /// </summary>
    static void UpdateScheduler(object? state) {
	    if (HubContextProvider.Scheduler == null)
		    return;

	    // Recipients are captured once per tick from the registered connection ids.
	    var client = HubContextProvider.Scheduler.Clients.Clients(SchedulerContext.Select(c => c.Key).ToList());

      List<KeyValuePair<object, EventArgs>> elementsForUpdate;
      lock (UpdatedSchedulerElements) {
        // Удаление обновлений, для которых корневой элемент не обновлялся
        elementsForUpdate = new();
        // A change is dropped when an ancestor of it is itself pending, because sending the
        // ancestor already carries it. The ancestor is looked for directly, through the owner of
        // an owned item, or through the parent of the first scheduler element in a collection.
        // E.g. a pending task whose event is also pending is removed, and only the event is sent.
        foreach (var updatedSchedulerElement in UpdatedSchedulerElements.ToArray()) {
          var ue = GetUpdatedParent(updatedSchedulerElement.Key as SchedulerElement);
          if (ue != null)
            elementsForUpdate.Add(updatedSchedulerElement);
          else {
            var op = GetOwnerItemParent(updatedSchedulerElement.Key);
            if (op != null) {
              ue = GetUpdatedParent(op as SchedulerElement);
              if (ue != null) {
                elementsForUpdate.Add(updatedSchedulerElement);
                continue;
              }
            }

            var ep = GetEnumerableItemParent(updatedSchedulerElement.Key);
            if (ep != null) {
              ue = GetUpdatedParent(ep);
              if (ue != null) {
                elementsForUpdate.Add(updatedSchedulerElement);
                continue;
              }
            }
          }

        }

        elementsForUpdate.ProcessAll(r => UpdatedSchedulerElements.TryRemove(r.Key, out _));

        // When a whole Scheduler is pending, the separate state and settings messages are dropped,
        // leaving only UpdateScheduler for this tick.
        if (UpdatedSchedulerElements.Keys.OfType<Scheduler>().Any()) {
          UpdatedSchedulerElements.TryRemove(SchedulerStateKey, out _);
          foreach (var settingsForRemoval in UpdatedSchedulerElements.Keys.OfType<SchedulerSettings>().ToArray()) {
            UpdatedSchedulerElements.TryRemove(settingsForRemoval, out _);
          }
        }

				var updatedElements = UpdatedSchedulerElements.Keys;
        // Settings are stored at most once per tick. This happens when a stored state property
        // changed, or when any scheduler element or settings object is still pending after
        // pruning. The profile is passed as null when there is no active aggregator.
        if (_stateNeedsStore || updatedElements.OfType<SchedulerElement>().Any() || updatedElements.OfType<SchedulerSettings>().Any()) {
          _stateNeedsStore = false;
          StoreManager.StoreSettings(nameof(SchedulerChannel), AggregatorManager.Instance.ActiveAggregator?.Profile);
        }

        // Each entry is removed after UpdateElement returns. UpdateElement catches and logs its
        // own exceptions, so one failing element does not stop the rest.
        foreach (var (element, _) in UpdatedSchedulerElements.ToArray()) {
          UpdateElement(element, client);
          UpdatedSchedulerElements.TryRemove(element, out _);
        }
      }

      client = HubContextProvider.Scheduler.Clients.Clients(DevicesContext.Select(c => c.Key).ToList());
      lock (UpdatedDevices) {
		    foreach (var device in UpdatedDevices.ToArray()) {
			    // Sends are fire-and-forget; a failed send is not observed here.
			    _ = client.SendAsync("UpdatePeripheralDevice", device.Key.ToProxy());
          // The removed key is the first pending device with the same Id, looked up again rather
          // than reusing device.Key.
          var declaredKey = UpdatedDevices.Keys.FirstOrDefault(d => d.Id == device.Key.Id)!;
          UpdatedDevices.TryRemove(declaredKey, out _);
        }
      }
    }

    /// <summary>
    /// Returns a pending key that is the ancestor of el of that key's own type, compared by
    /// reference. Returns null when el is null or no pending key matches.
    /// </summary>
    static SchedulerElement? GetUpdatedParent(SchedulerElement? el) => UpdatedSchedulerElements.FirstOrDefault(e => el?.GetParent(e.Key.GetType()) == e.Key).Key as SchedulerElement;

    /// <summary>
    /// Maps a pending object to one client message. Tasks, events, the scheduler, settings and
    /// sample infos are sent directly. Any other scheduler element, owned item or collection walks
    /// up to its parent or owner; for a collection that is the parent of its first scheduler
    /// element. C# takes the first matching case, so the specific types must stay above the general
    /// ones.
    /// </summary>
    static void UpdateElement(object? element, IClientProxy clients) {
	    try {
		    // Reference comparison with the sentinel. It is checked before the switch because the
		    // sentinel is a plain object that no case would match.
		    if (element == SchedulerStateKey) {
			    var state = _manager?.Scheduler?.ToStateProxy();
			    if (state != null)
				    _ = clients.SendAsync("UpdateSchedulerState", state);
		    } else {
			    switch (element) {
				    case null:
					    return;

				    case SchedulerTask task:
					    _ = clients.SendAsync("UpdateTask", task.ToProxy());
					    break;

				    case SchedulerEvent @event:
					    _ = clients.SendAsync("UpdateEvent", @event.ToProxy());
					    break;

				    case Scheduler scheduler:
					    _ = clients.SendAsync("UpdateScheduler", scheduler.ToProxy());
					    EventsLogger.Debug("SchedulerChannel", "UpdateScheduler");
					    break;

				    case SchedulerSettings settings:
					    _ = clients.SendAsync("UpdateSchedulerSettings", settings);
					    break;

				    case AnalysisSampleInfo sampleInfo:
					    // A sample info is pushed as its whole owning task. The cast throws if the
					    // owner is not an AnalysisTask, and the catch below logs it.
					    _ = clients.SendAsync("UpdateTask", ((AnalysisTask)sampleInfo.Owner).ToProxy());
					    break;

				    case SchedulerElement schedulerElement:
					    UpdateElement(schedulerElement.Parent, clients);
					    break;

				    case IOwnedItem ownedItem:
					    UpdateElement(ownedItem.Owner, clients);
					    break;

				    case IEnumerable enumerable:
					    var e = enumerable.OfType<SchedulerElement>().FirstOrDefault();
					    if (e != null) {
						    UpdateElement(e.Parent, clients);
					    } else {
						    // A collection with no scheduler element, including an empty one,
						    // causes a full scheduler push.
						    UpdateElement(_manager!.Scheduler, clients);
					    }

					    break;
			    }
		    }

	    } catch (Exception ex) {
		    EventsLogger.Error("SchedulerChannel", ex, "{82894764-ABB7-4092-B0FE-3A76EC59DD57}");
	    }
    }

    /// <summary>
    /// Returns the owner only when it is a scheduler element. The pruning step uses it to test the
    /// owner for a pending ancestor.
    /// </summary>
    static object? GetOwnerItemParent(object? source) => (source as IOwnedItem)?.Owner as SchedulerElement;

    /// <summary>
    /// Returns the parent of the first scheduler element in a collection. Returns null for
    /// non-collections and for collections without scheduler elements.
    /// </summary>
    static SchedulerElement? GetEnumerableItemParent(object? source) => (source as IEnumerable)?.OfType<SchedulerElement>().FirstOrDefault()?.Parent;

    /// <summary>
    /// Handler for the scheduler log collection. Each new SmartMessage is written to the audit
    /// trail and then broadcast to every connected client, not only registered ones. Removals and
    /// resets carry no NewItems and are ignored.
    /// </summary>
    static void LogMessagesChanged(object? sender, NotifyCollectionChangedEventArgs e) {
	    if (e.NewItems == null)
		    return;

	    foreach (SmartMessage smartMessage in e.NewItems.OfType<SmartMessage>()) {
		    // Auditing happens before the context check, so messages are audited even when no hub
		    // context exists yet.
		    Audit.Write(smartMessage.Value, smartMessage.Params, AuditRecordType.SchedulerMessage);

		    var channel = HubContextProvider.Scheduler;
		    if (channel == null)
			    continue;
		    _ = channel.Clients.All.SendAsync("LogMessage", smartMessage);
	    }
    }

	  /// <summary>
	  /// Returns a snapshot array, so the caller does not enumerate the live log collection.
	  /// Returns null when there is no manager or log.
	  /// </summary>
	  public SmartMessage[]? GetLog() => _manager?.Log?.Messages.ToArray();

    /// <summary>
    /// Devices currently subscribed to OnDataToUI, kept so the next SubscribeDevices call can
    /// detach them.
    /// </summary>
    static IPeripheralDevice[] _devices = Array.Empty<IPeripheralDevice>();
    /// <summary>
    /// Moves the OnDataToUI handler from the previous device set to the new one. Removing before
    /// adding keeps each device at a single handler even when it appears in both sets. A null array
    /// leaves the current subscriptions and _devices unchanged.
    /// </summary>
    private static void SubscribeDevices(IPeripheralDevice[]? devices) {
      if (devices == null)
        return;

      foreach (ISettingsExportSupportDevice eventsDevice in _devices.OfType<ISettingsExportSupportDevice>().ToArray()) {
        eventsDevice.OnDataToUI -= OnDeviceDataToUI;
      }

      foreach (ISettingsExportSupportDevice eventsDevice in devices.OfType<ISettingsExportSupportDevice>()) {
        eventsDevice.OnDataToUI -= OnDeviceDataToUI;
        eventsDevice.OnDataToUI += OnDeviceDataToUI;
      }

      _devices = devices;
    }

    /// <summary>
    /// Forwards data raised by a device to scheduler clients, tagged with the device Id. Data from
    /// a device not found by Id in the manager's ConnectedDevices is dropped.
    /// </summary>
    private static void OnDeviceDataToUI(ISettingsExportSupportDevice sender, string data) {
      var channel = HubContextProvider.Scheduler;

      if (channel == null)
        return;

      var device = _manager?.ConnectedDevices.FirstOrDefault(d => d.Key.Id == sender.Id).Key as ISettingsExportSupportDevice;
      if (device == null)
        return;

      var client = HubContextProvider.Scheduler?.Clients.Clients(SchedulerContext.Select(c => c.Key).ToList())!;
      _ = client.SendAsync("DeviceDataToUI", device.Id, data);
    }

		/// <summary>
		/// Rewires everything for the manager's current scheduler: a new scheduler tracker, the
		/// manager property handler, the device tracker, a restarted flush timer, an immediate
		/// settings store and profile save, and device subscriptions. Any exception is logged and
		/// swallowed, so the steps after the failing one do not run.
		/// </summary>
		static void SubscribeScheduler(SchedulerManager manager) {
      try {
        if (_schedulerTracker != null)
          _schedulerTracker.Changed -= SchedulerChanged;
        _schedulerTracker = new(manager.Scheduler!, null, new[] { typeof(IInstrument) }, 10);
        _schedulerTracker.Changed += SchedulerChanged;

        // Detaching before attaching keeps repeated calls from stacking handlers on the same
        // manager.
        manager.PropertyChanged -= ManagerPropertyChanged;
        manager.PropertyChanged += ManagerPropertyChanged;

        RunDevicesTracker();

        _updateTimer?.Dispose();
        // The old timer is disposed first, so only one timer drives UpdateScheduler. A due time of
        // 0 fires the first flush at once.
        _updateTimer = new(UpdateScheduler);
        _updateTimer.Change(0, UpdateInterval);

        StoreManager.StoreSettings(nameof(SchedulerChannel), manager.Aggregator.Profile);
        AggregatorProfileManager.Profiles.Save(manager.Aggregator.Profile, null);

        SubscribeDevices(manager?.Devices.Select(d => d.Device).ToArray());
      } catch (Exception exception) {
        EventsLogger.Error(nameof(SchedulerChannel), exception, "{ 94373948-FFCC-43C9-9622-F1360B6B5DE4}");
      }
    }

    /// <summary>
    /// Reacts to manager property changes. A new Scheduler resubscribes everything and queues a
    /// full scheduler push. A new Log moves the message handler to the new log. A change to Devices
    /// or ConnectedDevices rebuilds the device tracker.
    /// </summary>
    static void ManagerPropertyChanged(object? sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == nameof(SchedulerManager.Scheduler)) {
        // The lock is held across resubscription, so a flush cannot run between replacing the
        // tracker and queuing the new scheduler.
        lock (UpdatedSchedulerElements) {
          SubscribeScheduler(_manager!);
          UpdatedSchedulerElements[_manager!.Scheduler!] = new PropertyChangedEventArgs("");
        }
      } else if (e.PropertyName == nameof(SchedulerManager.Log)) {
	      if (_logWriter != null)
		      _logWriter.Messages.CollectionChanged -= LogMessagesChanged;
	      _logWriter = _manager?.Log;
	      if (_logWriter != null)
		      _logWriter.Messages.CollectionChanged += LogMessagesChanged;
      }

      if (e.PropertyName is nameof(SchedulerManager.Devices) or nameof(SchedulerManager.ConnectedDevices)) {
        RunDevicesTracker();
      }

    }

	  /// <summary>
	  /// Log whose Messages collection currently has LogMessagesChanged attached, kept so the
	  /// handler can be detached when the log is replaced.
	  /// </summary>
	  private static SchedulerLogWriter? _logWriter;

	  /// <summary>
	  /// Replaces the device tracker with one over the current Devices, queues a full scheduler
	  /// push, and resubscribes the device data handlers. Requires _manager and its Scheduler to be
	  /// non-null.
	  /// </summary>
	  private static void RunDevicesTracker() {
        lock (_devicesTrackerSync) {
          UpdatedSchedulerElements[_manager!.Scheduler!] = new PropertyChangedEventArgs(nameof(SchedulerManager.Devices));

          if (_devicesTracker != null) {
            _devicesTracker.Changed -= DevicesChanged;
            // The old tracker is detached and disposed before the new one is built, so changes in
            // the previous device list stop reaching DevicesChanged.
            _devicesTracker.Dispose();
          }

          _devicesTracker = new(_manager.Devices, null, new[] { typeof(IInstrument) }, 4);
          _devicesTracker.Changed += DevicesChanged;
          SubscribeDevices(_manager.Devices.Select(d => d.Device).ToArray());
        }

      }

    /// <summary>
    /// Records a device change for the next flush. Senders that are not peripheral devices are
    /// ignored.
    /// </summary>
    static void DevicesChanged(object? sender, EventArgs e) {
      if (sender is not IPeripheralDevice device)
        return;

      lock (UpdatedDevices) {
        UpdatedDevices[device] = e;
      }
    }

    /// <summary>
    /// The single manager shared by every hub instance and static handler, set by Init.
    /// </summary>
    internal static SchedulerManager? _manager;

		/// <summary>
		/// Turns a tracker change into the object that the next flush should send. Sample infos,
		/// given directly or through their ChannelsSettings, become their owning task; they are
		/// skipped when that task or its scheduler is already pending. Settings and the default
		/// direct connection become the settings object, run-state properties become the state
		/// sentinel, and sync points become their parent.
		/// </summary>
		static void SchedulerChanged(object? sender, EventArgs eventArgs) {
			lock (UpdatedSchedulerElements) {
          AnalysisSampleInfo? sampleInfo = null;
          if (sender is ChannelsSettings channelsSettings)
            sampleInfo = channelsSettings.Owner as AnalysisSampleInfo;
          sampleInfo ??= sender as AnalysisSampleInfo;

          if (sampleInfo != null) {
              var owner = sampleInfo.Owner;
              if (owner is SchedulerElement element && UpdatedSchedulerElements.Keys.Any(o => Equals(o, element) || Equals(o, element.GetParent<Scheduler>())))
                return;
            sender = sampleInfo.Owner;
          }

          var scheduler = _manager?.Scheduler;
          if (sender is SchedulerSettings || (sender != null && sender == scheduler?.Settings?.DefaultDirectConnection)) {
            if (scheduler?.Settings != null)
              UpdatedSchedulerElements[scheduler.Settings] = eventArgs;
            return;
          }

          // E.g. when IsCycled changes, it is in both property sets, so _stateNeedsStore is set
          // and the sentinel is queued; the next flush stores settings and sends
          // UpdateSchedulerState. When IsBusy changes, only the state message is sent and nothing
          // is stored.
          if (sender is Scheduler sch && eventArgs is PropertyChangedEventArgs a) {
              if (a.PropertyName == nameof(Scheduler.Settings)) {
                if (sch.Settings != null)
                  UpdatedSchedulerElements[sch.Settings] = eventArgs;
                return;
              } else if (a.PropertyName != null && StateProperties.Contains(a.PropertyName)) {
		            if (StoredStateProperties.Contains(a.PropertyName)) {
			            _stateNeedsStore = true;
		            }
		            UpdatedSchedulerElements[SchedulerStateKey] = eventArgs;
                return;
              }
            }

            if (sender is SchedulerSyncPoint syncPoint)
              sender = syncPoint.Parent;

            // The first recorded event args for an object are kept; later changes to it before the
            // flush add nothing.
            if (UpdatedSchedulerElements.Keys.Contains(sender))
              return;

            if (sender == null) return;
            UpdatedSchedulerElements[sender] = eventArgs;
      }
    }

		/// <summary>
		/// Unregisters the connection from both push lists. Removing an id that was never
		/// registered has no effect.
		/// </summary>
		public override Task OnDisconnectedAsync(Exception? exception) {
			SchedulerContext.TryRemove(Context.ConnectionId, out _);
			DevicesContext.TryRemove(Context.ConnectionId, out _);
			return base.OnDisconnectedAsync(exception);
		}

		public override Task OnConnectedAsync()
		{
			SignalRAuth.PrepareHeaders(Context);
			return base.OnConnectedAsync();
		}

    /// <summary>
    /// These control calls do nothing when no manager exists.
    /// </summary>
    public void StartScheduler() {
	    EventsLogger.Debug(nameof(SchedulerChannel), "Executing " + MethodBase.GetCurrentMethod()?.Name);
      _manager?.Start();
    }

    public void StopScheduler() {
	    EventsLogger.Debug(nameof(SchedulerChannel), "Executing " + MethodBase.GetCurrentMethod()?.Name);
      _manager?.Stop();
    }
    public void PauseScheduler() {
	    EventsLogger.Debug(nameof(SchedulerChannel), "Executing " + MethodBase.GetCurrentMethod()?.Name);
      _manager?.Pause();
    }

    /// <summary>
    /// Registers the calling connection for scheduler pushes, then returns the current scheduler as
    /// a proxy, or null without one.
    /// </summary>
    public SchedulerProxy? GetScheduler() {
	    EventsLogger.Debug(nameof(SchedulerChannel), "Executing " + MethodBase.GetCurrentMethod()?.Name);
      SchedulerContext[Context.ConnectionId] = _manager!;
      return Scheduler?.ToProxy();
    }

		/// <summary>
		/// Applies the client's proxy onto the existing scheduler instance instead of replacing it.
		/// </summary>
		[Authorize("modify_sequence")]
    public void SetScheduler(SchedulerProxy schedulerProxy) {
	    EventsLogger.Debug(nameof(SchedulerChannel), "Executing " + MethodBase.GetCurrentMethod()?.Name);

      schedulerProxy.ToScheduler(Scheduler!);
    }

		/// <summary>
		/// Applies the incoming settings onto the current scheduler.
		/// </summary>
		[Authorize("modify_sequence")]
    public void SetSettings(SchedulerSettings settings) {
	    EventsLogger.Debug(nameof(SchedulerChannel), "Executing " + MethodBase.GetCurrentMethod()?.Name);

      settings.ToSettings(Scheduler!);
    }

    /// <summary>
    /// Sets a stored state property. When the tracker reports the change, SchedulerChanged marks
    /// settings for storage and queues a state push.
    /// </summary>
    [Authorize("modify_sequence")]
    public void SetIsCycled(bool isCycled) {
	    Debug(MethodBase.GetCurrentMethod()!, isCycled);

	    if (Scheduler == null)
		    return;
	    Scheduler.IsCycled = isCycled;
    }

	  /// <summary>
	  /// Builds the shared manager from an aggregator. It keeps active instruments whose plugin is
	  /// loaded, copies each PluginId into its connection parameters, creates the manager from the
	  /// engine, profile name and storage, and wires trackers and the timer. A second call replaces
	  /// the static manager.
	  /// </summary>
	  public static SchedulerManager Init(Aggregator aggregator) {
	    InstrumentInfo[] activeInstruments = aggregator.Profile.Instruments
		    .Where(i => i.IsActive && PeripheralPluginManager.Instance.Plugins.Any(p => p.Id == i.PluginId))
		    .ToArray();
	    foreach (InstrumentInfo instrumentInfo in activeInstruments) {
		    instrumentInfo.ConnectionParameters.PluginId = instrumentInfo.PluginId;
	    }

	    EventsLogger.Debug(nameof(SchedulerChannel),
		    "Инициализация планировщика+");

	    _manager = new(aggregator.Engine,
		    new(activeInstruments.Select(i => i)), aggregator.Profile.Name, aggregator.Profile.Name, aggregator.Profile.Storage);
	    SubscribeScheduler(_manager);

	    EventsLogger.Debug(nameof(SchedulerChannel),
		    "Инициализация планировщика-");

	    return _manager;
	  }

    /// <summary>
    /// Returns the first event with the given id, or null when there is none or no scheduler.
    /// </summary>
    SchedulerEvent? GetEvent(string eventId) => Scheduler?.Events.FirstOrDefault(e => e.Id == eventId);

    /// <summary>
    /// Returns the first task of type T with the given TaskId. A task with that id but of another
    /// type gives null.
    /// </summary>
    static T? GetTask<T>(SchedulerEvent? schedulerEvent, string taskId) where T : SchedulerTask =>
      schedulerEvent?.Tasks.OfType<T>().FirstOrDefault(t => t.TaskId == taskId);

    T? GetTask<T>(string eventId, string taskId) where T : SchedulerTask => GetTask<T>(GetEvent(eventId), taskId);

		private Scheduler? Scheduler => _manager?.Scheduler;

		public PeripheralPluginProxy[] GetPlugins() {
			Debug(MethodBase.GetCurrentMethod()!);
	    return PeripheralPluginManager.Instance.Plugins.Select(p => p.ToProxy()).ToArray();
    }

		/// <summary>
		/// Creates count instances of the task plugin named by taskId.Id. A negative position
		/// appends them; otherwise each is inserted at the same index, so later ones land before
		/// earlier ones. E.g. position 2 and count 3 leave the third instance at index 2 and the
		/// first at index 4. An unknown plugin leaves null entries in the returned array, and a
		/// negative count throws when the array is created.
		/// </summary>
		[Authorize("modify_sequence")]
		public SchedulerTaskProxy[]? AddTypedTask(string eventId, SchedulerTaskProxy taskId, int count, int position) {
			SchedulerEvent? @event = GetEvent(eventId);
			if (@event == null)
				return null;

			var tasks = new SchedulerTaskProxy[count];
			for (var i = 0; i < count; i++) {
				SchedulerTask? task = TaskPluginManager.Instance[taskId.Id];
				if (task == null)
					continue;
				SchedulerTask instance = task.CreateInstance();
				if (position < 0)
					@event.Tasks.Add(instance);
				else {
					@event.Tasks.Insert(position, instance);
				}

				tasks[i] = instance.ToProxy();
			}

			return tasks;
		}

		/// <summary>
		/// Without pattern ids, creates count blank analysis tasks, each with at least one sample
		/// info, placed the same way as in AddTypedTask. With pattern ids, clones the matching
		/// tasks, found in any event, into this event.
		/// </summary>
		[Authorize("modify_sequence")]
    public SchedulerTaskProxy[]? AddTask(string eventId, string[]? patternTaskIds, int count, int position) {
	    Debug(MethodBase.GetCurrentMethod()!, eventId, patternTaskIds, count);

	    EventsLogger.Debug(this, "AddTask+");

      SchedulerEvent? schedulerEvent = GetEvent(eventId);
      if (schedulerEvent == null)
        return null;

      if (patternTaskIds == null || patternTaskIds.Length == 0) {
        var tasks = new AnalysisTask[count];
        for (var i = 0; i < count; i++) {
          var task = SchedulerTaskFactory<AnalysisTask>.CreateTask();
          if (task.SampleInfos.Count < 1) {
            task.SampleInfos.Add(new AnalysisSampleInfo());
          }
          if (position < 0)
            schedulerEvent.Tasks.Add(task);
          else {
						schedulerEvent.Tasks.Insert(position, task);
          }

					tasks[i] = task;
        }

        return tasks.Select(t => t.ToProxy()).ToArray();
      }
      else {
        var existing = schedulerEvent.Tasks.ToArray();
        var existingCount = schedulerEvent.Tasks.Count;
        // Pattern ids that match no task produce null entries here.
        var items = patternTaskIds.Select(id => Scheduler!.Events.SelectMany(e => e.Tasks).FirstOrDefault(t => t.TaskId == id)).ToArray()!;

				// Each pass clones the whole pattern set, and the loop stops once at least count
				// tasks have been added. E.g. with three patterns and count 4, two passes may add
				// six tasks.
				while (schedulerEvent.Tasks.Count - existingCount < count) {
          schedulerEvent.AddCloned(items!, position);
        }

        // New tasks are those whose TaskId was not present before cloning.
        return schedulerEvent.Tasks.Where(t => existing.All(e => e.TaskId != t.TaskId)).Select(t => t.ToProxy()).ToArray();
      }
		}

		/// <summary>
		/// Task ids not found in the event are skipped.
		/// </summary>
		[Authorize("modify_sequence")]
    public void RemoveTask(string eventId, string[] taskIds) {
	    Debug(MethodBase.GetCurrentMethod()!, eventId, taskIds);

	    EventsLogger.Debug(this, "RemoveTask+");

      SchedulerEvent? schedulerEvent = GetEvent(eventId);
      if (schedulerEvent == null)
        return;

      foreach (string taskId in taskIds) {
	      SchedulerTask? task = GetTask<SchedulerTask>(schedulerEvent, taskId);
	      if (task != null)
		      schedulerEvent.Tasks.Remove(task);
      }

      EventsLogger.Debug(this, "RemoveTask-");

	  }

		/// <summary>
		/// Updates tasks matched by TaskId in place. For an unknown TaskId, a new instance of the
		/// plugin named by the proxy's Id is appended and then filled from the proxy; unknown
		/// plugins are skipped.
		/// </summary>
		[Authorize("modify_sequence")]
		public void SetTask(string eventId, SchedulerTaskProxy[] tasks) {
			Debug(MethodBase.GetCurrentMethod()!, eventId);

			SchedulerEvent? schedulerEvent = GetEvent(eventId);
			if (schedulerEvent == null)
				return;
			foreach (SchedulerTaskProxy taskProxy in tasks) {
				SchedulerTask? task = GetTask<SchedulerTask>(schedulerEvent, taskProxy.TaskId);
				if (task == null) {
					var plugin = TaskPluginManager.Instance[taskProxy.Id];
					if (plugin == null)
						continue;
					task = plugin.CreateInstance();
					schedulerEvent.Tasks.Add(task);
				}

				task.FromProxy(taskProxy);
			}
		}

		/// <summary>
		/// Appends a new empty event of the given type and returns it as a proxy. Returns null
		/// without a scheduler.
		/// </summary>
		[Authorize("modify_sequence")]
    public SchedulerEventProxy? AddEvent(SchedulerEventType eventType) {
	    Debug(MethodBase.GetCurrentMethod()!, eventType);

      var scheduler = Scheduler;
      if (scheduler == null)
        return null;
      var schedulerEvent = new SchedulerEvent { EventType = eventType };
      scheduler.Events.Add( schedulerEvent );

      return schedulerEvent.ToProxy();
    }

		[Authorize("modify_sequence")]
    public void RemoveEvent(string eventId) {
	    Debug(MethodBase.GetCurrentMethod()!, eventId);

      var scheduler = Scheduler;
      if (scheduler == null)
        return;
      var schedulerEvent = scheduler.Events.FirstOrDefault(e => e.Id == eventId)!;
      // An event that is processing cannot be removed; the user is shown a message instead.
      if (schedulerEvent.Status == SchedulerEventStatus.Processing) {
				EventsLogger.Warning(this, new Exception("Попытка удалить выполняющееся событие. Удаление не выполнено!"));
				MessageHelper.ShowMessage("The sequence is processing. Deletion is prohibited.");
				return;
      }
      scheduler.Events.Remove( schedulerEvent );
    }

		[Authorize("modify_sequence")]
    public void SetEvent(SchedulerEventProxy proxy) {
	    Debug(MethodBase.GetCurrentMethod()!);

	    if (Scheduler?.Events.FirstOrDefault(e => e.Id == proxy.Id) is not { } schedulerEvent)
        return;

      
      if (schedulerEvent.Status == SchedulerEventStatus.Processing) {
        EventsLogger.Warning(this, new Exception("Попытка изменить выполняющееся событие. Изменения не приняты!"));
        MessageHelper.ShowMessage("The sequence is processing. Changes are prohibited.");
        return;
      }
      // The proxy is applied onto the existing event object; processing events are refused above.
      proxy.ToEvent(schedulerEvent, true);
	  }

		/// <summary>
		/// Adds one new sample info to each analysis task found. Unknown or non-analysis ids are
		/// skipped, so the result can be shorter than taskIds.
		/// </summary>
		[Authorize("modify_sequence")]
    public SampleInfoProxy[] AddSampleInfo(string eventId, string[] taskIds) {
	    Debug(MethodBase.GetCurrentMethod()!, eventId, taskIds);

      var result = new List<SampleInfoProxy>();
      foreach (var taskId in taskIds) {
        var task = GetTask<AnalysisTask>(eventId, taskId);
        if (task != null) {
          var sampleInfo = new AnalysisSampleInfo();
          task.SampleInfos.Add(sampleInfo);
          result.Add(sampleInfo.ToProxy());
        }

      }
      return result.ToArray();
    }

		/// <summary>
		/// Copies the proxy onto the sample info found by id in the given task.
		/// </summary>
		[Authorize("modify_sequence")]
		public void SetSampleInfo(string eventId, string taskId, string sampleInfoId, SampleInfoProxy sampleInfo) {
			Debug(MethodBase.GetCurrentMethod()!, eventId, taskId, sampleInfoId);
			var task = GetTask<AnalysisTask>(eventId, taskId);
			var si = task?.SampleInfos.FirstOrDefault(si => si.Id == sampleInfoId);
			if (sampleInfo != null) {
				sampleInfo.ToSampleInfo(si!);
			}
		}

		/// <summary>
		/// Removes the named sample infos but never a task's last one. Tasks with fewer than two
		/// are skipped, and at most Count - 1 matches are removed. E.g. a task with three sample
		/// infos, asked to remove all three, loses the first two matches and keeps one.
		/// </summary>
		[Authorize("modify_sequence")]
    public bool RemoveSampleInfo(string eventId, string[] taskIds, string[] sampleInfoIds) {
	    Debug(MethodBase.GetCurrentMethod()!, eventId, taskIds);
      foreach (var taskId in taskIds) {
        var task = GetTask<AnalysisTask>(eventId, taskId);
				if (task == null || task.SampleInfos.Count < 2)
					continue;
        AnalysisSampleInfo?[]? sampleInfos = task?.SampleInfos.Where(si => sampleInfoIds.Contains(si.Id)).Take(task.SampleInfos.Count - 1).ToArray();
        foreach (AnalysisSampleInfo? item in sampleInfos!) {
          if (item == null)
            return false;
          task!.SampleInfos.Remove(item);
        }
      }
      return true;
    }

    public ActionProxy[] GetGroupActionsPlugins() {
	    Debug(MethodBase.GetCurrentMethod()!);

	    return GroupActionsPluginManager.Instance.Plugins.Select(p => p.ToProxy()).ToArray();
    }

    public ActionProxy[] GetSingleActionsPlugins() {
	    Debug(MethodBase.GetCurrentMethod()!);

	    return SingleActionsPluginManager.Instance.Plugins.Select(p => p.ToProxy()).ToArray();
    }

    /// <summary>
    /// Registers the caller for device pushes before the null check, so registration happens even
    /// without a manager, in which case the result is null.
    /// </summary>
    public PeripheralDeviceProxy[]? GetDevices() {
      DevicesContext[Context.ConnectionId] = _manager!;
	    Debug(MethodBase.GetCurrentMethod()!);
	    if (_manager == null) {
		    EventsLogger.Debug(this, "Warning!!! SchedulerManager == null");
	    }

      return _manager?.ConnectedDevices.Select(d => d.Key.ToProxy()).ToArray();
		}

    /// <summary>
    /// Action settings are exchanged as JSON strings. Returns null when the task or action is not
    /// found.
    /// </summary>
    public string? GetSingleActionSettings(string eventId, string taskId, string actionId) {
	    Debug(MethodBase.GetCurrentMethod()!, eventId, taskId, actionId);

      var task = GetTask<AnalysisTask>(eventId, taskId);
      var action = task?.SingleActions.FirstOrDefault(sa => sa.Id == actionId);

      return action?.SaveToJsonString();
    }

		/// <summary>
		/// Does nothing when the task or action is missing.
		/// </summary>
		[Authorize("modify_sequence")]
    public void SetSingleActionSettings(string eventId, string taskId, string actionId, string settings) {
      var task = GetTask<AnalysisTask>(eventId, taskId);
      var action = task?.SingleActions.FirstOrDefault(sa => sa.Id == actionId);
			action?.LoadFromJsonString(settings);

	    Debug(MethodBase.GetCurrentMethod()!, eventId, taskId, actionId);
	  }

    public string? GetGroupActionSettings(string eventId, string actionId) {
	    Debug(MethodBase.GetCurrentMethod()!, eventId, actionId);

      var schedulerEvent = GetEvent(eventId);
      var action = schedulerEvent?.GroupActions.FirstOrDefault(ga => ga.Id == actionId);

      return action?.SaveToJsonString();
    }

		[Authorize("modify_sequence")]
    public void SetGroupActionSettings(string eventId, string actionId, string settings) {
	    Debug(MethodBase.GetCurrentMethod()!, eventId, actionId);

      var schedulerEvent = GetEvent(eventId);
      var action = schedulerEvent?.GroupActions.FirstOrDefault(ga => ga.Id == actionId);
      action?.LoadFromJsonString(settings);
    }

		/// <summary>
		/// An event holds one instance per group action id, and tasks refer to it by that id. The
		/// existing instance is reused or created from the plugin, then its id is added to each
		/// listed task that does not have it yet.
		/// </summary>
		[Authorize("modify_sequence")]
    public void AddGroupAction(string eventId, string groupActionId, string[] taskIds) {
	    Debug(MethodBase.GetCurrentMethod()!, eventId, groupActionId);

      var schedulerEvent = GetEvent(eventId);
      if (schedulerEvent == null)
        return;

      var action = schedulerEvent.GroupActions.FirstOrDefault(ga => ga.Id == groupActionId);
      if (action == null) {
        var actionPlugin = GroupActionsPluginManager.Instance[groupActionId];
        if (actionPlugin == null)
          return;
        schedulerEvent.GroupActions.Add(action = actionPlugin.CreateInstance());
      }

      foreach (var taskId in taskIds) {
        var task = GetTask<AnalysisTask>(schedulerEvent, taskId);
        if (task != null && !task.GroupActions.Contains(action.Id)) {
          task.GroupActions.Add(action.Id);
        }
      }
    }

		/// <summary>
		/// Unlinks the action from the listed tasks and removes it from the event once no task
		/// references it. E.g. if three tasks reference it and two are listed, one reference
		/// remains and the action stays; listing all three removes it.
		/// </summary>
		[Authorize("modify_sequence")]
    public void RemoveGroupAction(string eventId, string groupActionId, string[] taskIds) {
	    Debug(MethodBase.GetCurrentMethod()!, eventId, groupActionId);

      var schedulerEvent = GetEvent(eventId);
      var action = schedulerEvent?.GroupActions.FirstOrDefault(ga => ga.Id == groupActionId);
      if (action == null)
        return;

      var actionList = schedulerEvent!.Tasks.Where(t => t.GroupActions.Contains(groupActionId)).ToList();
      var unprocessedActionsCount = actionList.Count;

      foreach (var task in actionList.Where(t => taskIds.Contains(t.TaskId))) {
        task.GroupActions.Remove(action.Id);
        unprocessedActionsCount--;
      }

      if (unprocessedActionsCount < 1) {
        schedulerEvent.GroupActions.Remove(action);
      }
    }

		/// <summary>
		/// Adds a new instance of the single action plugin to each listed task that has no action
		/// with that id.
		/// </summary>
		[Authorize("modify_sequence")]
    public void AddSingleAction(string eventId, string[] taskIds, string singleActionId) {
	    Debug(MethodBase.GetCurrentMethod()!, eventId, singleActionId);

      var schedulerEvent = GetEvent(eventId);
      var tasks = taskIds.Select(id => GetTask<AnalysisTask>(schedulerEvent, id)).ToArray();
      var singleAction = SingleActionsPluginManager.Instance[singleActionId];
      if (singleAction == null)
        return;
      tasks.Where(t => t.SingleActions.All(a => a.Id != singleActionId)).ProcessAll(t => t.SingleActions.Add(singleAction.CreateInstance()));
    }

		/// <summary>
		/// Removes every action with that id from the listed tasks. ToArray copies the matches
		/// first, so the collection is not changed while it is enumerated.
		/// </summary>
		[Authorize("modify_sequence")]
    public void RemoveSingleAction(string eventId, string[] taskIds, string singleActionId) {
	    Debug(MethodBase.GetCurrentMethod()!, eventId, singleActionId);

      var schedulerEvent = GetEvent(eventId);
      var tasks = taskIds.Select(id => GetTask<AnalysisTask>(schedulerEvent, id)).ToArray();
      tasks.ProcessAll(
        t => t.SingleActions.Where(sa => sa.Id == singleActionId).ToArray()
          .ProcessAll(a => t.SingleActions.Remove(a)));
    }

    /// <summary>
    /// Logs the method name followed by its arguments joined with "; ".
    /// </summary>
    void Debug(MethodBase method, params object?[] p) {
      EventsLogger.Debug(nameof(SchedulerChannel), "Executing " + method.Name + ", " + string.Join("; ", p ?? Array.Empty<object>()));
    }

    /// <summary>
    /// Only devices that support settings export return settings; others give null.
    /// </summary>
    public string? GetPeripheralDeviceSettings(string deviceId) {
	    Debug(MethodBase.GetCurrentMethod()!);

      var device = _manager?.Devices.FirstOrDefault(d => d.Device.Id == deviceId);
      return (device?.Device as ISettingsExportSupportDevice)?.GetSettings();
    }

		/// <summary>
		/// Applies the settings, then refills plugin stages of analysis tasks whose
		/// PeripheralDevice is that device reference. Returns the settings read back from the
		/// device.
		/// </summary>
		[Authorize("modify_sequence")]
    public string? SetPeripheralDeviceSettings(string deviceId, string settings) {
      var deviceBundle = _manager?.Devices.FirstOrDefault(d => d.Device.Id == deviceId);
      var device = deviceBundle?.Device as ISettingsExportSupportDevice;
      device?.SetSettings(settings);
      
      _manager?.Scheduler?.Events?.SelectMany(e => e.Tasks.OfType<AnalysisTask>())
        .Where(t => t.PeripheralDevice == device).ProcessAll(t => t.FillPluginStages());

      return device?.GetSettings();
    }

		/// <summary>
		/// Passes the raw string to the device. Unknown ids and devices without settings export are
		/// ignored.
		/// </summary>
		[Authorize("modify_sequence")]
    public void DataToDevice(string deviceId, string data) {
      var deviceBundle = _manager?.Devices.FirstOrDefault(d => d.Device.Id == deviceId);
      var device = deviceBundle?.Device as ISettingsExportSupportDevice;
      device?.DataFromUI(data);
    }

    /// <summary>
    /// Lists the signatures of the hub's public methods via reflection.
    /// </summary>
    public string[] GetMethods() => GetType().GetMethods().Where(m => m.IsPublic).Select(m => m.ToString()!).ToArray();

		/// <summary>
		/// Fills a property from one task across that task and every analysis task after it in the
		/// event. It either copies the source value or lets AutoFillHelper derive a value for each
		/// index. E.g. with tasks A, B, C, D and taskId B, the targets are B, C and D, and B gets
		/// index 0.
		/// </summary>
		[Authorize("modify_sequence")]
		public void Fill(string eventId, string taskId, string propertyName, bool increment) {
      if (string.IsNullOrEmpty(propertyName))
        return;

			SchedulerEvent? @event = GetEvent(eventId);
			if (@event == null)
				return;

			AnalysisSampleInfo[] sampleInfos = @event.Tasks.OfType<AnalysisTask>().SelectMany(t => t.SampleInfos).ToArray();
			// All sample infos are flagged as GUI-updated for the whole fill. They are unflagged
			// in finally, even on an early return or an exception.
			sampleInfos.ProcessAll(si => si.IsUpdatingByGui = true);
			try {
				AnalysisTask? task = GetTask<AnalysisTask>(@event, taskId);
				if (task == null)
					return;

        // The getter chooses the object that owns the property: the task, its first sample info,
        // that sample info's Passport, or an object found under PeripheralSettings. The same
        // getter is then applied to every target task.
        Func<AnalysisTask, object?>? objectGetter = GetObjectGetter(task, propertyName);
        if (objectGetter == null)
          return;

        var actualObject = objectGetter(task);
        if (actualObject == null)
          return;

        // The property is looked up on the found object's runtime type, because the recursive
        // search can return an object of any type.
        var actualProperty = actualObject.GetType().GetProperty(propertyName)!;

        if (!PropertyIsPerfect(actualProperty))
          return;

        // SkipWhile starts at the source task, so tasks before it are left unchanged.
        var targetObjects = @event.Tasks.OfType<AnalysisTask>().SkipWhile(t=>t.TaskId != taskId).Select(t => objectGetter(t)!).ToArray();
        
        var fillFunction = AutoFillHelper.GetFillFunction(targetObjects,
          analysisTask => actualProperty.GetValue(analysisTask)!,
          (analysisTask, o) => actualProperty.SetValue(analysisTask, o));
        
        foreach (var analysisTask in targetObjects.Select((t, i) => new {obj = t, index = i})) {
          if (increment) {
            fillFunction(analysisTask.index, analysisTask.obj);
          } else {
              actualProperty.SetValue(analysisTask.obj, actualProperty.GetValue(actualObject));
          }
        }
      }
      finally {
        sampleInfos.ProcessAll(si => si.IsUpdatingByGui = false);
      }
		}

    /// <summary>
    /// Tries the task, its first sample info and that sample info's Passport in that order; the
    /// first with a readable and writable property of that name wins. The task needs at least one
    /// sample info for these checks.
    /// </summary>
    private Func<AnalysisTask, object?>? GetObjectGetter(AnalysisTask task, string propertyName) {
      var property = task.GetType().GetProperty(propertyName);
      if (PropertyIsPerfect(property))
        return analysisTask => analysisTask;
      
      property = task.SampleInfos[0].GetType().GetProperty(propertyName);
      if (PropertyIsPerfect(property))
        return analysisTask => analysisTask.SampleInfos[0];
      
      property = task.SampleInfos[0].Passport.GetType().GetProperty(propertyName);
      if (PropertyIsPerfect(property))
        return analysisTask => analysisTask.SampleInfos[0].Passport;
      
      return analysisTask => GetTargetObject(analysisTask.PeripheralSettings!, propertyName);
    }

    /// <summary>
    /// Depth-first search for the first object with a readable and writable property of that name,
    /// going through non-string class-typed property values. The check runs at levels 0 to 6 and
    /// recursion stops there, so with PeripheralSettings at level 0, objects seven references deep
    /// are never visited. The depth cap also ends loops through objects that refer back to
    /// themselves.
    /// </summary>
    private object? GetTargetObject(object source, string propertyName, int level = 0)
    {
      if (source == null)
        return null;
      var actualType = source.GetType();

      var property = actualType.GetProperty(propertyName);
      if (PropertyIsPerfect(property))
        return source;

      if (level > 5)
        return null;

      var properties = actualType.GetProperties().Where(p => p.PropertyType.IsClass && p.PropertyType != typeof(string));

      foreach (var prop in properties) {
        var val = prop.GetValue(source);
        if (val == null)
          continue;

        var target = GetTargetObject(val, propertyName, level + 1);
        if (target != null)
          return target;
      }

      return null;
    }

    /// <summary>
    /// Only public properties found by GetProperty qualify, and each needs both a getter and a
    /// setter.
    /// </summary>
    private bool PropertyIsPerfect(PropertyInfo? property)
    {
      return property != null && property.CanRead && property.CanWrite;
    }

    /// <summary>
    /// Tasks can be synchronized only if there are at least two, none is already on a sync line,
    /// all share a peripheral plugin, all have equal sync point counts, they have distinct devices,
    /// and they are contiguous in the event. E.g. indices 2, 3 and 4 give 4 - 2 + 1 = 3 and pass,
    /// while indices 2 and 4 give 3 against 2 and fail. A repeated id counts the same task twice
    /// and fails the device check.
    /// </summary>
    public bool CanSynchronize(string eventId, string[] taskIds) {
      SchedulerEvent? e = GetEvent(eventId);
      if (e == null)
        return false;

      var selectedItems = taskIds.Select(id => GetTask<AnalysisTask>(eventId, id)).ToArray();
      if (selectedItems.Length < 2)
        return false;

      if (selectedItems.SelectMany(sp => sp.SyncPoints).Where(sp => sp.SyncLineId != null).Any())
        return false;

      if (selectedItems.Any(i => i.PeripheralPluginId != selectedItems[0].PeripheralPluginId))
        return false;

      if (selectedItems.Any(i => i.SyncPoints.Count != selectedItems[0].SyncPoints.Count))
        return false;

      if (selectedItems.GroupBy(i => i.PeripheralDevice).Any(g => g.Count() > 1))
        return false;

      var minIndex = selectedItems.Select(i => e.Tasks.IndexOf(i)).Min();
      var maxIndex = selectedItems.Select(i => e.Tasks.IndexOf(i)).Max();
      if (maxIndex - minIndex + 1 != selectedItems.Length)
        return false;
      
      return true;
    }

		/// <summary>
		/// Builds one sync line for each stage sync point id shared by the selected tasks, then one
		/// more line joining each task's last sync point. Apart from the two-task minimum, it
		/// repeats none of the CanSynchronize checks.
		/// </summary>
		[Authorize("modify_sequence")]
		public bool Synchronize(string eventId, string[] taskIds) {
			AnalysisTask[] selectedItems = taskIds.Select(id => GetTask<AnalysisTask>(eventId, id)).ToArray();
			if (selectedItems.Length < 2)
				return false;
			SchedulerEvent? e = selectedItems[0].GetParent<SchedulerEvent>();
			if (e == null)
				return false;

			IEnumerable<IGrouping<string, StageSchedulerSyncPoint>> originalLines = selectedItems.SelectMany(t => t.SyncPoints.OfType<StageSchedulerSyncPoint>()).GroupBy(sp => sp.Id);
			foreach (IGrouping<string, StageSchedulerSyncPoint> originalLine in originalLines) {
				var newLine = new SchedulerSyncLine();
				e.SyncLines.Add(newLine);

				foreach (StageSchedulerSyncPoint sp in originalLine)
					newLine.SyncPoints.Add(sp);
			}

			var line = new SchedulerSyncLine();
			e.SyncLines.Add(line);

			foreach (AnalysisTask t in selectedItems) {
				line.SyncPoints.Add(t.SyncPoints.Last());
			}

			return true;
		}

		/// <summary>
		/// For every sync point of the selected tasks, clears its line id and removes the line it
		/// was on from the event.
		/// </summary>
		[Authorize("modify_sequence")]
		public bool UnSynchronize(string eventId, string[] taskIds) {
			AnalysisTask[] selectedItems = taskIds.Select(id => GetTask<AnalysisTask>(eventId, id)).ToArray();
			SchedulerEvent? e = selectedItems[0].GetParent<SchedulerEvent>();
			if (e == null)
				return false;

			foreach (SchedulerSyncPoint sp in selectedItems.SelectMany(t => t.SyncPoints)) {
				var line = e.SyncLines.FirstOrDefault(sl => sl.Id == sp.SyncLineId);
				sp.SyncLineId = null;
				if (line != null) {
					e.SyncLines.Remove(line);
				}
			}

			return true;
		}

		/// <summary>
		/// Returns every registered task plugin as a proxy, for clients to choose from.
		/// </summary>
		public SchedulerTaskProxy[] GetTaskPlugins() {
			return TaskPluginManager.Instance.Plugins.Select(p => p.ToProxy()).ToArray();
		}

		/// <summary>
		/// Appends a new instance of the named task plugin and returns the task object itself
		/// rather than a proxy. Returns null when the plugin or event is unknown.
		/// </summary>
		[Authorize("modify_sequence")]
		public SchedulerTask? AddAdditionalTask(string eventId, string taskPluginId) {
			SchedulerTask? information = TaskPluginManager.Instance[taskPluginId];
			if (information == null)
				return null;
			SchedulerEvent? e = GetEvent(eventId);
			if (e == null)
				return null;

			SchedulerTask result = information.CreateInstance();

			e.Tasks.Add(result);
			return result;
		}
	}
}
