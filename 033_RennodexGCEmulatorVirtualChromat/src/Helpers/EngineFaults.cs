/*
 * Keeps a process-wide record of which devices have a failed heater or gas line, as two string
 * sets keyed by device id followed by device number. SetHeater and SetGas add or remove the key,
 * and the Is methods test for it. Each set is locked on itself for every access.
 */
using System.Collections.Generic;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    /// <summary>Заданные отказы нагревателей и газовых линий по устройствам</summary>
    public static class EngineFaults
    {
        private static readonly HashSet<string> Heaters = new HashSet<string>();

        private static readonly HashSet<string> Gases = new HashSet<string>();

        public static void SetHeater(string deviceId, int deviceNumber, bool failed)
        {
            Set(Heaters, deviceId, deviceNumber, failed);
        }

        public static void SetGas(string deviceId, int deviceNumber, bool failed)
        {
            Set(Gases, deviceId, deviceNumber, failed);
        }

        public static bool IsHeaterFailed(string deviceId, int deviceNumber)
        {
            lock (Heaters)
            {
                // The Count check skips building the key while no fault is set.
                return Heaters.Count > 0 && Heaters.Contains(deviceId + deviceNumber);
            }
        }

        public static bool IsGasFailed(string deviceId, int deviceNumber)
        {
            lock (Gases)
            {
                return Gases.Count > 0 && Gases.Contains(deviceId + deviceNumber);
            }
        }

        private static void Set(HashSet<string> set, string deviceId, int deviceNumber, bool failed)
        {
            lock (set)
            {
                // Adding a key that is already there or removing an absent one changes nothing, so
                // repeated calls are harmless.
                if (failed) set.Add(deviceId + deviceNumber);
                else set.Remove(deviceId + deviceNumber);
            }
        }
    }
}
