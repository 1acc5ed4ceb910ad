/*
 * Keeps a UPS object up to date with the current power state and logs the state whenever it
 * changes. The constructor subscribes to settings changes and starts a thread running Work, which
 * calls Poll once a second. Poll creates a UPS client from the settings when none exists and uses
 * its data when the port is open and the device answers; otherwise it falls back to the Windows
 * power status. A settings change disposes the shared client under _clientSync, so the next poll
 * builds a new one from the new settings.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.PowerTools.Model;
using Rennodex.PowerTools.UpsClients;

namespace Rennodex.PowerMonitor.Windows
{
	internal class Monitor : IUPSDataPresenter
	{
		/// <summary>
		/// Milliseconds slept between polls.
		/// </summary>
		private const int PollInterval = 1000;

		public UPS UPS { get; } = new UPS();
		private readonly PowerSettings _powerSettings;

		private IUpsClient     _upsClient;
		/// <summary>
		/// Guards _upsClient between the settings-change callback and the polling thread.
		/// </summary>
		private readonly Object _clientSync = new Object();
		/// <summary>
		/// Last logged state string; only the polling thread reads and writes it.
		/// </summary>
		private String          _lastState;


		public Monitor(PowerSettings powerSettings)
		{
			_powerSettings = powerSettings;
			_powerSettings.Changed += SettingsChanged;
			PanelThreadHelper.StartThread(Work, "Monitor", true, ApartmentState.Unknown);
		}


		private void SettingsChanged(PowerSettings settings)
		{
			lock (_clientSync)
			{
				if (_upsClient == null)
					return;

				// Clearing the field makes the next Poll create a client from the updated
				// settings.
				_upsClient.Dispose();
				_upsClient = null;
			}
		}


		private void Work()
		{
			while (true)
			{
				// Sleeps before polling, so the first state is logged after about one second.
				Thread.Sleep(PollInterval);
				try
				{
					Poll();
				}
				catch (Exception e)
				{
					// Any exception from a poll is logged and the loop keeps running.
					EventsLogger.Error(this, e, "{D77F8697-7E60-4E04-A847-6D22D74C0645}");
				}
			}
		}


		private void Poll()
		{
			IUpsClient client;
			lock (_clientSync)
			{
				// CreateUpsClient returns null for an unsupported device type, so creation is
				// retried on every poll.
				if (_upsClient == null)
					_upsClient = CreateUpsClient();
				client = _upsClient;
			}

			// UPS data is used only when a client exists, its connection is open and the device
			// reports itself present.
			Boolean upsPresent = client != null && client.IsConnected && client.Data.UpsPresent;
			PowerStatus windowsPower = SystemInformation.PowerStatus;
			if (upsPresent)
				ToUPS(UPS, client);
			else
				ToUPS(UPS, windowsPower);

			String power = UPS.IsPowerOn ? "On" : "Off";
			String source = upsPresent ? client.Name : "Windows";
			String state = String.Format("UPS exists: {0}, Charge: {1}%, Power: {2}, Source: {3}",
			                             UPS.IsBatteryPresent, UPS.Percentage, power, source);
			// On fallback, appends client diagnostics and the raw Windows values so the reason for
			// the fallback appears in the log.
			if (!upsPresent)
				state += String.Format(" ({0}; Windows: BatteryChargeStatus={1} ({2}), ", DescribeClient(client), windowsPower.BatteryChargeStatus, (Int32)windowsPower.BatteryChargeStatus) +
				         String.Format("BatteryLifePercent={0}, PowerLineStatus={1})", windowsPower.BatteryLifePercent, windowsPower.PowerLineStatus);

			// The string includes the percentage, so every change in charge is logged, but
			// identical repeats are not.
			if (state == _lastState)
				return;
			_lastState = state;
			EventsLogger.Info(this, state);
		}


		private String DescribeClient(IUpsClient client)
		{
			if (client == null)
				return String.Format("device {0}: no client", _powerSettings.DeviceType);
			return "device " + client.Name + ", port " + _powerSettings.ConnectionParameters.ComPortName + ": " +
			       String.Format("opened={0}, answered={1}", client.IsConnected, client.Data.UpsPresent);
		}


		private IUpsClient CreateUpsClient()
		{
			String portName = _powerSettings.ConnectionParameters.ComPortName;
			switch (_powerSettings.DeviceType)
			{
				case PowerDeviceType.Ippon:
					return new IpponUpsClient(portName);
				case PowerDeviceType.Ermak:
					return new ErmakUpsClient(portName);
				case PowerDeviceType.Rucelf:
					return new RucelfUpsClient(portName);
				default:
					return null;
			}
		}


		private static void ToUPS(UPS ups, PowerStatus status)
		{
			// The battery counts as present unless the NoSystemBattery flag is set.
			ups.IsBatteryPresent = (status.BatteryChargeStatus & BatteryChargeStatus.NoSystemBattery) == 0;
			// Only Offline means no mains power; Unknown counts as on.
			ups.IsPowerOn        = status.PowerLineStatus     != PowerLineStatus.Offline;
			ups.Percentage       = ToPercentage(status.BatteryLifePercent);
		}


		private static void ToUPS(UPS ups, IUpsClient client)
		{
			ups.IsBatteryPresent = client.Data.UpsPresent;
			ups.IsPowerOn        = client.Data.AC;
			ups.Percentage       = ToPercentage(client.Data.Percentage);
		}


		private static Int32 ToPercentage(Double fraction)
		{
			if (Double.IsNaN(fraction))
				return 0;
			// Clamps to 0..1 before scaling: 0.456 gives 45.6, rounded to 46; 1.3 gives 100; -0.1
			// gives 0.
			Double percent = Math.Max(0, Math.Min(1, fraction)) * 100;
			return (Int32)Math.Round(percent);
		}
	}
}
