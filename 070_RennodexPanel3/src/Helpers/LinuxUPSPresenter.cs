/*
 * Polls a UPS once a second on a dedicated worker thread and copies its battery presence, mains
 * state and charge percentage into the shared UPS object. The device kind comes from the power
 * settings: HID devices go through a reader opened from a file name, and the other kinds go
 * through a client created on demand for the configured COM port. A settings change only raises a
 * flag, and the worker releases the open devices on its next pass so they are reopened with the
 * new parameters. A one-shot watchdog timer is re-armed after every pass, and if it ever fires it
 * calls StartWorking again.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.PowerTools.Model;
using Rennodex.PowerTools.UpsClients;
using System;
using System.Threading;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel3.Helpers
{
    public class LinuxUPSPresenter : IUPSDataPresenter
    {
        public UPS UPS { get; private set; } = new UPS();
        private readonly PowerSettings _settings;
        private Thread _workThread;
        /// <summary>
        /// One-shot watchdog whose due time each loop pass pushes 30 s ahead, so it fires only if a
        /// pass stalls that long.
        /// </summary>
        private readonly Timer _watchDog;

        private int _counter = 0;
        private HidUpsReader _hidUps;
        private string _hidMessage;
        private IUpsClient _upsClient;
        /// <summary>
        /// Volatile because the settings event sets it on another thread while the worker thread
        /// reads and clears it.
        /// </summary>
        private volatile bool _settingsChanged;
        private const int WatchDogInterval = 30000;

        public LinuxUPSPresenter(PowerSettings settings)
        {
            _settings = settings;
            _settings.Changed += SettingsChanged;
            _watchDog = PanelThreadHelper.CreateTimer(StartWorking);
            StartWorking();
        }

        private void SettingsChanged(PowerSettings obj)
        {
            _settingsChanged = true;
        }
        
        private void ReleaseDevices()
        {
            CloseHidUps();

            if (_upsClient != null)
            {
                _upsClient.Dispose();
                _upsClient = null;
            }
        }

        private void StartWorking()
        {
            // A non-null thread means the watchdog fired after the first start: the old thread is
            // interrupted and the process exits with code 1, so the new thread below starts only
            // on the first call or if that step throws.
            if (_workThread != null)
            {
                try
                {
                    EventsLogger.Info(this, $"Прерываем поток {_workThread.Name}");
                    _workThread.Interrupt();
                    Environment.Exit(1);
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{9535AE8B-3786-4FFB-BAFA-F33E8CCAA961}");
                }
            }
            _workThread = PanelThreadHelper.StartThread(Work1, nameof(LinuxUPSPresenter));
        }
        
        private void Work1()
        {
            EventsLogger.Info(this, $"Ups поток запущен {_workThread.Name}");
            // Arms the watchdog before the first pass, so a hang in the very first read is also
            // caught.
            _watchDog.Change(WatchDogInterval, 0);

            while (true)
            {
                try
                {
                    // Releasing on the worker thread means only the thread that uses the devices
                    // disposes them; without it the `??` below would keep the old client, with its
                    // old port or device kind.
                    if (_settingsChanged)
                    {
                        _settingsChanged = false;
                        ReleaseDevices();
                    }
                    switch (_settings.DeviceType)
                    {
                        case PowerDeviceType.Hid:
                            ReadHidUps();
                            break;
                        case PowerDeviceType.Ippon:
                            _upsClient = _upsClient ?? new IpponUpsClient(_settings.ConnectionParameters.ComPortName);
                            ToUPS(_upsClient, UPS);
                            break;
                        case PowerDeviceType.Ermak:
                            _upsClient = _upsClient ?? new ErmakUpsClient(_settings.ConnectionParameters.ComPortName);
                            ToUPS(_upsClient, UPS);
                            break;
                        case PowerDeviceType.Rucelf:
                            _upsClient = _upsClient ?? new RucelfUpsClient(_settings.ConnectionParameters.ComPortName);
                            ToUPS(_upsClient, UPS);
                            break;
                        default:
                            // An unknown device type throws, and the catch then reports the
                            // no-battery state on every pass.
                            throw new ArgumentOutOfRangeException();
                    }

                    // The counter wraps at 1,000,000, and the alive line is logged on every tenth
                    // pass, about every 10 s given the one-second sleep; for example, when the
                    // counter goes from 9 to 10.
                    _counter = (_counter + 1) % 1000000;
                    if (_counter % 10 == 0)
                    {
                        var extraState = _hidUps != null ? $" ({_hidUps.RawValues})" : string.Empty;
                        if (UPS.IsBatteryPresent)
                            EventsLogger.Info(this, $"Ups is alive {_counter} {UPS.Percentage}% Power={UPS.IsPowerOn}{extraState}");
                        else
                            EventsLogger.Info(this, $"Ups is alive {_counter} No Battery");
                    }

                }
                catch (Exception ex)
                {
                    // Drops the HID reader so it is reopened on the next pass, then reports the
                    // no-battery state.
                    CloseHidUps();
                    SetNoUps();
                    EventsLogger.Error(this, ex, "{00679D50-44DB-4B37-8796-5806B19ABDA7}");
                }
                // Re-armed even after an exception, so only a pass that hangs lets the watchdog
                // fire.
                _watchDog.Change(WatchDogInterval, 0);
                Thread.Sleep(1000);
            }
        }

        private void ReadHidUps()
        {
            string reason;

            // The reader is opened lazily, and its error text is logged only when it differs from
            // the last message.
            if (_hidUps == null)
            {
                string error;
                _hidUps = HidUpsReader.OpenUps(_settings.UpsFileName, out error);
                LogHidState(error);
            }

            if (_hidUps == null)
            {
                SetNoUps();
                return;
            }

            // A failed read closes the reader so that the next pass tries to open the device file
            // again.
            if (!_hidUps.Read(UPS, out reason))
            {
                LogHidState($"ИБП {_hidUps.FileName}: {reason}");
                CloseHidUps();
                SetNoUps();
            }
        }

        private void LogHidState(string message)
        {
            // Skips repeats, so each state is logged once until it changes; a null error after a
            // null last message logs nothing.
            if (message == _hidMessage)
                return;

            _hidMessage = message;
            EventsLogger.Info(this, message);
        }

        private void CloseHidUps()
        {
            if (_hidUps == null)
                return;

            // Disposal errors are swallowed, and the field is cleared anyway so a reopen is
            // attempted.
            try
            {
                _hidUps.Dispose();
            }
            catch
            {
            }
            _hidUps = null;
        }

        private void SetNoUps()
        {
            // если ИБП не смог ответить, то считаем что подключен без батареи
            // до лучших времен, пока не будет аномалий на местах, что бы стартанули
            UPS.IsBatteryPresent = false;
            UPS.IsPowerOn = true;
            UPS.Percentage = 0;
        }

        private static void ToUPS(IUpsClient client, UPS ups)
        {
            ups.IsBatteryPresent = client.Data.UpsPresent;
            ups.IsPowerOn = client.Data.AC;
            // The fraction is scaled to a percent and truncated: for example, 0.756 becomes 75.
            ups.Percentage = (int) (client.Data.Percentage * 100d);
        }
    }

}
