/*
 * Lists root paths of removable drives that are ready, and can also read removable mount points
 * from /proc/mounts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Rennodex.Panel.Common.Helpers
{
    public static class RemovableMediaHelper
    {
        public static List<String> GetRemovableMediaPaths()
        {
            var result = new List<String>();

            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Removable && drive.IsReady)
                    result.Add(drive.RootDirectory.FullName);
            }

            // Distinct removes repeated roots.
            return result.Distinct().ToList();
        }

        private static IEnumerable<String> GetUnixRemovableMounts()
        {
            var result = new List<String>();
            var mountsFile = "/proc/mounts";

            if (!File.Exists(mountsFile))
                return result;

            // Each /proc/mounts line is space-separated with the device first and the mount point
            // second: "/dev/sdb1 /media/usb vfat ..." adds /media/usb, while "/dev/sda1 / ext4
            // ..." is skipped as a system disk.
            foreach (var line in File.ReadLines(mountsFile))
            {
                var parts = line.Split(' ');

                if (parts.Length >= 2)
                {
                    var device = parts[0];
                    var mountPoint = parts[1];

                    // фильтр: /dev/... и не системные диски
                    if (
                        !device.StartsWith("tmpfs") &&
                        !device.StartsWith("proc") &&
                        !device.StartsWith("sysfs") &&
                        !device.StartsWith("devpts") &&
                        device.StartsWith("/dev/") &&
                        !IsSystemDisk(device))
                    {
                        result.Add(mountPoint);
                    }
                }
            }

            return result;
        }

        private static Boolean IsSystemDisk(String device)
        {
            // Пример: sda, nvme0n1 (системные)
            var name = Path.GetFileName(device);
            // Only the last path segment is checked, so /dev/nvme0n1p1 gives "nvme0n1p1" and
            // counts as system, as does any sda partition.
            if (name.StartsWith("sda") || name.StartsWith("nvme"))
                return true;

            return false;
        }

    }
}
