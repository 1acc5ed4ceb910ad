/*
 * A SignalR hub for managing smart operations. Clients can list, select, create, rename, restore
 * and delete them, edit the items of the current one, and start, continue or stop it. All of this
 * works on one static ServiceOperationsManager shared by every hub instance. Mutating methods take
 * the Sync lock, validate, change the shared state, then call Store to persist it. A ChangeTracker
 * on the manager raises a volatile flag, and a background thread polls that flag and broadcasts
 * the operation list and current state to all clients. Instrument helpers fill empty instrument
 * ids from the active aggregator and, when synchronization is on, give every parameter-dependent
 * item one instrument id.
 */
using System.Collections;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.SvcOps.Model;
using Rennodex.Panel3.Helpers;
using Rennodex.Panel3.Model.SmartOperation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;

namespace Rennodex.Panel3.Communication {
	public class ServiceOperationsChannel : Hub {
		private static readonly ServiceOperationsManager Manager;
		private static readonly ChangeTracker _managerTracker;

		private static readonly object Sync = new object();
		/// <summary>
		/// Raised by the tracker callback and by SyncInstruments, cleared by Update. It is read and
		/// written on different threads without the lock, hence volatile.
		/// </summary>
		private static volatile bool _changed;
		/// <summary>
		/// Presets load once, on first use by ToStateProxy. Duplicate ids keep the first preset, so
		/// ToDictionary cannot throw on them.
		/// </summary>
		private static readonly Lazy<Dictionary<string, SmartOperation>> Presets = new Lazy<Dictionary<string, SmartOperation>>(() => SmartOperationPresets.Load().GroupBy(p => p.Id).ToDictionary(g => g.Key, g => g.First()));

		/// <summary>
		/// Runs once, before the first hub use. It binds Manager to whichever aggregator is active
		/// at that moment and starts the broadcast thread.
		/// </summary>
		static ServiceOperationsChannel() {
			Manager = new ServiceOperationsManager(AggregatorManager.Instance.ActiveAggregator);
			_managerTracker = new ChangeTracker(Manager, null, [typeof(SmartOperationsProcessingEngine), typeof(IAggregator), typeof(ParamId)]);
			_managerTracker.Changed += ManagerChanged;
			PanelThreadHelper.StartThread(Update, "ServiceOperationsUpdate");
		}

		private static void ManagerChanged(object sender, EventArgs e) {
			_changed = true;
		}

		/// <summary>
		/// Polls every 500 ms. While no hub context has been captured, the flag stays set and the
		/// broadcast is retried on the next tick.
		/// </summary>
		private static void Update() {
			while (true) {
				Thread.Sleep(500);
				if (_changed) {
					var channel = HubContextProvider.ServiceOperationsChannel;
					if (channel == null) {
						continue;
					}
					// The flag is cleared before the snapshot, so a change made during the
					// snapshot raises it again and causes another broadcast.
					_changed = false;
					try {
						SmartOperationProxy[] operations;
						SmartOperationStateProxy state;
						// The list and state are copied under the lock, and the sends happen
						// outside it so clients never hold up hub calls.
						lock (Sync) {
							operations = GetOperationsInternal();
							state = ToStateProxy(Manager.SmartOperations.SmartOperation);
						}
						var all = channel.Clients.All;
						all.SendAsync("OperationsChanged", operations);
						all.SendAsync("OperationChanged", state);
					} catch (Exception exc) {
						// Exceptions are logged and the loop keeps running. An exception here
						// would otherwise end the thread and stop all broadcasts.
						EventsLogger.Error(nameof(ServiceOperationsChannel), exc, "{5E0B7D21-8C4F-4A36-B1E9-3F2D6C8A9B40}");
					}
				}
			}
		}

