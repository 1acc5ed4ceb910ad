// Stand-in for System.Windows.Forms.SystemInformation.PowerStatus (Windows Forms), the battery and
// mains state Windows reports. Here the state is read from the host's power supplies in
// /sys/class/power_supply (type Mains: online; type Battery: capacity, status, energy or charge and
// the rate of discharge); values and enum numbers are those of Windows Forms, with "no battery" /
// "unknown" (-1 for the lifetimes) where the host reports none.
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

            BatteryFullLifetime = -1;
            BatteryLifeRemaining = -1;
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

            // Windows tells the lifetimes only while the battery runs the machine: stored energy
            // (or charge) over the present rate of discharge.
            if (Read(battery, "status") == "Discharging")
            {
                var prefix = File.Exists(Path.Combine(battery, "energy_now")) ? "energy" : "charge";
                var rate = Number(battery, prefix == "energy" ? "power_now" : "current_now");
                if (rate > 0)
                {
                    BatteryLifeRemaining = Seconds(Number(battery, prefix + "_now"), rate);
                    BatteryFullLifetime = Seconds(Number(battery, prefix + "_full"), rate);
                }
            }
        }

        public BatteryChargeStatus BatteryChargeStatus { get; }

        public PowerLineStatus PowerLineStatus { get; }

        /// <summary>
        /// Charge as a fraction, 0 to 1.
        /// </summary>
        public float BatteryLifePercent { get; }

        /// <summary>
        /// Seconds a full battery lasts at the present use; -1 when unknown.
        /// </summary>
        public int BatteryFullLifetime { get; }

        /// <summary>
        /// Seconds the battery lasts from now at the present use; -1 when unknown.
        /// </summary>
        public int BatteryLifeRemaining { get; }

        private static long Number(string supply, string name)
        {
            return long.TryParse(Read(supply, name), out var value) ? value : -1;
        }

        private static int Seconds(long stored, long rate)
        {
            return stored < 0 ? -1 : (int)(stored * 3600 / rate);
        }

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
