/*
 * Single shared service instance. The constructor loads PowerSettings.xml, falling back to
 * defaults, and starts a loop. Every five seconds the loop reads power status from the Ippon UPS
 * while it answers, or from Windows otherwise, logs it and pushes it to registered callback
 * clients. Once the line has been offline longer than ShutdownTimeOut minutes, each later pass
 * sends ShutDown to every client. SetSettings saves the settings, notifies clients and drops the
 * UPS client so the loop rebuilds it. The client list, which WCF calls and the loop share, is
 * guarded by _sync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using PowerMonitor.Interfaces;

namespace PowerMonitor
{
    /// <summary>
    /// With one instance and multiple concurrency, service calls can run at the same time as Work,
    /// which is why _clients is locked.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class PowerServer : IPowerService
    {
        /// <summary>
        /// PowerService.OnStop clears this flag, and Work exits after its current sleep.
        /// </summary>
        internal bool IsActual = true;
        private readonly List<IPowerServiceClient> _clients = new List<IPowerServiceClient>();
        private readonly object _sync = new object();
        private Thread _thread;
        /// <summary>
        /// Not assigned in this class, so each update builds a new PowerItem.
        /// </summary>
        private PowerItem _powerItem;
        private PowerSettings _powerSettings;

        private static readonly string AppFolder = PathHelper.GetAppFolder();
        private static readonly string SettingsFileName = Path.Combine(AppFolder, "PowerSettings.xml");

        private Ippon.IpponUpsClient? _ipponClient;


        private readonly Stopwatch _stopWatch = new Stopwatch();


        public PowerServer()
        {
            if (!Directory.Exists(AppFolder))
                Directory.CreateDirectory(AppFolder);

            try
            {
                // Any failure to read or parse the file falls back to default settings.
                _powerSettings = Rennodex.Panel.Common.Primitives.Helpers.Serializer.DeserializeFromFile<PowerSettings>(SettingsFileName);
            }
            catch
            {
                _powerSettings = new PowerSettings();
            }

            _thread = PanelThreadHelper.StartThread(Work, "PowerMonitorWork");
        }

        public void Register()
        {
            lock (_sync)
            {
                try
                {
                    // Contains stops the same callback channel from being added twice.
                    var client = OperationContext.Current.GetCallbackChannel<IPowerServiceClient>();

                    if (!_clients.Contains(client))
                        _clients.Add(client);
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{7085225E-EA3A-4A92-AF24-442CDBE260C8}");
                }
            }
        }

        public PowerSettings GetSettings()
        {
            return _powerSettings;
        }

        public void SetSettings(PowerSettings powerSettings)
        {
            // The new settings are kept in memory before the save. If the save throws, clients are
            // not notified and the old UPS client stays in use.
            _powerSettings = powerSettings;

            if (!Directory.Exists(AppFolder))
                Directory.CreateDirectory(AppFolder);

            Rennodex.Panel.Common.Primitives.Helpers.Serializer.SerializeToFile(_powerSettings, SettingsFileName);
            CallbackAllClients(client =>
            {
                client.SettingsChanged();
            });

            // Clearing the client makes Work create a new one with the new device type and port on
            // its next pass, or none if the device type is Standard.
            _ipponClient?.Dispose();
            _ipponClient = null;
        }

        private void Work()
        {
            while (IsActual)
            {
                try
                {
                    if (_powerSettings.DeviceType == PowerDeviceType.Ippon && _ipponClient == null)
                    {
                        // For example, ComPort 3 gives "COM3". The constructor opens the port.
                        _ipponClient = new Ippon.IpponUpsClient($"COM{_powerSettings.ConnectionParameters.ComPort}");
                    }

                    // Windows status is used until the UPS has replied, and again whenever a poll
                    // times out.
                    var powerStatus = _ipponClient != null && _ipponClient.Data.UpsPresent ? new PowerStatusEx(_ipponClient.Data) : new PowerStatusEx(System.Windows.Forms.SystemInformation.PowerStatus);
                    EventsLogger.Info(this, string.Format("{0} - PowerLine: {1}  Charge: {2} LifePercent: {3}% FullLifeTime: {4} LifeRemaining: {5}", DateTime.Now.TimeOfDay, powerStatus.PowerLineStatus,
                        powerStatus.BatteryChargeStatus, powerStatus.BatteryLifePercent * 100, TimeSpan.FromSeconds(powerStatus.BatteryFullLifetime),
                        TimeSpan.FromSeconds(powerStatus.BatteryLifeRemaining)));
                    CallbackAllClients(c => c.UpdateStatus(powerStatus.ToPowerItem(_powerItem)));

                    // The first offline pass starts the stopwatch and later passes compare it. For
                    // example, with ShutdownTimeOut at 2, ShutDown goes out about every five
                    // seconds once more than two minutes have passed, until the line comes back.
                    if (powerStatus.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Offline)
                    {
                        if(!_stopWatch.IsRunning)
                        {
                            _stopWatch.Reset();
                            _stopWatch.Start();
                        }
                        else if (_stopWatch.Elapsed.TotalMinutes > _powerSettings.ShutdownTimeOut)
                            CallbackAllClients(c => c.ShutDown());
                    }
                    else
                    {
                        // Any status other than Offline, including Unknown, clears the timer.
                        _stopWatch.Stop();
                        _stopWatch.Reset();
                    }
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{d6cdab3e-8913-481a-a060-09689100ce37}");
                }

                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Runs under _sync, so a slow callback holds up Register. The loop walks backward so
        /// RemoveAt does not skip entries. Channels that are not Opened are dropped, and so is any
        /// client whose callback throws.
        /// </summary>
        private void CallbackAllClients(Action<IPowerServiceClient> action)
        {
            lock (_sync)
            {
                for (int i = _clients.Count - 1; i >= 0; i--)
                {
                    var client = _clients[i];

                    if (((ICommunicationObject)client).State == CommunicationState.Opened)
                    {
                        try
                        {
                            action(client);
                        }
                        catch (Exception ex)
                        {
                            EventsLogger.Error(this, ex, "{bfd1b457-7c18-42cc-9253-132eea1fbde6}");

                            if (_clients.Count > i)
                                _clients.RemoveAt(i);
                        }
                    }
                    else
                        _clients.RemoveAt(i);
                }
            }
        }
    }

    static class PowerStatusConverter
    {
        /// <summary>
        /// Reuses target when one is given, otherwise creates a new one.
        /// </summary>
        public static PowerItem ToPowerItem(this PowerStatusEx source, PowerItem target)
        {
            if (target == null)
                target = new PowerItem();

            // Casts by number. The Interfaces enums use the same values as the Windows Forms
            // PowerLineStatus and BatteryChargeStatus.
            target.Status = (Status)source.PowerLineStatus;
            target.ChargeStatus = (ChargeStatus)source.BatteryChargeStatus;
            // A fraction of 0.5 becomes 50.
            target.Percents = source.BatteryLifePercent * 100f;

            target.LifeTimeRemaining = TimeSpan.FromSeconds(source.BatteryLifeRemaining);
            target.FullLifeTime = TimeSpan.FromSeconds(source.BatteryFullLifetime);
            return target;
        }
    }
}