		public ServiceOperationsChannel(IHubContext<ServiceOperationsChannel> hubContext, IHttpContextAccessor httpContextAccessor) {
			// Every hub construction stores the context again. This gives the background thread a
			// way to reach clients once any hub call has happened.
			HubContextProvider.ServiceOperationsChannel = hubContext;
		}

		public SmartOperationItemProxy[] GetAvailableItems() {
			return [.. SmartOperationPluginManager.Instance.Plugins.Select(p => new SmartOperationItemProxy() {Id = p.Id, Name = p.Name})];
		}

		public SmartOperationProxy[] GetServiceOperations() {
			lock (Sync) {
				return GetOperationsInternal();
			}
		}

		/// <summary>
		/// EnsureCurrent may select or create an operation here. Instruments are bound only when
		/// the operation is idle, and settings are stored only if binding changed something.
		/// </summary>
		public SmartOperationStateProxy GetCurrentServiceOperation() {
			lock (Sync) {
				var operation = EnsureCurrent();
				if (!operation.IsBusy && BindInstruments(operation)) {
					Store();
				}
				return ToStateProxy(operation);
			}
		}

		/// <summary>
		/// Returns null without changing the selection while the current operation is running or
		/// when the id is not in the list.
		/// </summary>
		public SmartOperationStateProxy SetCurrentSmartOperation(string id) {
			lock (Sync) {
				if (Manager.SmartOperations.SmartOperation.IsBusy) {
					return null;
				}
				if (Manager.SmartOperations.Items.All(o => o.Id != id)) {
					return null;
				}
				Manager.SmartOperations.SmartOperationId = id;
				Store();
				return ToStateProxy(Manager.SmartOperations.SmartOperation);
			}
		}

		public SmartOperationStateProxy AddNewOperation(string nameRu, string nameEn, string nameZh) {
			lock (Sync) {
				if (Manager.SmartOperations.SmartOperation.IsBusy) {
					return null;
				}
				var operation = CreateOperation(nameRu, nameEn, nameZh);
				Store();
				return ToStateProxy(operation);
			}
		}

		/// <summary>
		/// The language is checked before locking. The rename is rejected when LocalizedText.Any
		/// finds no usable name among the three that would result.
		/// </summary>
		public bool RenameOperation(string id, string lang, string name) {
			if (!LocalizedText.IsLanguage(lang)) {
				return false;
			}
			name = LocalizedText.Normalize(name);
			lock (Sync) {
				var operation = Manager.SmartOperations.Items.FirstOrDefault(o => o.Id == id);
				if (operation == null) {
					return false;
				}
				var ru = lang == "ru" ? name : operation.NameRu;
				var en = lang == "en" ? name : operation.NameEn;
				var zh = lang == "zh" ? name : operation.NameZh;
				if (LocalizedText.Any(ru, en, zh) == null) {
					return false;
				}
				operation.NameRu = ru;
				operation.NameEn = en;
				operation.NameZh = zh;
				Store();
				return true;
			}
		}

		public SmartOperationStateProxy RestorePreset(string id) {
			lock (Sync) {
				var operations = Manager.SmartOperations;
				// The index is needed because the preset replaces the old object in the same slot,
				// which keeps the list order.
				int index = operations.Items.ToList().FindIndex(o => o.Id == id);
				if (index < 0 || operations.Items[index].IsBusy) {
					return null;
				}
				var preset = SmartOperationPresets.Load().FirstOrDefault(p => p.Id == id);
				if (preset == null) {
					return null;
				}
				// The old object is compared before replacement. If it was current,
				// SmartOperationId is set again so the selection follows the new preset object.
				bool current = operations.SmartOperation == operations.Items[index];
				operations.Items[index] = preset;
				if (current) {
					operations.SmartOperationId = id;
				}
				BindInstruments(preset);
				Store();
				return ToStateProxy(preset);
			}
		}

