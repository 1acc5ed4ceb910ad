// Stand-in for System.Windows.Forms.SystemInformation.PowerStatus (Windows Forms), the battery and
// mains state Windows reports. Here the state is read from the host's power supplies in
// /sys/class/power_supply (type Mains: online; type Battery: capacity, status); values and enum
// numbers are those of Windows Forms, with "no battery" / "unknown" where the host reports none.
using System;
using System.IO;
using System.Linq;

namespace System.Windows.Forms
{
    [Flags]
    public enum BatteryChargeStatus
    {
        High = 1,
        Low = 2,
        Critical = 4,
        Charging = 8,
        NoSystemBattery = 128,
        Unknown = 255,
    }

    public enum PowerLineStatus
    {
        Offline = 0,
        Online = 1,
        Unknown = 255,
    }

    public class PowerStatus
    {
        private const string SuppliesFolder = "/sys/class/power_supply";

        internal PowerStatus()
        {
            var supplies = Directory.Exists(SuppliesFolder) ? Directory.GetDirectories(SuppliesFolder) : new string[0];
            var mains = supplies.Where(s => Read(s, "type") == "Mains").ToArray();
            var battery = supplies.FirstOrDefault(s => Read(s, "type") == "Battery" && Read(s, "present") != "0");

            PowerLineStatus = mains.Length == 0 ? PowerLineStatus.Unknown
                : mains.Any(s => Read(s, "online") == "1") ? PowerLineStatus.Online : PowerLineStatus.Offline;

            if (battery == null || !int.TryParse(Read(battery, "capacity"), out var capacity))
            {
                BatteryChargeStatus = BatteryChargeStatus.NoSystemBattery;
                // Windows gives 255 (unknown) when there is no battery.
                BatteryLifePercent = 255 / 100f;
                return;
            }

            BatteryLifePercent = capacity / 100f;
            BatteryChargeStatus = capacity > 66 ? BatteryChargeStatus.High
                : capacity < 5 ? BatteryChargeStatus.Critical | BatteryChargeStatus.Low
                : capacity < 33 ? BatteryChargeStatus.Low : 0;
            if (Read(battery, "status") == "Charging")
            {
                BatteryChargeStatus |= BatteryChargeStatus.Charging;
            }

            if (mains.Length == 0 && Read(battery, "status") == "Discharging")
            {
                PowerLineStatus = PowerLineStatus.Offline;
            }
        }

        public BatteryChargeStatus BatteryChargeStatus { get; }

        public PowerLineStatus PowerLineStatus { get; }

        /// <summary>
        /// Charge as a fraction, 0 to 1.
        /// </summary>
        public float BatteryLifePercent { get; }

        private static string Read(string supply, string name)
        {
            try
            {
                var file = Path.Combine(supply, name);
                return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public static class SystemInformation
    {
        /// <summary>
        /// The current state, read anew on each call.
        /// </summary>
        public static PowerStatus PowerStatus => new PowerStatus();
    }
}
