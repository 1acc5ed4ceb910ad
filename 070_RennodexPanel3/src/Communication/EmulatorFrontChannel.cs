/*
 * A SignalR hub lets the web page drive the chromatograph emulator. It reads and edits devices,
 * parameters and signal generators, loads, saves and imports configurations, and runs the
 * emulator, analyses, faults and series. Every public method works on the single emulator from
 * PanelActivator through static helpers, so hub instances hold no state of their own. Most edits
 * push an undo action that restores the captured old values, and config loads go through
 * TryLoadConfig under SendLock with rollback on failure. A background thread started by the static
 * constructor runs Broadcast about once a second while pages are connected, sending full state
 * after a structural change and only the changed parameters, status, journal entries and faults
 * otherwise.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Rennodex.Converter.Logger;
using Rennodex.GCEmulator.Communication;
using Rennodex.GCEmulator.VirtualChromatograph;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.GCEmulator.VirtualChromatograph.ParamsInfo;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.ProxyModel;
using Rennodex.Panel.SimplePM3.Helpers;
using Rennodex.Panel3.Model;
using Microsoft.AspNetCore.SignalR;

namespace Rennodex.Panel3.Communication
{
	/// <summary>
	/// Канал веб-панели для управления эмулятором хроматографа
	/// </summary>
	public class EmulatorFrontChannel : Hub
	{
		/// <summary>
		/// Pause in milliseconds between broadcast passes of Work, so pages see changes at most
		/// about one second late.
		/// </summary>
		private const int UpdateInterval = 1000;

		/// <summary>
		/// Field names the page sends to SetValue and SetProgram to pick which slot of a parameter
		/// to change; any other string changes nothing.
		/// </summary>
		public const string Measured = "Measured";
		public const string Controlled = "Controlled";
		public const string Assigned = "Assigned";

		/// <summary>
		/// Hub instances are created per call, so the injected context is stored statically;
		/// Broadcast and ClearJournal read it back to reach clients from the background thread.
		/// </summary>
		public EmulatorFrontChannel(IHubContext<EmulatorFrontChannel> hubContext)
		{
			HC<EmulatorFrontChannel>.Context = hubContext;
		}

		/// <summary>
		/// A static constructor runs once per process, when the type is first used, so only one
		/// broadcast thread is ever started.
		/// </summary>
		static EmulatorFrontChannel()
		{
			PanelThreadHelper.StartThread(Work, nameof(EmulatorFrontChannel), true, ApartmentState.Unknown);
		}

		/// <summary>
		/// Resolved on every access instead of cached, so a null or replaced emulator is always
		/// seen as it is now.
		/// </summary>
		private static Chromatograph Chromatograph => PanelActivator.Chromatograph;

		/// <summary>
		/// Считывает состояние эмулятора
		/// </summary>
		public EmulatorStateProxy GetState()
		{
			// One snapshot of the device array feeds both the status counters and the device list,
			// so they describe the same set.
			Device[] devices = GetDevices();
			EmulatorStateProxy proxy = new EmulatorStateProxy {Status = GetStatus(devices)};
			proxy.Devices = devices.Select(ToProxy).ToList();

			return proxy;
		}

		/// <summary>
		/// Меняет измеренное/регулируемое/заданное значение параметра эмулятора
		/// </summary>
		public EmulatorParamProxy SetValue(string deviceId, int deviceNumber, string paramId, string field, string value)
		{
			Param param = FindParam(deviceId, deviceNumber, paramId);
			if (param == null)
				return null;

			// Old values are captured before the switch so the undo entry can restore them, and so
			// nothing is pushed when the assignment throws or changes nothing.
			object oldMeasured = param.Measured, oldControlled = param.Controlled, oldAssigned = param.Assigned;
			try
			{
				// A slot that is currently null is left null, so a parameter without, say, a
				// controlled value never gains one here.
				switch (field)
				{
					case Measured:
						if (param.Measured != null) param.Measured = value;
						break;
					case Controlled:
						if (param.Controlled != null) param.Controlled = value;
						break;
					case Assigned:
						if (param.Assigned != null) param.Assigned = value;
						break;
				}
			}
			catch (Exception ex)
			{
				// A setter that rejects the text is only logged; the reply still carries the
				// parameter's actual value so the page shows what was kept.
				EventsLogger.Info(nameof(EmulatorFrontChannel), $"Значение \"{value}\" не подходит параметру {param.Id}.{field}: {ex.Message}");
			}
			// PushValueUndo compares with Same and pushes nothing if all three values are
			// unchanged, which includes the failed case above.
			PushValueUndo(param, oldMeasured, oldControlled, oldAssigned);

			return ToProxy(param);
		}

		/// <summary>
		/// Меняет регулируемую/заданную программу параметра эмулятора
		/// </summary>
		public EmulatorParamProxy SetProgram(string deviceId, int deviceNumber, string paramId, string field, string[] values, string elementType)
		{
			Param param = FindParam(deviceId, deviceNumber, paramId);
			// Programs can only replace the controlled or assigned slot; for a measured slot or an
			// unknown field the current state is returned unchanged.
			if (param == null || values == null)
				return null;
			if (field != Controlled && field != Assigned)
				return ToProxy(param);

			object current = field == Controlled ? param.Controlled : param.Assigned;
			object oldControlled = param.Controlled, oldAssigned = param.Assigned;
			// A string is IEnumerable of chars, so it is excluded here; only a real list counts as
			// an existing program.
			IEnumerable existing = current is string ? null : current as IEnumerable;
			// The element type comes first from the page's type name, then from the parameter's
			// declared type, then from the first non-null element, then defaults to double. A
			// scalar or null slot without an explicit type name yields null and nothing is
			// changed.
			Type type = GetElementType(elementType) ?? (existing == null
				? null
				: param.Info?.Type ?? existing.Cast<object>().FirstOrDefault(i => i != null)?.GetType() ?? typeof(double));
			if (type == null)
				return ToProxy(param);

			try
			{
				// Each text is converted with the invariant culture, so "1.5" works and "1,5"
				// throws for double. Booleans go through bool.Parse, which accepts "true"/"false"
				// in any case. One bad element aborts the whole program and leaves the old one in
				// place.
				object[] result = values
					.Select(v => (type == typeof(bool) ? bool.Parse(v) : Convert.ChangeType(v, type, CultureInfo.InvariantCulture)))
					.ToArray();
				if (field == Controlled)
					param.Controlled = result;
				else
					param.Assigned = result;
			}
			catch (Exception ex)
			{
				EventsLogger.Info(nameof(EmulatorFrontChannel), $"Программа [{string.Join("; ", values)}] не подходит параметру {param.Id}.{field}: {ex.Message}");
			}
			// The measured value is passed as it is now because this method never touches it, so
			// the undo only restores the program slots.
			PushValueUndo(param, param.Measured, oldControlled, oldAssigned);

			return ToProxy(param);
		}

		/// <summary>
		/// Maps the page's type names to CLR types; any other name returns null, and SetProgram
		/// then infers the type from the existing program.
		/// </summary>
		private static Type GetElementType(string elementType)
		{
			switch (elementType)
			{
				case "Int32": return typeof(int);
				case "Double": return typeof(double);
				case "String": return typeof(string);
				case "Boolean": return typeof(bool);
				default: return null;
			}
		}

		/// <summary>
		/// Отмечает параметр как выходящий за нормы
		/// </summary>
		public EmulatorParamProxy SetWrong(string deviceId, int deviceNumber, string paramId, bool wrong)
		{
			Param param = FindParam(deviceId, deviceNumber, paramId);
			if (param == null)
				return null;
			// An undo entry is pushed only when the flag actually flips, so repeated clicks do not
			// fill the undo stack.
			if (param.Wrong != wrong)
				PushWrongUndo("Wrong", GetSubject(param), new[] { param });
			param.Wrong = wrong;
			return ToProxy(param);
		}

		/// <summary>
		/// Включает/выключает параметр из отправки
		/// </summary>
		public EmulatorParamProxy SetSendable(string deviceId, int deviceNumber, string paramId, bool sendable)
		{
			Param param = FindParam(deviceId, deviceNumber, paramId);
			if (param == null)
				return null;
			// Sendability is kept in the parameter's Tag: only a boxed true counts as sendable,
			// and null or any other value counts as not sendable.
			if (true.Equals(param.Tag) != sendable)
				PushSendableUndo("Sendable", GetSubject(param), new[] { param });
			param.Tag = sendable;

			return ToProxy(param);
		}

		/// <summary>
		/// Полная конфигурация эмулятора в виде XML
		/// </summary>
		public string GetConfig()
		{
			Chromatograph chromatograph = Chromatograph;
			return chromatograph == null ? null : SerializeConfig(chromatograph);
		}

		/// <summary>
		/// Загружает конфигурацию эмулятора из файла со страницы.
		/// null, если конфигурация не разобралась, тогда список остаётся прежним
		/// </summary>
		public EmulatorStateProxy SetConfig(string config)
		{
			Chromatograph chromatograph = Chromatograph;
			// A byte order mark and surrounding whitespace are removed before parsing, as files
			// read in the browser may start with them.
			config = config?.Trim('\uFEFF', ' ', '\r', '\n', '\t');
			// IsConfig is a cheap shape check done before the emulator is touched, so an unrelated
			// file never causes the unload and rollback done by TryLoadConfig.
			if (chromatograph == null || !IsConfig(config))
				return null;

			// The backup is taken before loading and becomes the undo target. TryLoadConfig keeps
			// a separate snapshot only for its own rollback.
			string backup = SerializeConfig(chromatograph);
			if (!TryLoadConfig(chromatograph, config))
				return null;

			PushConfigUndo("Config", backup);
			EmulatorJournal.Add("Action", null, "Конфигурация загружена из файла");
			EventsLogger.Info(nameof(EmulatorFrontChannel), "Конфигурация эмулятора загружена из файла по команде веб-панели");

			return GetState();
		}

		/// <summary>
		/// Сохраняет конфигурацию эмулятора на сервере как пользовательский пресет
		/// (встроенный пресет не меняется).
		/// При overwrite перезаписывает тот же пользовательский пресет,
		/// так конфигурацию можно дошлифовывать не плодя копии
		/// </summary>
		public EmulatorSaveResult SaveToServer(string name, bool overwrite)
		{
			Chromatograph chromatograph = Chromatograph;
			Preset active = PanelActivator.EmulatorPreset;
			if (chromatograph == null || active == null)
				return new EmulatorSaveResult {Error = "NoChromatograph"};

			name = name?.Trim();
			// The name is trimmed first, so a name padded with spaces is checked and saved as the
			// trimmed one.
			if (!PresetsManager.IsValidName(name))
				return new EmulatorSaveResult {Error = "InvalidName"};

			// The existence checks and the write run under one lock, so two concurrent saves
			// cannot both pass the checks for the same name.
			lock (SaveLock)
			{
				string existing = PresetsManager.FindPreset(name);
				// A found built-in preset can never be replaced ("PresetExists"); a found custom
				// one is replaced only when overwrite is set ("Exists" otherwise).
				if (existing != null && !PresetsManager.IsCustom(existing))
					return new EmulatorSaveResult {Error = "PresetExists"};
				if (existing != null && !overwrite)
					return new EmulatorSaveResult {Error = "Exists"};

				try
				{
					byte[] bytes;
					using (MemoryStream stream = new MemoryStream())
					{
						chromatograph.Serialize(stream);
						bytes = stream.ToArray();
					}

					//Перезаписывается тот пресет, по которому он найден, не важно, как файл назван
					string baseName = existing != null ? Path.GetFileNameWithoutExtension(existing) : name;
					// The channel files of the active preset travel with the saved config, so the
					// new preset keeps the same channels.
					string fileName = PresetsManager.SaveCustomPreset(baseName, bytes, active.ChannelFiles);
					// The saved preset becomes the active one, so the status reports its name and
					// marks it custom.
					PanelActivator.EmulatorPreset = new Preset
					{
						FileName = fileName,
						Custom = true,
						ChromatographConfig = bytes,
						PresetChannels = active.PresetChannels,
						ChannelFiles = active.ChannelFiles
					};
					EventsLogger.Info(nameof(EmulatorFrontChannel), "Конфигурация эмулятора сохранена на сервере: " + fileName);
				}
				catch (Exception ex)
				{
					EventsLogger.Error(nameof(EmulatorFrontChannel), ex, "{6e0f8f3c-2b1d-4c47-9a55-3f1c7d0b8e21}");
					return new EmulatorSaveResult {Error = "Failed"};
				}
			}

			return new EmulatorSaveResult {Status = GetStatus(GetDevices())};
		}

		private static string SerializeConfig(Chromatograph chromatograph)
		{
			return SerializeConfig(chromatograph.Devices);
		}

		private static string SerializeConfig(IEnumerable<Device> devices)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				Chromatograph.Serialize(stream, devices);
				// Serialization may write a UTF-8 byte order mark; it is stripped so the string
				// compares and re-parses cleanly.
				return Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF');
			}
		}

		private static bool IsConfig(string config)
		{
			if (string.IsNullOrEmpty(config))
				return false;

			try
			{
				XElement root = XDocument.Parse(config).Root;
				// Accepts only documents whose root element is "Devices" with at least one direct
				// "Device" child; malformed XML counts as not a config instead of throwing.
				return root != null && root.Name.LocalName == "Devices" && root.Elements("Device").Any();
			}
			catch (System.Xml.XmlException)
			{
				return false;
			}
		}

		/// <summary>
		/// Пробует загрузить конфигурацию, а не разобранную или неподдерживаемую возвращает обратно,
		/// иначе эмулятор останется без устройств
		/// </summary>
		private static bool TryLoadConfig(Chromatograph chromatograph, string config)
		{
			// Held together with Broadcast, which takes the same lock, so a broadcast pass never
			// reads the device list while it is emptied and refilled.
			lock (SendLock)
			{
				// The rollback snapshot is taken inside the lock, so it matches exactly the state
				// the failed load replaces.
				string previous = SerializeConfig(chromatograph);
				try
				{
					LoadConfig(chromatograph, config);
					return true;
				}
				catch (Exception ex)
				{
					EventsLogger.Info(nameof(EmulatorFrontChannel), "Конфигурация эмулятора не разобралась, возвращаем прежнюю: " + ex.Message);
					// The rollback reload is not guarded; an exception here propagates to the
					// caller.
					LoadConfig(chromatograph, previous);
					return false;
				}
			}
		}

		private static void LoadConfig(Chromatograph chromatograph, string config)
		{
			// The device collection is copied first because RemoveDevice changes it during the
			// loop.
			foreach (Device device in chromatograph.Devices.ToArray())
				chromatograph.RemoveDevice(device, true);

			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(config)))
				chromatograph.Deserialize(stream);

			//Новая конфигурация тут же уходит панели, а не ждёт следующего запроса
			if (chromatograph.CommunicationManager.IsWorking)
				chromatograph.SendAllParams(null);
		}

		/// <summary>
		/// Ищет приборы в сети, ответы собираются заданное время
		/// </summary>
		public List<EmulatorInstrumentProxy> FindInstruments()
		{
			List<EmulatorInstrumentProxy> found = new List<EmulatorInstrumentProxy>();
			// The callback may run on other threads, so the list is locked, and each address is
			// added only once even if it answers several times.
			Pm3Searcher.Search(
				parameters =>
				{
					string address = parameters.ToString();
					lock (found)
					{
						if (found.All(f => f.Address != address))
							found.Add(new EmulatorInstrumentProxy
							{
								Serial = parameters.Serial,
								Address = address
							});
					}
				},
				DeviceType.InstrumentPm, false);

			Stopwatch stopwatch = Stopwatch.StartNew();
			// Waits at least SearchTime (3.2 s). While a PM21 search is still pending it keeps
			// waiting up to MaxSearchTime (9 s), polling every 100 ms. The hub call blocks the
			// whole time.
			while (stopwatch.ElapsedMilliseconds < SearchTime || (Pm3Searcher.IsPm21SearchPending && stopwatch.ElapsedMilliseconds < MaxSearchTime))
				Thread.Sleep(100);

			// Sorted by serial ignoring case, then by address, so the list order is stable between
			// searches.
			lock (found)
				return found
					.OrderBy(f => f.Serial, StringComparer.CurrentCultureIgnoreCase)
					.ThenBy(f => f.Address)
					.ToList();
		}

		/// <summary>
		/// Читает параметры прибора по адресу и подставляет их эмулятору
		/// </summary>
		public EmulatorImportResult ImportFromInstrument(string address)
		{
			Chromatograph chromatograph = Chromatograph;
			if (chromatograph == null)
				return new EmulatorImportResult {Error = "NoChromatograph"};

			string error = ReadInstrument(address, out string config);
			if (error != null)
				return new EmulatorImportResult {Error = error};

			string backup = SerializeConfig(chromatograph);
			if (!TryLoadConfig(chromatograph, config))
				return new EmulatorImportResult {Error = "Failed"};

			PushConfigUndo("Import", backup);
			EmulatorJournal.Add("Action", null, "Импорт параметров из прибора " + address);

			return new EmulatorImportResult {State = GetState()};
		}

		/// <summary>
		/// Адрес прибора как на панели: просто ip, или ip:порт, порт по умолчанию 2010
		/// </summary>
		private static ConnectionParameters ParseInstrumentAddress(string address)
		{
			string[] parts = (address ?? "").Trim().Split(':');
			int port = DefaultInstrumentPort;
			if (parts.Length > 2 || (parts.Length == 2 && (!int.TryParse(parts[1], out port) || port < 1 || port > 65535)))
				return null;
			// Requiring four dotted parts rejects short forms that IPAddress.TryParse would
			// accept, such as "10.1"; only IPv4 is allowed.
			if (parts[0].Split('.').Length != 4 || !IPAddress.TryParse(parts[0], out IPAddress ip) || ip.AddressFamily != AddressFamily.InterNetwork)
				return null;

			uint value = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
			return value == 0 ? null : new ConnectionParameters {Address = value, Port = port};
		}

		/// <summary>
		/// Устройства, которые умеет эмулировать программа
		/// </summary>
		public List<EmulatorDeviceInfoProxy> GetAvailableDevices()
		{
			// Entries without an id are left out because AddDevice refuses them anyway.
			return AvailableDevices.Items
				.Where(i => !string.IsNullOrEmpty(i.Id))
				.Select(i => new EmulatorDeviceInfoProxy
				{
					Id = i.Id,
					Name = i.DeviceInfo.Name
				})
				.OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase)
				.ToList();
		}

		/// <summary>
		/// Добавляет устройство в конфигурацию эмулятора
		/// </summary>
		public EmulatorStateProxy AddDevice(string deviceId, string name)
		{
			Chromatograph chromatograph = Chromatograph;
			// A device is matched by both id and name, as several entries can share one id.
			DeviceInfoWrapper info = AvailableDevices.Items.FirstOrDefault(i => i.Id == deviceId && i.DeviceInfo.Name == name);
			if (chromatograph != null && info != null && !string.IsNullOrEmpty(info.Id))
			{
				// Numbering counts devices with the same id or the same name. With numbers 1 and 3
				// in use, the new one gets 4; with none it gets 1.
				Device[] existing = GetDevices().Where(d => d.Id.Id == info.Id || d.Name == info.DeviceInfo.Name).ToArray();
				int number = existing.Length == 0 ? 1 : existing.Max(d => d.Id.Number) + 1;
				EventsLogger.Info(nameof(EmulatorFrontChannel), $"Устройство {info.DeviceInfo.Name} ({info.Id}{number}) добавлено по команде веб-панели");
				Device device = new Device(info, number);
				chromatograph.Devices.Add(device);
				// The undo captures this exact instance, so it removes the added device even if
				// others were added later.
				EmulatorUndo.Push("AddDevice", device.FullName, () => Chromatograph?.RemoveDevice(device, true));
			}

			return GetState();
		}

		/// <summary>
		/// Удаляет устройство из конфигурации эмулятора
		/// </summary>
		public EmulatorStateProxy RemoveDevice(string deviceId, int deviceNumber)
		{
			Device device = FindDevice(deviceId, deviceNumber);
			if (device != null)
			{
				EventsLogger.Info(nameof(EmulatorFrontChannel), $"Устройство {device.FullName} ({deviceId}{deviceNumber}) удалено по команде веб-панели");
				Chromatograph.RemoveDevice(device, true);
				// The undo re-adds the same removed instance, and skips it when it is already
				// present so an undo can never add it twice.
				EmulatorUndo.Push("RemoveDevice", device.FullName,
					() =>
					{
						Chromatograph chromatograph = Chromatograph;
						if (chromatograph != null && !chromatograph.Devices.Contains(device))
							chromatograph.Devices.Add(device);
					});
			}

			return GetState();
		}

		/// <summary>
		/// Параметры устройства, которых у него нет
		/// </summary>
		public List<EmulatorParamInfoProxy> GetAvailableParams(string deviceId, int deviceNumber)
		{
			Device device = FindDevice(deviceId, deviceNumber);
			if (device == null)
				return new List<EmulatorParamInfoProxy>();

			// Names are sorted ignoring case, matching the device list from GetAvailableDevices.
			return GetMissingInfos(device)
				.Select(i => new EmulatorParamInfoProxy
				{
					Id = Device.GetParamId(i),
					Name = i.Name
				})
				.OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase)
				.ToList();
		}

		/// <summary>
		/// Добавляет параметр устройству
		/// </summary>
		public EmulatorDeviceProxy AddParam(string deviceId, int deviceNumber, string paramId)
		{
			Device device = FindDevice(deviceId, deviceNumber);
			if (device == null)
				return null;

			// Only a parameter reported missing can be added, so a duplicate or unknown id is
			// ignored and the device is returned unchanged.
			ParamInfo info = GetMissingInfos(device).FirstOrDefault(i => Device.GetParamId(i) == paramId);
			if (info != null)
			{
				EventsLogger.Info(nameof(EmulatorFrontChannel), $"Параметр {deviceId}{deviceNumber}.{paramId} добавлен по команде веб-панели");
				Param param = Device.CreateParam(info, deviceNumber);
				Chromatograph.AddParam(device, param);
				EmulatorUndo.Push("AddParam", GetSubject(param), () => Chromatograph?.RemoveParam(device, param));
			}

			return ToProxy(device);
		}

		/// <summary>
		/// Удаляет параметр у устройства
		/// </summary>
		public EmulatorDeviceProxy RemoveParam(string deviceId, int deviceNumber, string paramId)
		{
			Device device = FindDevice(deviceId, deviceNumber);
			if (device == null)
				return null;

			// The parameter list is copied before searching because the emulator may change it on
			// another thread.
			Param param = device.Params.ToArray().FirstOrDefault(p => p.Id.ParamId == paramId);
			if (param != null)
			{
				EventsLogger.Info(nameof(EmulatorFrontChannel), $"Параметр {deviceId}{deviceNumber}.{paramId} удалён по команде веб-панели");
				Chromatograph.RemoveParam(device, param);
				EmulatorUndo.Push("RemoveParam", GetSubject(param), () => Chromatograph?.AddParam(device, param));
			}

			return ToProxy(device);
		}

		/// <summary>
		/// Меняет генератор ДМД устройства
		/// </summary>
		public EmulatorDeviceProxy SetDadGenerator(string deviceId, int deviceNumber, EmulatorDadGeneratorProxy generator)
		{
			Device device = FindDevice(deviceId, deviceNumber);
			// Devices without a DAD generator return null, so the page cannot give one to a device
			// that never had it.
			if (device?.DadGenerator == null || generator == null)
				return null;

			// The undo is pushed before the change so it captures the generators as they were.
			PushGeneratorUndo(device);
			ApplyDadGenerator(device, FromProxy(generator));
			EventsLogger.Info(nameof(EmulatorFrontChannel), $"Генератор ДМД {deviceId}{deviceNumber} изменён по команде веб-панели");

			return ToProxy(device);
		}

		/// <summary>
		/// Возвращает генератору ДМД смесь по умолчанию
		/// </summary>
		public EmulatorDeviceProxy ResetDadGenerator(string deviceId, int deviceNumber)
		{
			Device device = FindDevice(deviceId, deviceNumber);
			if (device?.DadGenerator == null)
				return null;

			PushGeneratorUndo(device);
			ApplyDadGenerator(device, DadGenerator.CreateDefault());
			EventsLogger.Info(nameof(EmulatorFrontChannel), $"Генератору ДМД {deviceId}{deviceNumber} возвращена смесь по умолчанию по команде веб-панели");

			return ToProxy(device);
		}

		/// <summary>
		/// Откат возвращает оба генератора устройства
		/// </summary>
		private static void PushGeneratorUndo(Device device)
		{
			// Both generators are captured because SetSignalFromFile and the peak methods replace
			// the peak generator while the DAD methods replace the DAD one; one undo kind covers
			// all of them.
			DadGenerator dad = device.DadGenerator;
			PeakGenerator peak = device.PeakGenerator;
			EmulatorUndo.Push("Generator", device.FullName, () =>
			{
				// The DAD generator is restored through ApplyDadGenerator so the device's
				// parameters are rebuilt to match it, and only when it really differs.
				if (dad != null && device.DadGenerator != dad)
					ApplyDadGenerator(device, dad);
				if (peak != null)
					device.PeakGenerator = peak;
			}, true);
		}

		/// <summary>
		/// Ставит генератор ДМД и обновляет по нему параметры устройства
		/// </summary>
		private static void ApplyDadGenerator(Device device, DadGenerator generator)
		{
			device.DadGenerator = generator;
			// UpdateParams is given a callback that adds any parameter the generator needs through
			// the emulator, so new parameters reach the sending side too.
			generator.UpdateParams(device, p => Chromatograph.AddParam(device, p));
		}

		/// <summary>
		/// Меняет генератор хроматографического сигнала устройства
		/// </summary>
		public EmulatorDeviceProxy SetPeakGenerator(string deviceId, int deviceNumber, EmulatorPeakGeneratorProxy generator)
		{
			Device device = FindDevice(deviceId, deviceNumber);
			if (device?.PeakGenerator == null || generator == null)
				return null;

			PushGeneratorUndo(device);
			device.PeakGenerator = FromProxy(generator);
			EventsLogger.Info(nameof(EmulatorFrontChannel), $"Генератор пиков {deviceId}{deviceNumber} изменён по команде веб-панели");

			return ToProxy(device);
		}

		/// <summary>
		/// Возвращает генератору хроматографического сигнала пресет канала
		/// </summary>
		public EmulatorDeviceProxy ResetPeakGenerator(string deviceId, int deviceNumber)
		{
			Device device = FindDevice(deviceId, deviceNumber);
			if (device?.PeakGenerator == null)
				return null;

			PushGeneratorUndo(device);
			// The default generator is built from the device id and number, so each channel gets
			// its own preset signal.
			device.PeakGenerator = PeakGenerator.CreateDefault(device.Id.Id, device.Id.Number);
			EventsLogger.Info(nameof(EmulatorFrontChannel), $"Генератору пиков {deviceId}{deviceNumber} возвращён пресет канала по команде веб-панели");

			return ToProxy(device);
		}

		/// <summary>
		/// Запускает эмулятор
		/// </summary>
		public EmulatorStatusProxy Start()
		{
			Chromatograph?.Start();
			return GetStatus(GetDevices());
		}

		/// <summary>
		/// Останавливает эмулятор
		/// </summary>
		public EmulatorStatusProxy Stop()
		{
			Chromatograph?.Stop();
			return GetStatus(GetDevices());
		}

		/// <summary>
		/// Старт анализа эмулятора, только работающему эмулятору
		/// </summary>
		public bool StartAnalysis()
		{
			// Analysis commands require the communication server to be running; otherwise false is
			// returned and nothing is logged or raised.
			if (!IsWorking)
				return false;

			EventsLogger.Info(nameof(EmulatorFrontChannel), "Старт анализа по команде веб-панели");
			EmulatorJournal.Add("Action", null, "Старт анализа");
			// Start and stop are not run here but raised as named events with value 1 for other
			// parts of the emulator.
			EventBus.RaiseEvent(new EventBundle {Name = "Start", Value = 1});
			return true;
		}

		/// <summary>
		/// Стоп анализа эмулятора
		/// </summary>
		public bool StopAnalysis()
		{
			if (!IsWorking)
				return false;

			EventsLogger.Info(nameof(EmulatorFrontChannel), "Стоп анализа по команде веб-панели");
			EmulatorJournal.Add("Action", null, "Стоп анализа");
			EventBus.RaiseEvent(new EventBundle {Name = "Stop", Value = 1});
			return true;
		}

		/// <summary>
		/// Заново отправляет панели все параметры
		/// </summary>
		public bool ResendAll()
		{
			if (!IsWorking)
				return false;

			Chromatograph?.SendAllParams(null);
			return true;
		}

		public override Task OnConnectedAsync()
		{
			// Interlocked because hub callbacks run concurrently; the count lets Work skip
			// broadcasting when no page is open.
			Interlocked.Increment(ref _clientsCount);
			return base.OnConnectedAsync();
		}

		public override Task OnDisconnectedAsync(Exception exception)
		{
			Interlocked.Decrement(ref _clientsCount);
			return base.OnDisconnectedAsync(exception);
		}

		/// <summary>
		/// Рассылает страницам состояние и изменения параметров,
		/// когда страницы подключены
		/// </summary>
		private static void Work()
		{
			// The loop never ends; it runs on the thread started once by the static constructor.
			while (true)
			{
				// Sleeping first spaces the passes out even when a pass returns early.
				Thread.Sleep(UpdateInterval);

				try
				{
					// With no pages or no emulator the pass is skipped but the loop goes on, so
					// broadcasting resumes as soon as a page connects.
					if (_clientsCount <= 0 || Chromatograph == null)
						continue;

					Broadcast();
				}
				catch (Exception ex)
				{
					// Any exception is logged and the loop continues, so one bad pass never stops
					// later updates.
					EventsLogger.Error(nameof(EmulatorFrontChannel), ex, "{6f0f5a8e-1d4b-4c1e-9a55-3e0f2b7c9d41}");
				}
			}
		}

		private static void Broadcast()
		{
			IHubContext<EmulatorFrontChannel> context = HC<EmulatorFrontChannel>.Context;
			if (context == null)
				return;

			// Journal and fault updates are sent before the lock is taken and on every pass,
			// independent of the parameter diff below.
			BroadcastTools(context);

			Device[] devices = GetDevices();
			lock (SendLock)
			{
				// The structure string is compared with the previous pass to spot added or removed
				// devices, parameters or changed generators.
				string structure = GetStructure(devices);
				if (structure != _lastStructure)
				{
					//После смены структуры старый снимок значений бессмыслен
					EmulatorStateProxy state = new EmulatorStateProxy
					{
						Status = GetStatus(devices),
						Devices = devices.Select(ToProxy).ToList()
					};
					// All caches are reset from the full state just sent, so the next pass diffs
					// against it and not against stale values.
					_lastStructure = structure;
					_lastStatus = JsonSerializer.Serialize(state.Status);
					LastValues.Clear();
					foreach (EmulatorParamProxy param in state.Devices.SelectMany(d => d.Params))
						LastValues[GetKey(param)] = Snapshot(param);

					// After a structure change only StateChanged is sent this pass, since it
					// already contains status and all values.
					context.Clients.All.SendAsync("StateChanged", state);
					return;
				}

				List<EmulatorParamProxy> changed = new List<EmulatorParamProxy>();
				// Each parameter is keyed by device id, number and parameter id; a key never seen
				// before or a changed snapshot marks it as changed and updates the cache.
				foreach ((Device device, Param param) in devices.SelectMany(d => d.Params.ToArray().Select(p => (d, p))))
				{
					EmulatorParamProxy proxy = ToProxy(device, param);
					string key = GetKey(proxy);
					string value = Snapshot(proxy);
					if (!LastValues.TryGetValue(key, out string previous) || previous != value)
					{
						LastValues[key] = value;
						changed.Add(proxy);
					}
				}

				if (changed.Count > 0)
					context.Clients.All.SendAsync("ParamsChanged", changed);

				// Status is compared as JSON, so StatusChanged is sent only when some field of it
				// differs from the last one sent.
				EmulatorStatusProxy status = GetStatus(devices);
				string statusJson = JsonSerializer.Serialize(status);
				if (statusJson == _lastStatus)
					return;

				_lastStatus = statusJson;
				context.Clients.All.SendAsync("StatusChanged", status);
			}
		}

		/// <summary>
		/// Структура устройств со списком параметров и составом их генераторов,
		/// любое из этого меняется кнопками, а не подключением
		/// </summary>
		private static string GetStructure(Device[] devices)
		{
			// Builds, per device, its id and number, a colon and the comma-separated parameter
			// ids, followed by the JSON of its DAD and peak generators. Devices are joined with
			// "|", so any change in order, parameters or generator settings changes the string.
			return string.Join("|", devices.Select(d =>
				$"{d.Id.Id}{d.Id.Number}:{string.Join(",", d.Params.ToArray().Select(p => p.Id.ParamId))}" +
				$"{(d.DadGenerator == null ? "" : JsonSerializer.Serialize(ToProxy(d.DadGenerator)))}" +
				$"{(d.PeakGenerator == null ? "" : JsonSerializer.Serialize(ToProxy(d.PeakGenerator)))}"));
		}

		private static string Snapshot(EmulatorParamProxy param)
		{
			// Only the five fields the page shows are serialized, so a change elsewhere in the
			// proxy does not count as a change.
			return JsonSerializer.Serialize(new object[] {param.Measured, param.Controlled, param.Assigned, param.Wrong, param.Sendable});
		}

		private static string GetKey(ParamProxy param)
		{
			// Same "Id.Number" form as the device key, with the parameter id appended.
			return $"{param.DeviceId}.{param.DeviceNumber}.{param.Id}";
		}

		/// <summary>
		/// Эмулятор работает, когда запущен его сервер связи
		/// </summary>
		private static bool IsWorking => Chromatograph?.CommunicationManager.IsWorking ?? false;

		private static Device[] GetDevices()
		{
			// A copy of the device list is returned (empty without an emulator), so callers can
			// enumerate it while the emulator changes it.
			return Chromatograph?.Devices.ToArray() ?? Array.Empty<Device>();
		}

		private static EmulatorStatusProxy GetStatus(Device[] devices)
		{
			Chromatograph chromatograph = Chromatograph;
			// Counters and settings that do not depend on the emulator instance are filled even
			// when it is null.
			EmulatorStatusProxy status = new EmulatorStatusProxy
			{
				Preset = PanelActivator.EmulatorPreset?.Name ?? Rennodex.GCEmulator.VirtualChromatograph.Helpers.CommandLine.EmulatorConfig,
				PresetCustom = PanelActivator.EmulatorPreset?.Custom ?? false,
				WrongCount = devices.Sum(d => d.Params.ToArray().Count(p => p.Wrong)),
				Speed = EmulatorClock.Speed,
				Serial = Chromatograph.SerialNumber ?? Chromatograph.DefaultSerialNumber,
				SerialCustom = Chromatograph.SerialNumber != null,
				FaultCount = EmulatorFaults.ActiveCount,
				ArmedFaultCount = EmulatorFaults.ArmedCount,
				ErrorCount = EmulatorJournal.ErrorCount,
				UndoCount = EmulatorUndo.Count,
				UndoKind = EmulatorUndo.LastKind,
				UndoSubject = EmulatorUndo.LastSubject,
				Series = EmulatorSeries.GetState()
			};
			// Without an emulator the server fields keep their defaults.
			if (chromatograph == null)
				return status;

			status.SendDelay = chromatograph.SendDelay;
			MultithreadedServer server = chromatograph.CommunicationManager;
			status.Port = server.Port;
			status.IsWorking = server.IsWorking;
			status.SendableCount = chromatograph.ParamsCount;
			try
			{
				// The client list is copied and null entries are dropped. If the collection
				// changes during the copy, the exception is swallowed and Clients is left unset
				// for this status. ConnectedAt uses the sortable "s" pattern without time zone.
				status.Clients = server.Clients.ToArray().Where(c => c != null).Select(c => new EmulatorClientProxy
				{
					Address = c.Address,
					ConnectedAt = c.ConnectedAt.ToString("s")
				}).ToList();
			}
			catch (InvalidOperationException) //Справочник клиентов поменялся во время перебора
			{
			}

			return status;
		}

		private static EmulatorDeviceProxy ToProxy(Device device)
		{
			return new EmulatorDeviceProxy
			{
				Id = device.Id.Id,
				Number = device.Id.Number,
				Name = device.Name,
				Params = device.Params.ToArray().Select(p => ToProxy(device, p)).ToList(),
				DadGenerator = device.DadGenerator == null ? null : ToProxy(device.DadGenerator),
				PeakGenerator = device.PeakGenerator == null ? null : ToProxy(device.PeakGenerator)
			};
		}

		private static EmulatorParamProxy ToProxy(Param param)
		{
			return ToProxy(FindDevice(param.Id.DeviceId, param.Id.DeviceNumber), param);
		}

		private static EmulatorParamProxy ToProxy(Device device, Param param)
		{
			// Sendable comes from the Tag convention used by SetSendable: only a boxed true
			// counts.
			EmulatorParamProxy proxy = new EmulatorParamProxy {Sendable = true.Equals(param.Tag)};
			ParamHelper.CopyToParamProxy(param, proxy);
			DadGenerator generator = device?.DadGenerator;
			// For the absorbance parameter of a device with a DAD generator, only the last scan is
			// sent, cut by the generator's points per scan, so the page does not receive the whole
			// series.
			if (generator != null && param.Id.ParamId == "PdaAbsorbance")
				proxy.Measured = DadGenerator.LastScan(param.Measured, generator.CountPerScan);

			return proxy;
		}

		/// <summary>
		/// Генератор ДМД для страницы
		/// </summary>
		private static EmulatorDadGeneratorProxy ToProxy(DadGenerator generator)
		{
			return new EmulatorDadGeneratorProxy
			{
				StartScan = generator.StartScan,
				EndScan = generator.EndScan,
				CountPerScan = generator.CountPerScan,
				Step = generator.Step,
				Noise = generator.Noise,
				Drift = generator.Drift,
				Components = generator.Components.Select(c => new EmulatorDadComponentProxy
				{
					Name = c.Name,
					Retention = c.Retention,
					Height = c.Height,
					Width = c.Width,
					WaveLength = c.WaveLength,
					Band = c.Band
				}).ToList()
			};
		}

		/// <summary>
		/// Генератор ДМД со страницы, шаг со страницы не задаётся
		/// </summary>
		private static DadGenerator FromProxy(EmulatorDadGeneratorProxy proxy)
		{
			// Step is not copied from the page, and null components are skipped. The result goes
			// through Normalize, so what is stored may differ from what the page sent.
			return new DadGenerator
			{
				StartScan = proxy.StartScan,
				EndScan = proxy.EndScan,
				CountPerScan = proxy.CountPerScan,
				Noise = proxy.Noise,
				Drift = proxy.Drift,
				Components = (proxy.Components ?? new List<EmulatorDadComponentProxy>())
					.Where(c => c != null)
					.Select(c => new DadComponent
					{
						Name = c.Name,
						Retention = c.Retention,
						Height = c.Height,
						Width = c.Width,
						WaveLength = c.WaveLength,
						Band = c.Band
					})
					.ToList()
			}.Normalize();
		}

		private static EmulatorPeakGeneratorProxy ToProxy(PeakGenerator generator)
		{
			return new EmulatorPeakGeneratorProxy
			{
				Noise = generator.Noise,
				Peaks = generator.Peaks.Select(p => new EmulatorPeakProxy
				{
					Name = p.Name,
					Retention = p.Retention,
					Height = p.Height,
					WidthLeft = p.WidthLeft,
					WidthRight = p.WidthRight
				}).ToList(),
				BaseLine = generator.BaseLine.Select(p => new EmulatorBaseLinePointProxy
				{
					Time = p.X,
					Level = p.Y
				}).ToList()
			};
		}

		private static PeakGenerator FromProxy(EmulatorPeakGeneratorProxy proxy)
		{
			// Null peaks and baseline points are skipped. Page Time and Level map to X and Y, and
			// Normalize is applied to the new generator.
			return new PeakGenerator
			{
				Noise = proxy.Noise,
				Peaks = (proxy.Peaks ?? new List<EmulatorPeakProxy>())
					.Where(p => p != null)
					.Select(p => new SignalPeak
					{
						Name = p.Name,
						Retention = p.Retention,
						Height = p.Height,
						WidthLeft = p.WidthLeft,
						WidthRight = p.WidthRight
					})
					.ToList(),
				BaseLine = (proxy.BaseLine ?? new List<EmulatorBaseLinePointProxy>())
					.Where(p => p != null)
					.Select(p => new BaseLinePoint
					{
						X = p.Time,
						Y = p.Level
					})
					.ToList()
			}.Normalize();
		}

		private static Device FindDevice(string deviceId, int deviceNumber)
		{
			return GetDevices().FirstOrDefault(d => d.Id.Id == deviceId && d.Id.Number == deviceNumber);
		}

		private static Param FindParam(string deviceId, int deviceNumber, string paramId)
		{
			Device device = FindDevice(deviceId, deviceNumber);
			return device?.Params.ToArray().FirstOrDefault(p => p.Id.ParamId == paramId);
		}

		/// <summary>
		/// Описания параметров устройства, которых у него ещё нет, по одному на идентификатор
		/// </summary>
		private static IEnumerable<ParamInfo> GetMissingInfos(Device device)
		{
			// The catalog entry is matched by id and name first, then by id alone through the
			// indexer. Without a catalog entry or its param infos an empty sequence is returned.
			DeviceInfoWrapper wrapper = AvailableDevices.Items.FirstOrDefault(i => i.Id == device.Id.Id && i.DeviceInfo.Name == device.Name)
				?? AvailableDevices.Items[device.Id.Id];
			ParamInfos infos = wrapper?.ParamInfos;
			if (infos == null)
				return Enumerable.Empty<ParamInfo>();

			// A parameter counts as present under both its own id and the id derived from its
			// info, so a parameter matching either way is not offered again.
			HashSet<string> existing = new HashSet<string>(device.Params.ToArray().SelectMany(p => new[] {p.Id.ParamId, Device.GetParamId(p.Info)}));

			// Infos are grouped by derived id and the last one in each group is kept, so each id
			// is offered once; empty ids are never offered.
			return infos.GroupBy(Device.GetParamId)
				.Where(g => !string.IsNullOrEmpty(g.Key) && !existing.Contains(g.Key))
				.Select(g => g.Last());
		}

		/// <summary>
		/// Журнал событий эмулятора для страницы
		/// </summary>
		public List<EmulatorJournalEntryProxy> GetJournal()
		{
			return EmulatorJournal.GetAll();
		}

		/// <summary>
		/// Очищает журнал событий эмулятора
		/// </summary>
		public EmulatorStatusProxy ClearJournal()
		{
			EmulatorJournal.Clear();
			IHubContext<EmulatorFrontChannel> context = HC<EmulatorFrontChannel>.Context;
			// Pages are told directly that the journal is cleared, since the Broadcast pass only
			// sends new entries.
			context?.Clients.All.SendAsync("JournalCleared");

			return GetStatus(GetDevices());
		}

		/// <summary>
		/// Рассылает новые записи журнала и изменившийся список сбоев
		/// </summary>
		private static void BroadcastTools(IHubContext<EmulatorFrontChannel> context)
		{
			// TakeChanges returns null when there is nothing new, and then no message is sent.
			List<EmulatorJournalEntryProxy> changes = EmulatorJournal.TakeChanges();
			if (changes != null)
				context.Clients.All.SendAsync("JournalChanged", changes);

			List<EmulatorFaultProxy> faults = EmulatorFaults.GetFaults(Chromatograph);
			string faultsJson = JsonSerializer.Serialize(faults);
			// The fault list is resent only when its JSON differs from the last one sent.
			if (faultsJson == _lastFaults)
				return;

			_lastFaults = faultsJson;
			context.Clients.All.SendAsync("FaultsChanged", faults);
		}

		/// <summary>
		/// Сбои эмулятора, все методы возвращают актуальный перечень
		/// </summary>
		public List<EmulatorFaultProxy> GetFaults()
		{
			return EmulatorFaults.GetFaults(Chromatograph);
		}

		public List<EmulatorFaultProxy> SetFault(string kind, string deviceId, int deviceNumber, string trigger, double triggerValue, int duration)
		{
			EmulatorFaults.Set(Chromatograph, kind, deviceId, deviceNumber, trigger, triggerValue, duration);
			return GetFaults();
		}

		public List<EmulatorFaultProxy> ClearFault(string kind, string deviceId, int deviceNumber)
		{
			EmulatorFaults.Clear(Chromatograph, kind, deviceId, deviceNumber);
			return GetFaults();
		}

		public List<EmulatorFaultProxy> ClearFaults()
		{
			EmulatorFaults.ClearAll(Chromatograph);
			return GetFaults();
		}

		/// <summary>
		/// Меняет задержку отправки параметров панели
		/// </summary>
		public EmulatorStatusProxy SetSendDelay(int milliseconds)
		{
			Chromatograph chromatograph = Chromatograph;
			if (chromatograph != null)
			{
				// The delay is clamped to 0..10000 ms: 15000 becomes 10000 and -5 becomes 0. The
				// journal records the clamped value.
				chromatograph.SendDelay = Math.Max(0, Math.Min(MaxSendDelay, milliseconds));
				EmulatorJournal.Add("Action", null, $"Задержка отправки: {chromatograph.SendDelay} мс");
			}

			return GetStatus(GetDevices());
		}

		/// <summary>
		/// Отключает клиента панели
		/// </summary>
		public bool DisconnectClient(string address)
		{
			bool result = Chromatograph?.DisconnectClient(address) ?? false;
			if (result)
				EmulatorJournal.Add("Action", address, "Клиент отключён со страницы");

			return result;
		}

		/// <summary>
		/// Задаёт серийный номер эмулятора, пустой возвращает номер по умолчанию
		/// </summary>
		public EmulatorStatusProxy SetSerial(string serial)
		{
			// Control characters are removed and the rest is trimmed, then cut to 64 characters.
			// An empty result is stored as null, so GetStatus shows DefaultSerialNumber and
			// SerialCustom becomes false.
			serial = new string((serial ?? "").Where(c => !char.IsControl(c)).ToArray()).Trim();
			if (serial.Length > MaxSerialLength)
				serial = serial.Substring(0, MaxSerialLength);

			Chromatograph.SerialNumber = serial.Length == 0 ? null : serial;
			return GetStatus(GetDevices());
		}

		/// <summary>
		/// Меняет скорость времени эмулятора
		/// </summary>
		public EmulatorStatusProxy SetSpeed(double speed)
		{
			EmulatorClock.Speed = speed;
			// The journal shows the speed read back from the clock after setting, in invariant
			// format such as "×2.5".
			EmulatorJournal.Add("Action", null, "Скорость времени: ×" + EmulatorClock.Speed.ToString(CultureInfo.InvariantCulture));
			return GetStatus(GetDevices());
		}

		/// <summary>
		/// Запускает серию анализов
		/// </summary>
		public EmulatorStatusProxy StartSeries(int count, int pauseSeconds)
		{
			EmulatorSeries.Start(count, pauseSeconds);
			return GetStatus(GetDevices());
		}

		/// <summary>
		/// Останавливает серию анализов
		/// </summary>
		public EmulatorStatusProxy StopSeries()
		{
			EmulatorSeries.Stop();
			return GetStatus(GetDevices());
		}

		/// <summary>
		/// Отменяет последнее действие
		/// </summary>
		public EmulatorStateProxy Undo()
		{
			// A journal entry is written only if an action was actually undone. Unknown kinds
			// appear under their raw name, and TrimEnd drops the trailing space when there is no
			// subject.
			if (EmulatorUndo.Undo(out string kind, out string subject))
				EmulatorJournal.Add("Action", null, ("Отмена: " + (UndoNames.TryGetValue(kind, out string name) ? name : kind) + " " + subject).TrimEnd());

			return GetState();
		}

		/// <summary>
		/// Возвращает конфигурацию эмулятора к пресету, сбои снимаются
		/// </summary>
		public EmulatorStateProxy ResetToPreset()
		{
			Chromatograph chromatograph = Chromatograph;
			byte[] config = PanelActivator.EmulatorPreset?.ChromatographConfig;
			if (chromatograph == null || config == null)
				return GetState();

			// Faults are cleared before the reload and stay cleared even if the reload then fails.
			EmulatorFaults.ClearAll(chromatograph);
			// The backup taken here is the undo target; the byte order mark is removed from the
			// preset bytes before loading, as in SetConfig.
			string backup = SerializeConfig(chromatograph);
			if (TryLoadConfig(chromatograph, Encoding.UTF8.GetString(config).TrimStart('\uFEFF')))
			{
				PushConfigUndo("Reset", backup);
				EmulatorJournal.Add("Action", null, "Конфигурация возвращена к пресету");
			}

			return GetState();
		}

		private static void PushConfigUndo(string kind, string backup, string subject = null)
		{
			// The undo reloads the saved XML through TryLoadConfig, so a failed restore rolls back
			// as well and the emulator keeps its devices.
			EmulatorUndo.Push(kind, subject, () =>
			{
				Chromatograph chromatograph = Chromatograph;
				if (chromatograph != null)
					TryLoadConfig(chromatograph, backup);
			});
		}

		/// <summary>
		/// Upper bound in milliseconds used by SetSendDelay.
		/// </summary>
		private const int MaxSendDelay = 10000;
		private const int MaxSerialLength = 64;
		/// <summary>
		/// Наибольшее число точек сигнала, загруженного из файла
		/// </summary>
		private const int MaxSignalPoints = 2000;

		/// <summary>
		/// Port used by ParseInstrumentAddress when the address has no ":port".
		/// </summary>
		private const int DefaultInstrumentPort = 2010;
		/// <summary>
		/// Minimum search wait in milliseconds for FindInstruments; MaxSearchTime caps the extra
		/// wait while a PM21 search is pending.
		/// </summary>
		private const int SearchTime = 3200;
		private const int MaxSearchTime = 9000;

		/// <summary>
		/// Конфигурация для сравнения не разобралась
		/// </summary>
		private const string InvalidConfig = nameof(InvalidConfig);
		/// <summary>
		/// Предварительное сравнение не выполнялось или конфигурация уже снята
		/// </summary>
		private const string NoPreview = nameof(NoPreview);
		/// <summary>
		/// Прочитанная конфигурация для сравнения, она же то, что применится по кнопке
		/// </summary>
		private static Devices _pendingImport;
		/// <summary>
		/// Чтение прибора идёт только одно за раз
		/// </summary>
		private static int _importing;

		/// <summary>
		/// Структура устройств - список параметров устройства и его генераторы, всё, что меняется кнопками, а не подключением
		/// </summary>
		private static string _lastStructure;
		/// <summary>
		/// JSON of the status last sent, compared in Broadcast to skip unchanged status.
		/// </summary>
		private static string _lastStatus;
		/// <summary>
		/// Parameter key to snapshot JSON of the last sent values. It is read and written only
		/// inside SendLock in Broadcast.
		/// </summary>
		private static readonly Dictionary<string, string> LastValues = new Dictionary<string, string>();

		/// <summary>
		/// JSON of the fault list last sent by BroadcastTools.
		/// </summary>
		private static string _lastFaults;

		/// <summary>
		/// Сколько клиентов на канале эмулятора
		/// </summary>
		private static int _clientsCount;

		/// <summary>
		/// Рассылка и загрузка конфигурации идут поштучно
		/// </summary>
		private static readonly object SendLock = new object();
		/// <summary>
		/// Serializes SaveToServer calls only; it is separate from SendLock so saving a preset does
		/// not wait for broadcasting.
		/// </summary>
		private static readonly object SaveLock = new object();

		/// <summary>
		/// Имена отмен для журнала
		/// </summary>
		private static readonly Dictionary<string, string> UndoNames = new Dictionary<string, string>
		{
			{"Value", "значение"},
			{"Wrong", "«вне нормы»"},
			{"Sendable", "«отправляемый»"},
			{"Config", "загрузка конфигурации из файла"},
			{"Import", "загрузка конфигурации"},
			{"Reset", "возврат к пресету"},
			{"AddDevice", "добавление устройства"},
			{"RemoveDevice", "удаление устройства"},
			{"AddParam", "добавление параметра"},
			{"RemoveParam", "удаление параметра"},
			{"Mass", "правка всех параметров"},
			{"Generator", "генератор сигнала"}
		};

		/// <summary>
		/// Загружает сигнал детектора из текста файла: строки с одной или двумя числовыми колонками (время; значение),
		/// разделители точка с запятой, табуляция или пробел, десятичный разделитель точка или запятая.
		/// Сигнал заменяется целиком
		/// </summary>
		public EmulatorDeviceProxy SetSignalFromFile(string deviceId, int deviceNumber, string text, bool seconds, double frequency)
		{
			Device device = FindDevice(deviceId, deviceNumber);
			if (device?.PeakGenerator == null)
				return null;

			// The signal must keep at least two points after parsing, else null is returned and
			// the generator is unchanged.
			List<BaseLinePoint> points = ParseSignal(text, seconds, frequency);
			if (points.Count < 2)
				return null;

			PeakGenerator previous = device.PeakGenerator;
			// The new generator gets only the baseline, thinned to 2000 points at most, so earlier
			// peaks and noise are not carried over.
			device.PeakGenerator = new PeakGenerator {BaseLine = Decimate(points, MaxSignalPoints)}.Normalize();
			// The undo restores the whole previous generator instance.
			EmulatorUndo.Push("Generator", device.FullName, () => device.PeakGenerator = previous);
			EventsLogger.Info(nameof(EmulatorFrontChannel), $"Сигнал {deviceId}{deviceNumber} загружен из файла по команде веб-панели: точек {points.Count}");

			return ToProxy(device);
		}

		private static List<BaseLinePoint> ParseSignal(string text, bool seconds, double frequency)
		{
			List<BaseLinePoint> points = new List<BaseLinePoint>();
			if (string.IsNullOrEmpty(text))
				return points;

			// A missing, NaN or non-positive frequency falls back to 1 sample per second.
			if (double.IsNaN(frequency) || frequency <= 0)
				frequency = 1;

			// Counts only lines that produced a number, so headers and blank lines do not shift
			// single-column times.
			int n = 0;
			foreach (string line in text.Split('\n'))
			{
				string[] parts = line.Split(new[] {';', '\t', ' ', '\r'}, StringSplitOptions.RemoveEmptyEntries);
				// A single token with both comma and dot is taken as comma-separated values:
				// "1.5,2.25" becomes 1.5 and 2.25. A token like "2,5" stays whole and becomes 2.5
				// below.
				if (parts.Length == 1 && parts[0].Contains(',') && parts[0].Contains('.'))
					parts = parts[0].Split(',');

				List<double> values = new List<double>();
				foreach (string part in parts)
				{
					// Commas are turned into dots before invariant parsing; non-numbers, NaN and
					// infinities are dropped.
					if (double.TryParse(part.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && !double.IsNaN(value) && !double.IsInfinity(value))
						values.Add(value);
				}
				if (values.Count == 0)
					continue;

				// With two or more numbers the first is the time and the last is the value. With
				// one number the time is the line index divided by the frequency, in seconds: at
				// 10 Hz the third value line gives 0.2 s.
				double time = values.Count > 1 ? values[0] : n / frequency;
				// Times end up in minutes: seconds input and index-derived times are divided by
				// 60, so 0.2 s becomes about 0.00333. Two-column input without seconds is taken as
				// minutes already.
				if (seconds || values.Count == 1)
					time /= 60;
				points.Add(new BaseLinePoint {X = time, Y = values[values.Count - 1]});
				n++;
			}

			// Points with negative time are dropped and the rest sorted by time, so out-of-order
			// files still give a rising baseline.
			return points.Where(p => p.X >= 0).OrderBy(p => p.X).ToList();
		}

		/// <summary>
		/// Прореживает сигнал: диапазон режется на равные блоки,
		/// в каждом блоке остаются минимум и максимум, чтобы не терялись пики
		/// </summary>
		private static List<BaseLinePoint> Decimate(List<BaseLinePoint> points, int maxPoints)
		{
			if (points.Count <= maxPoints)
				return points;

			List<BaseLinePoint> result = new List<BaseLinePoint>(maxPoints);
			// Each block keeps up to two points, so maxPoints / 2 blocks keep the result at
			// maxPoints or fewer. With 5000 points and 2000 allowed, 1000 blocks of 5 points each
			// are used.
			int blocks = maxPoints / 2;
			for (int n = 0; n < blocks; n++)
			{
				// Block bounds are computed in long so n times the count cannot overflow int.
				// Integer division spreads the remainder across blocks.
				int from = (int) ((long) n * points.Count / blocks);
				int to = (int) ((long) (n + 1) * points.Count / blocks);
				if (to <= from)
					continue;

				// Min and max indices start at the first point of the block; ties keep the
				// earliest point.
				int min = from, max = from;
				for (int i = from + 1; i < to; i++)
				{
					if (points[i].Y < points[min].Y)
						min = i;
					if (points[i].Y > points[max].Y)
						max = i;
				}
				// The two extremes are added in their original order so time stays rising; if one
				// point is both, it is added once.
				result.Add(points[Math.Min(min, max)]);
				if (min != max)
					result.Add(points[Math.Max(min, max)]);
			}

			return result;
		}

		/// <summary>
		/// Читает прибор и сравнивает его конфигурацию с текущей без применения
		/// </summary>
		public EmulatorImportPreviewProxy PreviewImport(string address)
		{
			if (Chromatograph == null)
				return new EmulatorImportPreviewProxy {Error = "NoChromatograph"};

			string error = ReadInstrument(address, out string config);
			// Preview both returns the diff and stores the parsed devices for ApplyImport.
			return error != null ? new EmulatorImportPreviewProxy {Error = error} : Preview(config);
		}

		/// <summary>
		/// Предварительное сравнение файла конфигурации эмулятора
		/// </summary>
		public EmulatorImportPreviewProxy PreviewConfig(string config)
		{
			if (Chromatograph == null)
				return new EmulatorImportPreviewProxy {Error = "NoChromatograph"};

			config = config?.Trim('\uFEFF', ' ', '\r', '\n', '\t');
			return IsConfig(config) ? Preview(config) : new EmulatorImportPreviewProxy {Error = InvalidConfig};
		}

		/// <summary>
		/// Применяет выбранные устройства из конфигурации, показанной в сравнении.
		/// valuesOnly - у имеющихся устройств меняются только значения, состав не меняется
		/// </summary>
		public EmulatorImportResult ApplyImport(string[] keys, bool valuesOnly)
		{
			Chromatograph chromatograph = Chromatograph;
			// The pending import is read once into a local, so a concurrent CancelImport or new
			// preview cannot change it mid-apply.
			Devices pending = _pendingImport;
			if (chromatograph == null)
				return new EmulatorImportResult {Error = "NoChromatograph"};
			if (pending == null)
				return new EmulatorImportResult {Error = NoPreview};

			// Selected keys use the "Id.Number" form from GetKey(Device); a null array selects
			// nothing.
			HashSet<string> selected = new HashSet<string>(keys ?? new string[0]);
			// Incoming devices with the same key collapse to the first one, matching what Diff
			// showed.
			Dictionary<string, Device> incoming = pending.ToArray()
				.GroupBy(GetKey)
				.ToDictionary(g => g.Key, g => g.First());

			Device[] current = GetDevices();
			string before = SerializeConfig(chromatograph);
			try
			{
				// In values-only mode only selected devices present both now and in the import are
				// touched; new or missing devices are ignored and the structure stays.
				if (valuesOnly)
				{
					lock (SendLock)
						foreach (Device device in current.Where(d => selected.Contains(GetKey(d)) && incoming.ContainsKey(GetKey(d))))
							CopyValues(incoming[GetKey(device)], device);
				}
				else
				{
					// Current order is kept. Unselected devices stay, selected ones are replaced
					// by their incoming version, and a selected device absent from the import is
					// dropped, which applies a "Removed" row of the diff.
					List<Device> result = new List<Device>();
					foreach (Device device in current)
					{
						string key = GetKey(device);
						if (!selected.Contains(key))
							result.Add(device);
						else if (incoming.ContainsKey(key))
							result.Add(incoming[key]);
					}
					HashSet<string> existing = new HashSet<string>(current.Select(GetKey));
					// Selected devices that exist only in the import are appended after the
					// current ones.
					result.AddRange(pending.ToArray().Where(d => selected.Contains(GetKey(d)) && !existing.Contains(GetKey(d))));
					if (result.Count == 0)
						return new EmulatorImportResult {Error = "NoParams"};
					if (!TryLoadConfig(chromatograph, SerializeConfig(result)))
						return new EmulatorImportResult {Error = "Failed"};
				}
			}
			catch (Exception ex)
			{
				EventsLogger.Error(nameof(EmulatorFrontChannel), ex, "{51C7E2A9-4F06-4B3D-8A1E-9D2F6C0B7E48}");
				return new EmulatorImportResult {Error = "Failed"};
			}

			// The pending import is cleared only on success, so after an error the same preview
			// can be applied again.
			PushConfigUndo("Import", before);
			_pendingImport = null;
			// The journal count is the number of selected keys, not of devices actually changed.
			EmulatorJournal.Add("Action", null, $"Загружена конфигурация: устройств {selected.Count}{(valuesOnly ? ", только значения" : "")}");
			EventsLogger.Info(nameof(EmulatorFrontChannel), $"Конфигурация загружена выборочно по команде веб-панели: устройств {selected.Count}, только значения - {valuesOnly}");

			return new EmulatorImportResult {State = GetState()};
		}

		/// <summary>
		/// Снимает прочитанную для сравнения конфигурацию
		/// </summary>
		public void CancelImport()
		{
			_pendingImport = null;
		}

		/// <summary>
		/// Читает устройства прибора в строку конфигурации эмулятора,
		/// остаются только устройства, которые эмулятор умеет эмулировать
		/// </summary>
		private static string ReadInstrument(string address, out string config)
		{
			config = null;
			ConnectionParameters parameters = ParseInstrumentAddress(address);
			if (parameters == null)
				return "InvalidAddress";
			// Only one instrument read runs at a time; a concurrent call gets "Busy" and does not
			// touch the flag, which the finally block resets.
			if (Interlocked.CompareExchange(ref _importing, 1, 0) != 0)
				return "Busy";

			try
			{
				EventsLogger.Info(nameof(EmulatorFrontChannel), $"Чтение параметров прибора {parameters} по команде веб-панели");
				Devices devices = new Devices();
				ImportResult result = Chromatograph.ReadDevices(parameters, devices);
				// Any result other than Done is logged and returned by name as the error code.
				if (result != ImportResult.Done)
				{
					EventsLogger.Info(nameof(EmulatorFrontChannel), $"Прибор {parameters} не прочитан: {result}");
					return result.ToString();
				}

				//Эмулятор не дорисовывает устройства, которых сам не знает
				Device[] supported = devices.Where(d => d.Id != null && AvailableDevices.Items[d.Id.Id] != null).ToArray();
				if (supported.Length == 0)
					return "NoParams";

				foreach (Device device in supported.Where(d => d.DadGenerator != null))
				{
					//Параметры сетки скана из одного значения сводятся к самому значению
					foreach (Param param in device.Params.Where(p => DadGenerator.IsGridParam(p.Id.ParamId)))
					{
						// A grid parameter read as a one-element list is replaced by that element,
						// so it is stored as a single value.
						if (param.Measured is IList<object> list && list.Count == 1)
							param.Measured = list[0];
					}
					// The DAD generator is rebuilt from the device's grid parameters, so its scan
					// range matches the instrument read.
					device.DadGenerator = device.DadGenerator.WithGridOf(device);
				}

				config = SerializeConfig(supported);
				EventsLogger.Info(nameof(EmulatorFrontChannel), $"Прибор {parameters} прочитан: устройств {supported.Length}, параметров {supported.Sum(d => d.Params.Count)}");

				return null;
			}
			catch (Exception ex)
			{
				EventsLogger.Error(nameof(EmulatorFrontChannel), ex, "{2c8f6b1e-7a43-4d0e-b5f9-9e1d3a6c4f72}");
				return "Failed";
			}
			finally
			{
				Interlocked.Exchange(ref _importing, 0);
			}
		}

		/// <summary>
		/// Сравнивает прочитанную конфигурацию с текущей конфигурацией эмулятора
		/// и запоминает её для применения
		/// </summary>
		private static EmulatorImportPreviewProxy Preview(string config)
		{
			Devices incoming = new Devices();
			try
			{
				using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(config)))
					Chromatograph.ReadConfig(stream, incoming);
			}
			catch (Exception ex)
			{
				EventsLogger.Info(nameof(EmulatorFrontChannel), "Конфигурация для сравнения не разобралась: " + ex.Message);
				return new EmulatorImportPreviewProxy {Error = InvalidConfig};
			}
			// A config that parses but has no devices is reported as invalid and does not replace
			// the pending import.
			if (incoming.Count == 0)
				return new EmulatorImportPreviewProxy {Error = InvalidConfig};

			// The parsed devices become the pending import; a later preview replaces it.
			_pendingImport = incoming;
			return new EmulatorImportPreviewProxy {Devices = Diff(GetDevices(), incoming.ToArray())};
		}

		private static List<EmulatorDeviceDiffProxy> Diff(Device[] current, Device[] incoming)
		{
			List<EmulatorDeviceDiffProxy> result = new List<EmulatorDeviceDiffProxy>();
			Dictionary<string, Device> existing = current
				.GroupBy(GetKey)
				.ToDictionary(g => g.Key, g => g.First());
			HashSet<string> incomingKeys = new HashSet<string>();
			foreach (Device device in incoming)
			{
				// Duplicate incoming keys are skipped after the first, matching ApplyImport, which
				// also keeps the first.
				if (!incomingKeys.Add(GetKey(device)))
					continue;

				EmulatorDeviceDiffProxy proxy = new EmulatorDeviceDiffProxy
				{
					Id = device.Id.Id,
					Number = device.Id.Number,
					Name = device.Name,
					Params = device.Params.Count
				};
				// A device absent now is "Added"; one present is compared parameter by parameter.
				if (!existing.TryGetValue(GetKey(device), out Device currentDevice))
				{
					proxy.Status = "Added";
				}
				else
				{
					Dictionary<string, Param> before = ToDictionary(currentDevice);
					Dictionary<string, Param> after = ToDictionary(device);
					proxy.ParamsAdded = after.Keys.Count(id => !before.ContainsKey(id));
					proxy.ParamsRemoved = before.Keys.Count(id => !after.ContainsKey(id));
					// A value change counts only for parameters on both sides, comparing assigned
					// and controlled values with Same. Measured values are not compared, so live
					// readings never mark a device "Changed".
					proxy.ValuesChanged = after.Count(p => before.ContainsKey(p.Key) && (!Same(before[p.Key].Assigned, p.Value.Assigned) || !Same(before[p.Key].Controlled, p.Value.Controlled)));
					proxy.Status = proxy.ParamsAdded + proxy.ParamsRemoved + proxy.ValuesChanged > 0 ? "Changed" : "Same";
				}
				result.Add(proxy);
			}

			// Current devices whose key is not in the import are appended as "Removed".
			result.AddRange(current.Where(d => !incomingKeys.Contains(GetKey(d))).Select(d => new EmulatorDeviceDiffProxy
			{
				Id = d.Id.Id,
				Number = d.Id.Number,
				Name = d.Name,
				Params = d.Params.Count,
				Status = "Removed"
			}));

			return result;
		}

		private static Dictionary<string, Param> ToDictionary(Device device)
		{
			// Duplicate parameter ids keep their first occurrence, so lookups by id are well
			// defined.
			return device.Params.ToArray()
				.GroupBy(p => p.Id.ParamId)
				.ToDictionary(g => g.Key, g => g.First());
		}

		/// <summary>
		/// Копирует заданные, регулируемые и измеренные значения и отметку «вне нормы»,
		/// состав устройств и их генераторы остаются прежними
		/// </summary>
		private static void CopyValues(Device source, Device target)
		{
			Dictionary<string, Param> copy = ToDictionary(source);
			foreach (Param param in target.Params.ToArray())
			{
				if (!copy.TryGetValue(param.Id.ParamId, out Param value))
					continue;
				// Source values that are null are skipped, so a value missing in the import never
				// clears an existing one.
				if (value.Assigned != null && !Same(param.Assigned, value.Assigned))
					param.Assigned = value.Assigned;
				if (value.Controlled != null && !Same(param.Controlled, value.Controlled))
					param.Controlled = value.Controlled;
				// A measured value is copied only when both sides have one, so a parameter without
				// a measured slot never gains one.
				if (value.Measured != null && param.Measured != null && !Same(param.Measured, value.Measured))
					param.Measured = value.Measured;
				// The out-of-range flag is always copied, including when the source clears it.
				if (param.Wrong != value.Wrong)
					param.Wrong = value.Wrong;
			}
		}

		/// <summary>
		/// Отмечает все параметры выбранных устройств как выходящие или не выходящие за нормы
		/// </summary>
		public EmulatorStateProxy SetDevicesWrong(string[] keys, bool wrong)
		{
			Device[] devices = FindDevices(keys);
			// Only parameters whose flag actually changes are recorded, so the undo restores just
			// those.
			Param[] changed = devices.SelectMany(d => d.Params.ToArray()).Where(p => p.Wrong != wrong).ToArray();
			PushWrongUndo("Mass", GetSubject(devices), changed);
			foreach (Param param in changed)
				param.Wrong = wrong;

			return GetState();
		}

		/// <summary>
		/// Включает/выключает из отправки все параметры выбранных устройств
		/// </summary>
		public EmulatorStateProxy SetDevicesSendable(string[] keys, bool sendable)
		{
			Device[] devices = FindDevices(keys);
			Param[] changed = devices.SelectMany(d => d.Params.ToArray()).Where(p => true.Equals(p.Tag) != sendable).ToArray();
			PushSendableUndo("Mass", GetSubject(devices), changed);
			foreach (Param param in changed)
				param.Tag = sendable;

			return GetState();
		}

		private static void PushValueUndo(Param param, object measured, object controlled, object assigned)
		{
			// Nothing is pushed when all three values are the same by text comparison.
			if (Same(param.Measured, measured) && Same(param.Controlled, controlled) && Same(param.Assigned, assigned))
				return;

			// The undo writes back only the slots that now differ, so unchanged slots are not
			// reassigned.
			EmulatorUndo.Push("Value", GetSubject(param), () =>
			{
				if (!Same(param.Measured, measured))
					param.Measured = measured;
				if (!Same(param.Controlled, controlled))
					param.Controlled = controlled;
				if (!Same(param.Assigned, assigned))
					param.Assigned = assigned;
			});
		}

		private static void PushWrongUndo(string kind, string subject, IEnumerable<Param> params_)
		{
			// Old flags are captured per parameter; with no parameters to change, no undo entry is
			// pushed.
			KeyValuePair<Param, bool>[] saved = params_.Select(p => new KeyValuePair<Param, bool>(p, p.Wrong)).ToArray();
			if (saved.Length == 0)
				return;

			EmulatorUndo.Push(kind, subject, () =>
			{
				foreach (KeyValuePair<Param, bool> pair in saved)
				if (pair.Key.Wrong != pair.Value)
					pair.Key.Wrong = pair.Value;
			});
		}

		private static void PushSendableUndo(string kind, string subject, IEnumerable<Param> params_)
		{
			// The raw Tag objects are captured, so the undo restores exactly the previous Tag,
			// null included.
			KeyValuePair<Param, object>[] saved = params_.Select(p => new KeyValuePair<Param, object>(p, p.Tag)).ToArray();
			if (saved.Length == 0)
				return;

			EmulatorUndo.Push(kind, subject, () =>
			{
				foreach (KeyValuePair<Param, object> pair in saved)
				if (!Equals(pair.Key.Tag, pair.Value))
					pair.Key.Tag = pair.Value;
			});
		}

		private static string GetSubject(Param param)
		{
			return $"{param.Id.DeviceId}{param.Id.DeviceNumber}.{param.Id.ParamId}";
		}

		/// <summary>
		/// Сравнивает значения по их тексту: списки поэлементно, числа как double
		/// </summary>
		private static bool Same(object a, object b)
		{
			// Identical references or equal text count as the same: 1 and 1.0 both give "1", and
			// lists compare element by element.
			return a == b || ValueText(a) == ValueText(b);
		}

		private static string ValueText(object value)
		{
			// Null maps to a marker that no real text equals, so null differs from an empty
			// string.
			if (value == null)
				return "\0";
			// Strings are checked before IEnumerable because a string would otherwise be taken as
			// a list of chars.
			if (value is string s)
				return s;
			if (value is IEnumerable list)
				return "[" + string.Join(";", list.Cast<object>().Select(ValueText)) + "]";
			// Booleans are handled before IConvertible, which would turn true into 1 and make it
			// equal to the number 1.
			if (value is bool b)
				return b ? "true" : "false";
			// Numbers are compared as doubles in round-trip form; values that fail the conversion
			// fall through to plain invariant text.
			if (value is IConvertible)
			{
				try
				{
					return Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
				}
				catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
				{
				}
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Устройства по ключам страницы ("Id.Number")
		/// </summary>
		private static Device[] FindDevices(string[] keys)
		{
			HashSet<string> wanted = new HashSet<string>(keys ?? new string[0]);
			return GetDevices().Where(d => wanted.Contains(GetKey(d))).ToArray();
		}

		private static string GetSubject(Device[] devices)
		{
			// One device gives its full name; several give the first name and the count, as in
			// "Name (3)"; none gives null.
			return devices.Length == 1 ? devices[0].FullName : devices.Length > 0 ? $"{devices[0].Name} ({devices.Length})" : null;
		}

		private static string GetKey(Device device)
		{
			// Key form shared with FindDevices, ApplyImport and Diff, as in "Id.Number".
			return $"{device.Id.Id}.{device.Id.Number}";
		}
	}
}