		/// <summary>
		/// Enabling applies the synchronization at once. Disabling stores the flag only, because
		/// SyncInstruments returns false when synchronization is off.
		/// </summary>
		public bool SetInstrumentSync(string id, bool enabled) {
			lock (Sync) {
				var operation = Manager.SmartOperations.Items.FirstOrDefault(o => o.Id == id);
				if (operation == null || operation.IsBusy) {
					return false;
				}
				operation.IsInstrumentSynchronized = enabled;
				SyncInstruments(operation);
				Store();
				return true;
			}
		}

		/// <summary>
		/// Deleting the current operation selects the first remaining one, or creates a default one
		/// when the list becomes empty.
		/// </summary>
		public bool DeleteOperation(string id) {
			lock (Sync) {
				var items = Manager.SmartOperations.Items;
				var operation = items.FirstOrDefault(o => o.Id == id);
				if (operation == null || operation.IsBusy) {
					return false;
				}
				bool current = Manager.SmartOperations.SmartOperation == operation;
				items.Remove(operation);
				if (current) {
					if (items.Count > 0) {
						Manager.SmartOperations.SmartOperationId = items[0].Id;
					} else {
						CreateOperation(null, null, null);
					}
				}
				Store();
				return true;
			}
		}

		/// <summary>
		/// Returns the new item's index in the first section, or -1 when the operation is busy or
		/// the plugin id is unknown.
		/// </summary>
		public int AddItem(string itemId) {
			lock (Sync) {
				var section = GetEditableSection();
				if (section == null) {
					return -1;
				}
				var item = SmartOperationPluginManager.Instance[itemId];
				if (item == null) {
					return -1;
				}
				section.Items.Add(item.CreateInstance());
				// Synchronization runs after the add, so a new parameter-dependent item takes the
				// instrument already shared by the others.
				SyncInstruments(EnsureCurrent());
				Store();
				return section.Items.Count - 1;
			}
		}

		public bool DeleteItem(int index) {
			lock (Sync) {
				var section = GetEditableSection();
				if (section == null || index < 0 || index >= section.Items.Count) {
					return false;
				}
				section.Items.RemoveAt(index);
				Store();
				return true;
			}
		}

		/// <summary>
		/// Both indices must lie within the first section. Equal indices return true without
		/// storing.
		/// </summary>
		public bool Replace(int from, int to) {
			lock (Sync) {
				var section = GetEditableSection();
				if (section == null) {
					return false;
				}
				int count = section.Items.Count;
				if (from < 0 || from >= count || to < 0 || to >= count) {
					return false;
				}
				if (from == to) {
					return true;
				}
				section.Items.Move(from, to);
				Store();
				return true;
			}
		}

		/// <summary>
		/// The client item must have the same runtime type as the item it replaces. Its busy flag
		/// and result are reset, and its cached names are recomputed on the server.
		/// </summary>
		public SmartOperationItem UpdateItem(int index, SmartOperationItem item) {
			if (item == null) {
				return null;
			}
			lock (Sync) {
				var section = GetEditableSection();
				if (section == null || index < 0 || index >= section.Items.Count) {
					return null;
				}
				if (section.Items[index].GetType() != item.GetType()) {
					return null;
				}
				item.IsBusy = false;
				item.ResetResult();
				FillParamNames(item);
				// The old instrument id is read before replacement so it can be compared with the
				// new one.
				string current = (section.Items[index] as ParamDependentSmartOperationItem)?.ParamId?.InstrumentId;
				section.Items[index] = item;
				if (item is ParamDependentSmartOperationItem dependent && dependent.ParamId is ParamId paramId) {
					// Null and empty compare equal. For example, old "A" and new "B" push "B" to
					// all dependent items, while an empty new id clears them through
					// SyncInstruments.
					if ((paramId.InstrumentId ?? "") != (current ?? "")) {
						SyncInstruments(EnsureCurrent(), paramId.InstrumentId ?? "");
					}
				}
				Store();
				return item;
			}
		}

