/*
 * Reads USB UPS battery state through the Linux hiddev interface, using libc open, ioctl and
 * close. OpenUps walks the candidate device files and keeps the first one that exposes a
 * remaining-capacity usage. TryOpen resolves up to four usages on that device, plus the distinct
 * reports that carry them. Read asks the kernel to refresh those reports, reads each resolved
 * usage value, and writes a percentage and power flags into a UPS object. The reader owns one file
 * descriptor, which Dispose closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Rennodex.Panel.Common;

namespace Rennodex.Panel3.Helpers
{
    /// <summary>
    /// Чтение ИБП через драйвер hiddev.
    /// Кроме заданного файла перебираются устройства /dev/usb/hiddev*.
    /// </summary>
    internal sealed class HidUpsReader : IDisposable
    {
        private const string HidDevDirectory = "/dev/usb";

        // HID usage codes
        private const uint RemainingCapacityUsage = 0x00850066;
        private const uint FullChargeCapacityUsage = 0x00850067;
        private const uint AcPresentUsage = 0x008500D0;
        private const uint DischargingUsage = 0x00850045;

        private const uint ReportTypeInput = 1;
        private const uint ReportTypeFeature = 3;

        /// <summary>
        /// Passed as the report id in FindUsage. hiddev then searches every report of the given
        /// type for the usage code and fills in the report id, field index and usage index where it
        /// found it.
        /// </summary>
        private const uint ReportIdUnknown = 0xFFFFFFFF;

        // _IOWR('H', 0x0B, struct hiddev_usage_ref)
        private const uint HIDIOCGUSAGE = 0xC018480B;
        // _IOW('H', 0x07, struct hiddev_report_info)
        private const uint HIDIOCGREPORT = 0x400C4807;

        private const int O_RDONLY = 0;
        /// <summary>
        /// errno value for a device that has gone away. Read uses it to tell an unplugged UPS apart
        /// from other report errors.
        /// </summary>
        private const int ENODEV = 19;

        private int _fd;
        /// <summary>
        /// Usage references as filled by the kernel, reused for later value reads. Each is null
        /// when the device lacks that usage; only _remaining is required.
        /// </summary>
        private HiddevUsageRef? _remaining;
        private HiddevUsageRef? _full;
        private HiddevUsageRef? _acPresent;
        private HiddevUsageRef? _discharging;
        /// <summary>
        /// One entry per distinct report type and id pair among the resolved usages, so each report
        /// is requested once per Read.
        /// </summary>
        private HiddevReportInfo[] _reports = Array.Empty<HiddevReportInfo>();

        /// <summary>
        /// Сырые значения из последнего успешного чтения
        /// </summary>
        public string RawValues { get; private set; } = string.Empty;

        private HidUpsReader(string fileName, int fd)
        {
            FileName = fileName;
            _fd = fd;
        }

        public string FileName { get; }

        public string Description =>
            $"заряд {Describe(_remaining)}, полный заряд {Describe(_full)}, сеть {Describe(_acPresent)}, разряд {Describe(_discharging)}";

        /// <summary>
        /// Открыть первое hiddev-устройство, в котором есть usage заряда.
        /// </summary>
        public static HidUpsReader OpenUps(string fileName, out string message)
        {
            var errors = new List<string>();

            foreach (var candidate in Candidates(fileName))
            {
                var reader = TryOpen(candidate, out var error);
                if (reader != null)
                {
                    message = $"ИБП {candidate}: {reader.Description}";
                    return reader;
                }

                errors.Add($"{candidate} - {error}");
            }

            // Separates the case of no device files at all from devices that were found but all
            // failed. In the second case each failure is listed as "path - reason", joined with ";
            // ".
            message = errors.Count == 0
                ? $"ИБП не найден: нет {fileName} и {HidDevDirectory}/hiddev*"
                : "ИБП не найден: " + string.Join("; ", errors);

            return null;
        }

        private static IEnumerable<string> Candidates(string fileName)
        {
            // The given file comes first when it exists, followed by the hiddev files in ordinal
            // order. The given path is skipped in that list so it is not tried twice. A missing or
            // unreadable /dev/usb adds no candidates.
            if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
                yield return fileName;

            string[] names;
            try
            {
                names = Directory.Exists(HidDevDirectory) ? Directory.GetFiles(HidDevDirectory, "hiddev*") : Array.Empty<string>();
            }
            catch
            {
                names = Array.Empty<string>();
            }

            foreach (var name in names.OrderBy(f => f, StringComparer.Ordinal))
            {
                if (name != fileName)
                    yield return name;
            }
        }

        private static HidUpsReader TryOpen(string fileName, out string error)
        {
            int fd = open(fileName, O_RDONLY);
            if (fd < 0)
            {
                error = $"open: errno {Marshal.GetLastPInvokeError()}";
                return null;
            }

            var reader = new HidUpsReader(fileName, fd);

            reader._remaining = reader.FindUsage(RemainingCapacityUsage);
            // Only the remaining-capacity usage is required. A device without it is closed and
            // reported, and OpenUps moves on to the next candidate.
            if (reader._remaining == null)
            {
                error = $"нет usage заряда 0x{RemainingCapacityUsage:X8}, не ИБП";
                reader.Dispose();
                return null;
            }

            // The other three usages are optional and stay null when absent. Read then treats them
            // as not reported.
            reader._full = reader.FindUsage(FullChargeCapacityUsage);
            reader._acPresent = reader.FindUsage(AcPresentUsage);
            reader._discharging = reader.FindUsage(DischargingUsage);

            // Usages that share a report collapse into one entry. For example, remaining and full
            // capacity in the same feature report produce a single HIDIOCGREPORT per Read.
            reader._reports = new[] { reader._remaining, reader._full, reader._acPresent, reader._discharging }
                .Where(u => u != null)
                .Select(u => (u.Value.ReportType, u.Value.ReportId))
                .Distinct()
                .Select(r => new HiddevReportInfo { ReportType = r.ReportType, ReportId = r.ReportId })
                .ToArray();

            error = null;
            return reader;
        }

        private HiddevUsageRef? FindUsage(uint usageCode)
        {
            // Feature reports are tried before input reports. The first successful HIDIOCGUSAGE
            // returns the struct as the kernel filled it.
            foreach (var reportType in new[] { ReportTypeFeature, ReportTypeInput })
            {
                var data = new HiddevUsageRef
                {
                    ReportType = reportType,
                    ReportId = ReportIdUnknown,
                    UsageCode = usageCode
                };

                if (ioctl(_fd, HIDIOCGUSAGE, ref data) >= 0)
                    return data;
            }

            return null;
        }

        /// <summary>
        /// Запросить отчёты, затем вычитать значения через hiddev.
        /// </summary>
        public bool Read(UPS ups, out string error)
        {
            foreach (var report in _reports)
            {
                var info = report;
                // Refresh failures other than ENODEV are ignored, and the usage reads below still
                // run.
                if (ioctl(_fd, HIDIOCGREPORT, ref info) < 0 && Marshal.GetLastPInvokeError() == ENODEV)
                {
                    error = "HIDIOCGREPORT: устройство отключено";
                    return false;
                }
            }

            // Stops at the first failed read, leaving ups untouched and error set by that read. An
            // absent usage passes with a null value.
            if (!TryGet(_remaining, out var remaining, out error) ||
                !TryGet(_full, out var full, out error) ||
                !TryGet(_acPresent, out var acPresent, out error) ||
                !TryGet(_discharging, out var discharging, out error))
            {
                return false;
            }

            // remaining is never null here, because TryOpen rejects devices without it. Example:
            // remaining 45 and full 90 give 50. With no full-charge usage, or a zero value,
            // remaining is taken directly as a percentage; either way the result is clamped to
            // 0–100.
            int percent = full > 0 ? remaining.Value * 100 / full.Value : remaining.Value;

            ups.Percentage = Math.Max(0, Math.Min(100, percent));
            // AC presence decides when that usage exists. Otherwise power counts as on unless the
            // discharging usage reads non-zero.
            ups.IsPowerOn = acPresent != null ? acPresent.Value != 0 : discharging == null || discharging.Value == 0;
            ups.IsBatteryPresent = true;

            RawValues = $"заряд={remaining}, полный={Text(full)}, сеть={Text(acPresent)}, разряд={Text(discharging)}";
            return true;
        }

        private bool TryGet(HiddevUsageRef? usage, out int? value, out string error)
        {
            value = null;
            error = null;

            if (usage == null)
                return true;

            var data = usage.Value;
            if (ioctl(_fd, HIDIOCGUSAGE, ref data) < 0)
            {
                error = $"HIDIOCGUSAGE 0x{data.UsageCode:X8}: errno {Marshal.GetLastPInvokeError()}";
                return false;
            }

            value = data.Value;
            return true;
        }

        private static string Describe(HiddevUsageRef? usage)
        {
            if (usage == null)
                return "нет";

            string type = usage.Value.ReportType == ReportTypeFeature ? "feature" : "input";
            return $"{type} {usage.Value.ReportId}";
        }

        private static string Text(int? value)
        {
            return value?.ToString() ?? "нет";
        }

        public void Dispose()
        {
            // Makes Dispose repeatable: the descriptor is closed once and then marked -1.
            if (_fd < 0)
                return;

            close(_fd);
            _fd = -1;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int ioctl(int fd, nuint request, ref HiddevUsageRef data);

        [DllImport("libc", SetLastError = true)]
        private static extern int ioctl(int fd, nuint request, ref HiddevReportInfo data);

        /// <summary>
        /// Field order and sizes must match the kernel struct. Three 4-byte fields give the 12
        /// bytes (0x0C) encoded in HIDIOCGREPORT.
        /// </summary>
        private struct HiddevReportInfo
        {
            public uint ReportType;
            public uint ReportId;
            public uint NumFields;
        }

        /// <summary>
        /// Six 4-byte fields give the 24 bytes (0x18) encoded in HIDIOCGUSAGE. Value holds the
        /// usage value after a successful call.
        /// </summary>
        private struct HiddevUsageRef
        {
            public uint ReportType;
            public uint ReportId;
            public uint FieldIndex;
            public uint UsageIndex;
            public uint UsageCode;
            public int Value;
        }
    }
}
