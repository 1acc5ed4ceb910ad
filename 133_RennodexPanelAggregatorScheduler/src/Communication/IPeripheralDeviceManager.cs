/*
 * Disposable contract that exposes peripheral devices paired with their plugins, and an event that
 * passes the manager when that list changes.
 */
using System;
using System.Collections.Generic;

using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Communication
{
	public interface IPeripheralDeviceManager : IDisposable
	{
		IList<KeyValuePair<IPeripheralDevice, IPeripheralPlugin>> Devices { get; }

		event Action<IPeripheralDeviceManager> DevicesCollectionChanged;
	}
}