		/// <summary>
		/// Fails when the operation is already running or there is no active aggregator.
		/// </summary>
		public bool Start() {
			lock (Sync) {
				var operation = EnsureCurrent();
				if (operation.IsBusy) {
					return false;
				}
				var aggregator = AggregatorManager.Instance.ActiveAggregator;
				if (aggregator == null) {
					return false;
				}
				if (BindInstruments(operation)) {
					Store();
				}
				Manager.SmartOperations.Init(aggregator);
				// IsBusy is set before Engine.Start, so edit methods called right after see the
				// operation as locked.
				operation.IsBusy = true;
				Manager.SmartOperations.Engine.Start();
				return true;
			}
		}

		/// <summary>
		/// Only items of the first section can be resumed, and only wait-for-user or wait-for-time
		/// items. Their own Continue result is returned.
		/// </summary>
		public bool Continue(int index) {
			lock (Sync) {
				var items = EnsureCurrent().Sections[0].Items;
				if (index < 0 || index >= items.Count) {
					return false;
				}
				return items[index] switch {
					WaitForUserActionSmartOperationItem waitForUser => waitForUser.Continue(),
					WaitForTimeSmartOperationItem waitForTime => waitForTime.Continue(),
					_ => false,
				};
			}
		}

		/// <summary>
		/// Updates the first variable with a matching id found across all set-variables items of
		/// the first section.
		/// </summary>
		public bool SetVariable(string id, double value) {
			if (string.IsNullOrEmpty(id)) {
				return false;
			}
			lock (Sync) {
				var variable = EnsureCurrent().Sections[0].Items.OfType<SetVariablesSmartOperationItem>()
					.SelectMany(i => i.Variables).FirstOrDefault(v => v.Id == id);
				if (variable == null) {
					return false;
				}
				variable.Value = value;
				Store();
				return true;
			}
		}

		public void Stop() {
			Manager.SmartOperations.Engine.Stop();
		}

		public InstrumentInfo[] GetInstruments() {
			return InstrumentParamsHelper.GetInstruments();
		}

		public string[] GetInstrumentDevices(string instrumentId) {
			return InstrumentParamsHelper.GetInstrumentDevices(instrumentId);
		}

		public string[] GetInstrumentDeviceParams(string instrumentId, string deviceId, int deviceNumber) {
			return InstrumentParamsHelper.GetInstrumentDeviceParams(instrumentId, deviceId, deviceNumber);
		}

		/// <summary>
		/// Returns an empty array when there is no active engine.
		/// </summary>
		public SmartOperationParamValueProxy[] GetParamValues() {
			var engine = AggregatorManager.Instance.ActiveAggregator?.Engine;
			if (engine == null) {
				return [];
			}
			SmartOperationItem[] items;
			lock (Sync) {
				// The items are copied under the lock, and the parameters are read outside it.
				// Index is the item's position in the first section.
				items = [.. EnsureCurrent().Sections[0].Items];
			}
			var result = new List<SmartOperationParamValueProxy>();
			for (int i = 0; i < items.Length; i++) {
				if (!(items[i] is ParamDependentSmartOperationItem dependent
						&& dependent.ParamId is ParamId paramId
						&& !string.IsNullOrEmpty(paramId.InstrumentId)
						&& !string.IsNullOrEmpty(paramId.ParameterId))) {
					continue;
				}
				Rennodex.Panel.Common.Param param = null;
				try {
					// A failed lookup is logged at debug level, and the item is skipped like a
					// missing parameter.
					param = engine.GetParam(paramId);
				} catch (Exception e) {
					EventsLogger.Debug(nameof(ServiceOperationsChannel), $"Параметр {paramId} не найден: {e.Message}");
				}
				if (param == null) {
					continue;
				}
				result.Add(new SmartOperationParamValueProxy() {
					Index = i,
					Assigned = ValueToText(param, param.Assigned),
					Measured = ValueToText(param, param.Measured),
				});
			}
			return [.. result];
		}

