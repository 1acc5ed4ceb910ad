using System;
using System.IO;
using System.Linq;

namespace Rennodex.Panel3.Helpers
{
    /// <summary>
    /// Load of the whole machine for the server state: CPU use in percent since the previous
    /// Update and memory in MB, read from /proc on Linux. Elsewhere only the memory total the
    /// runtime reports is known.
    /// </summary>
    public static class SystemLoad
    {
        private static long _lastIdle;
        private static long _lastTotal;

        public static double Cpu { get; private set; }
        public static double MemoryTotal { get; private set; }
        public static double MemoryUsed { get; private set; }

        public static void Update()
        {
            try
            {
                if (File.Exists("/proc/stat"))
                {
                    // First line: "cpu user nice system idle iowait irq softirq steal ..."
                    var values = File.ReadLines("/proc/stat").First()
                        .Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
                    var idle = values[3] + (values.Length > 4 ? values[4] : 0);
                    var total = values.Sum();
                    var deltaTotal = total - _lastTotal;
                    if (_lastTotal != 0 && deltaTotal > 0)
                        Cpu = 100d * (deltaTotal - (idle - _lastIdle)) / deltaTotal;
                    _lastIdle = idle;
                    _lastTotal = total;
                }

                if (File.Exists("/proc/meminfo"))
                {
                    var lines = File.ReadAllLines("/proc/meminfo");
                    double Kb(string name) => double.Parse(lines.First(l => l.StartsWith(name + ":"))
                        .Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);
                    MemoryTotal = Kb("MemTotal") / 1024d;
                    MemoryUsed = (Kb("MemTotal") - Kb("MemAvailable")) / 1024d;
                }
                else
                {
                    MemoryTotal = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1024d / 1024d;
                }
            }
            catch
            {
                // An unreadable or unexpected /proc leaves the previous figures.
            }
        }
    }
}
