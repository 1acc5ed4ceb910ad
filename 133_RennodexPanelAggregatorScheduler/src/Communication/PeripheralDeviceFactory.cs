/*
 * Creates peripheral devices on first request and caches them per plugin, in three groups:
 * instrument devices keyed by an integer number, direct devices keyed by connection parameters,
 * and one passive device per plugin. On a cache miss, each indexer builds a
 * PeripheralCommunication whose PeripheralMaster shares this factory's storage and scheduler,
 * stores the new device, and raises DevicesCollectionChanged. The constructor creates the
 * per-plugin containers for the instrument and direct groups only. Clear disposes and empties
 * those two groups, leaves passive devices alone, and does not raise the event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Communication
{
	/// <summary>
	/// Фабрика периферийных устройств
	/// </summary>
	public class PeripheralDeviceFactory
	{
		/// <summary>
		/// Конструктор фабрики периферийных устройств
		/// </summary>
		/// <param name="storage"></param>
		/// <param name="scheduler"></param>
		internal PeripheralDeviceFactory(IPeripheralStorage storage, IPeripheralSchedulerControl scheduler)
		{
			_storage = storage;
			_scheduler = scheduler;
			// The instrument indexer reads _instrumentDevices[plugin] without TryGetValue, so the
			// plugin must be one the plugin manager reported at construction, or the lookup throws
			// KeyNotFoundException.
			foreach (var plugin in PeripheralPluginManager.Instance.Plugins)
			{
				_instrumentDevices.TryAdd(plugin, new ConcurrentDictionary<int, IPeripheralDevice>());
				_directDevices.TryAdd(plugin, new DevicesDictionary<ConnectionParameters>());
			}
		}

		/// <summary>
		/// Событие смены коллекции устройств
		/// </summary>
		public event Action DevicesCollectionChanged;

		/// <summary>
		/// Получить устройство косвенного подключения по номеру
		/// </summary>
		/// <param name="plugin">Плагин устройства</param>
		/// <param name="deviceNumber">Порядковый номер</param>
		public IPeripheralDevice this[IPeripheralPlugin plugin, int deviceNumber]
		{
			get
			{
				// The lock makes the check and the creation one step, so concurrent callers asking
				// for the same number share a single device.
				lock (_instrumentDevices)
				{
					var devices = _instrumentDevices[plugin];
					IPeripheralDevice device;
					if (devices.TryGetValue(deviceNumber, out device))
					{
						return device;
					}

					// The device id joins the plugin id and the number, so number 2 gives
					// "<id>_2". The master's number getter ignores its argument and always returns
					// this deviceNumber.
					device = plugin.GetPeripheralDevice(new PeripheralCommunication
					{
						Channel = new InstrumentPeripheralChannel(plugin),
						Master = new PeripheralMaster(_storage, _scheduler, _ => deviceNumber)
					}, plugin.Id + "_" + deviceNumber);

					devices[deviceNumber] = device;

					// The event is raised while the lock is still held, so its handlers run inside
					// it.
					RaiseDevicesCollectionChanged();

					return device;
				}
			}
		}

		/// <summary>
		/// Получить устройство прямого подключения по номеру
		/// </summary>
		/// <param name="plugin">Плагин устройства</param>
		/// <param name="connection">Соединение</param>
		public IPeripheralDevice this[IPeripheralPlugin plugin, ConnectionParameters connection]
		{
			get
			{
				lock (_directDevices)
				{
					// A null connection returns null before any lookup or creation.
					if (connection == null)
					{
						return null;
					}

					DevicesDictionary<ConnectionParameters> devices;
					if (!_directDevices.TryGetValue(plugin, out devices))
					{
						return null;
					}

					// A null result from DevicesDictionary is treated as no device yet for this
					// connection.
					var device = devices[connection];
					if (device != null)
					{
						return device;
					}

					// Direct devices get no fixed number: each call to the getter computes the
					// device's 1-based position in the plugin's current Devices list. The first
					// device gives 1, and a device not in the list gives IndexOf -1 + 1 = 0.
					var communication = new PeripheralCommunication
					{
						Channel = new DirectPeripheralChannel(plugin),
						Master = new PeripheralMaster(_storage, _scheduler,
							peripheralDevice => _directDevices[plugin].Devices.ToList().IndexOf(peripheralDevice) + 1)
					};

					EventsLogger.Info(this, "Получаю устройство у плагина {0} для соединения {1}", plugin.Id, connection);
					devices[connection] = device = plugin.GetPeripheralDevice(communication, plugin.Id + "_" + connection);

					RaiseDevicesCollectionChanged();
					return device;
				}
			}
		}

		/// <summary>
		/// Получить пассивное устройство
		/// </summary>
		/// <param name="plugin">Плагин устройства</param>
		public IPeripheralDevice this[IPassivePeripheralPlugin plugin]
		{
			get
			{
				IPeripheralDevice result;
				// Passive devices have no pre-created container and no lock. A miss creates a
				// device with no Channel, the fixed id "Passive", and a master whose number is
				// always 1.
				if (_passiveDevices.TryGetValue(plugin, out result))
				{
					return result;
				}

				var peripheralDevice = plugin.GetPeripheralDevice(
					new PeripheralCommunication
					{
						Master = new PeripheralMaster(_storage, _scheduler, _ => 1)
					}, "Passive");
				_passiveDevices[plugin] = result = peripheralDevice;

				RaiseDevicesCollectionChanged();

				return result;
			}
		}

		/// <summary>
		/// Очищает фабрику
		/// </summary>
		public void Clear()
		{
			// Only plugins the manager reports now are visited. Each device is disposed before its
			// container is emptied.
			foreach (var plugin in PeripheralPluginManager.Instance.Plugins)
			{
				ConcurrentDictionary<int, IPeripheralDevice> instrumentDevices;
				if (_instrumentDevices.TryGetValue(plugin, out instrumentDevices))
				{
					instrumentDevices.ProcessAll(d => d.Value.Dispose());
					instrumentDevices.Clear();
				}
				DevicesDictionary<ConnectionParameters> directDevices;
				if (_directDevices.TryGetValue(plugin, out directDevices))
				{
					directDevices.Devices.ProcessAll(d => d.Dispose());
					directDevices.Clear();
				}
			}
		}

		/// <summary>
		/// Функция, возвращающая текущую коллекцию устройств
		/// </summary>
		public IEnumerable<IPeripheralDevice> Devices => _instrumentDevices.SelectMany(d => d.Value.Values)
			.Concat(_directDevices.SelectMany(d => d.Value.Devices));

		/// <summary>
		/// Коллекция устройств в связке с плагинами
		/// </summary>
		public IEnumerable<DeviceBundle> DeveicePluginBundles
		{
			// A lazy iterator, re-evaluated on every enumeration. It yields passive devices with a
			// null Id first, then instrument devices labelled "AUX - n" (for example "AUX - 3"),
			// then direct devices labelled by their connection string.
			get
			{
				foreach (var bundlePair in _passiveDevices)
				{
					yield return new DeviceBundle(bundlePair.Value, bundlePair.Key, null);
				}
				foreach (var bundlePair in _instrumentDevices)
				{
					var plugin = bundlePair.Key;
					foreach (var pair in bundlePair.Value)
					{
						yield return new DeviceBundle(pair.Value, plugin, string.Format("AUX - {0}", pair.Key));
					}
				}

				foreach (var bundlePair in _directDevices)
				{
					var list = bundlePair.Value.Devs;
					var plugin = bundlePair.Key;
					// Each plugin's direct entries come out in reverse order of Devs.
					foreach (var pair in list.Reverse())
					{
						yield return new DeviceBundle(pair.Value, plugin, pair.Key.ToString());
					}
				}
			}
		}

		protected virtual void RaiseDevicesCollectionChanged()
		{
			// Copying the delegate to a local first means an unsubscribe between the null check
			// and the call cannot make the call fail with a null reference.
			var handler = DevicesCollectionChanged;
			handler?.Invoke();
		}

		private readonly IPeripheralStorage _storage;
		private readonly IPeripheralSchedulerControl _scheduler;

		/// <summary>
		/// Maps each plugin to its instrument devices by number.
		/// </summary>
		private readonly ConcurrentDictionary<IPeripheralPlugin, ConcurrentDictionary<int, IPeripheralDevice>>
			_instrumentDevices =
				new ConcurrentDictionary<IPeripheralPlugin, ConcurrentDictionary<int, IPeripheralDevice>>();

		private readonly ConcurrentDictionary<IPeripheralPlugin, DevicesDictionary<ConnectionParameters>> _directDevices =
			new ConcurrentDictionary<IPeripheralPlugin, DevicesDictionary<ConnectionParameters>>();

		private readonly ConcurrentDictionary<IPeripheralPlugin, IPeripheralDevice> _passiveDevices =
			new ConcurrentDictionary<IPeripheralPlugin, IPeripheralDevice>();
	}

	/// <summary>
	/// Плагин в связке с устройством
	/// </summary>
	public class DeviceBundle : NotifyPropertyChanged
	{
		/// <summary>
		/// Id is null for passive devices. Otherwise it is the label built in DeveicePluginBundles.
		/// </summary>
		public DeviceBundle(IPeripheralDevice device, IPeripheralPlugin plugin, string id)
		{
			Device = device;
			Plugin = plugin;
			Id = id;
		}

		/// <summary>
		/// Плагин
		/// </summary>
		public IPeripheralPlugin Plugin { get; private set; }

		/// <summary>
		/// Устройство
		/// </summary>
		public IPeripheralDevice Device { get; private set; }

		public string Id { get; private set; }
	}
}