		// Форматирование значения параметра в строку
		private static string ValueToText(Rennodex.Panel.Common.Param param, object value) {
			if (value == null) {
				return null;
			}
			var format = param.Info?.Format;
			// The parameter's format is used only for formattable, non-enum values, in the
			// invariant culture. A FormatException falls through to plain serialization.
			if (!string.IsNullOrEmpty(format)
					&& value is IFormattable formattable
					&& value is not Enum) {
				try {
					return formattable.ToString(format, CultureInfo.InvariantCulture);
				} catch (FormatException) {
					// Неподходящий формат - значение выводится как есть
				}
			}
			// Serializer.ToString receives either the collection itself or the single value
			// wrapped in a one-element array.
			return Serializer.ToString(value as IEnumerable ?? new object[] { value });
		}

		// Подстановка активных приборов во все зависящие от приборов операции. Возвращает true при изменении сохраняемой части
		private static bool BindInstruments(SmartOperation operation) {
			var instruments = AggregatorManager.Instance.ActiveAggregator?.Engine?.Instruments;
			if (instruments == null) {
				return false;
			}
			bool changed = SyncInstruments(operation);
			var items = operation.Sections.SelectMany(s => s.Items);
			foreach (var paramDependent in items.OfType<ParamDependentSmartOperationItem>()) {
				if (paramDependent.ParamId is ParamId paramId && string.IsNullOrEmpty(paramId.InstrumentId)
						&& !string.IsNullOrEmpty(paramId.ParameterId)) {
					// The first instrument with a parameter matching the device id, device number
					// and parameter id is chosen. When none matches, the default pair has a null
					// Value and is skipped.
					var instrument = instruments.FirstOrDefault(i => i.Value?.Params != null
							&& i.Value.Params.Any(p => p.Id.DeviceId == paramId.DeviceId
							&& p.Id.DeviceNumber == paramId.DeviceNumber && p.Id.ParamId == paramId.ParameterId));
					if (instrument.Value != null) {
						paramId.InstrumentId = instrument.Key.Id;
						FillParamNames(paramDependent);
						changed = true;
					}
				}
			}
			if (SyncInstruments(operation)) {
				changed = true;
			}
			return changed;
		}

		// Синхронизация приборов во всех зависящих от приборов операциях. Возвращает true при изменении сохраняемой части
		private static bool SyncInstruments(SmartOperation operation, string instrumentId = null) {
			if (!operation.IsInstrumentSynchronized) {
				return false;
			}
			var paramDependentItems = operation.Sections
				.SelectMany(s => s.Items).OfType<ParamDependentSmartOperationItem>().ToArray();
			instrumentId ??= paramDependentItems.Select(i => i.ParamId?.InstrumentId)
				.FirstOrDefault(i => !string.IsNullOrEmpty(i));
			if (instrumentId == null) {
				return false;
			}
			bool changed = false;
			foreach (var paramDependent in paramDependentItems) {
				// Items without a ParamId get one, so they can carry the shared instrument.
				paramDependent.ParamId ??= new ParamId();
				if ((paramDependent.ParamId.InstrumentId ?? "") != instrumentId) {
					// Passing "" clears the instrument: such items get null and are counted as
					// changed only if they had one.
					paramDependent.ParamId.InstrumentId = instrumentId.Length > 0 ? instrumentId : null;
					FillParamNames(paramDependent);
					changed = true;
				}
			}
			if (changed) {
				// Raising the broadcast flag lets clients see the rebinding even when the caller
				// does not store.
				_changed = true;
			}
			return changed;
		}

		// Актуализация кэшированных имен параметра и прибора
		private static void FillParamNames(SmartOperationItem item) {
			// Names are cleared whenever the ids are incomplete or the lookup fails, so stale
			// names never survive an instrument change.
			if (item is not ParamDependentSmartOperationItem paramDependent || paramDependent.ParamId is not ParamId paramId) {
				return;
			}
			Rennodex.Panel.Common.Param param = null;
			if (!string.IsNullOrEmpty(paramId.InstrumentId) && !string.IsNullOrEmpty(paramId.ParameterId)) {
				try {
					param = AggregatorManager.Instance.ActiveAggregator?.Engine?.GetParam(paramId);
				} catch (Exception e) {
					EventsLogger.Debug(nameof(ServiceOperationsChannel), $"Параметр {paramId} не найден: {e.Message}");
				}
			}
			paramId.ParamName = param?.Info?.Name;
			paramId.DeviceName = param?.Info?.Device?.Name;
		}

		private static SmartOperationStateProxy ToStateProxy(SmartOperation operation) {
			if (operation == null) {
				return null;
			}
			// A preset match is by id only. IsPresetModified is left to
			// SmartOperationPresets.IsModified.
			var preset = operation.Id != null && Presets.Value.TryGetValue(operation.Id, out var p) ? p : null;
			return new SmartOperationStateProxy() {
				Id = operation.Id,
				NameRu = operation.NameRu,
				NameEn = operation.NameEn,
				NameZh = operation.NameZh,
				IsBusy = operation.IsBusy,
				IsPreset = preset != null,
				IsPresetModified = preset != null && SmartOperationPresets.IsModified(operation, preset),
				IsInstrumentSynchronized = operation.IsInstrumentSynchronized,
				Sections = [.. operation.Sections.Select(s => new SmartOperationSectionProxy() {
					Name = s.Name,
					Items = [.. s.Items]
				})],
			};
		}

		private static SmartOperationProxy[] GetOperationsInternal() {
			return [.. Manager.SmartOperations.Items.Select(i => new SmartOperationProxy() {
				Id = i.Id,
				NameRu = i.NameRu,
				NameEn = i.NameEn,
				NameZh = i.NameZh})];
		}

		/// <summary>
		/// Repairs a missing or removed selection by picking the first operation, or creating one
		/// if there are none. It also guarantees a first section, because callers index
		/// Sections[0].
		/// </summary>
		private static SmartOperation EnsureCurrent() {
			var operations = Manager.SmartOperations;
			var operation = operations.SmartOperation;
			if (operation == null || !operations.Items.Contains(operation)) {
				if (operations.Items.Count > 0) {
					operations.SmartOperationId = operations.Items[0].Id;
					operation = operations.SmartOperation;
				} else {
					operation = CreateOperation(null, null, null);
				}
			}
			if (operation.Sections.Count == 0) {
				operation.Sections.Add(new SmartOperationProcessingSection());
			}
			return operation;
		}

		private static SmartOperationProcessingSection GetEditableSection() {
			var operation = EnsureCurrent();
			// Returns null for a running operation, which makes every edit method fail while it
			// runs.
			return operation.IsBusy ? null : operation.Sections[0];
		}

		private static SmartOperation CreateOperation(string nameRu, string nameEn, string nameZh) {
			// The default names apply when normalization yields null. The new operation is added
			// and becomes the current one.
			var operation = new SmartOperation() {
				NameRu = LocalizedText.Normalize(nameRu) ?? "Новая операция",
				NameEn = LocalizedText.Normalize(nameEn) ?? "New operation",
				NameZh = LocalizedText.Normalize(nameZh) ?? "新操作",
			};
			operation.Sections.Add(new SmartOperationProcessingSection());
			Manager.SmartOperations.Items.Add(operation);
			Manager.SmartOperations.SmartOperationId = operation.Id;
			return operation;
		}

		private static void Store() {
			// Persists under this hub's name, together with the active aggregator's profile, which
			// may be null.
			StoreManager.StoreSettings(nameof(ServiceOperationsChannel), AggregatorManager.Instance.ActiveAggregator?.Profile);
		}
	}
}
