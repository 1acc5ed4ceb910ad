/*
 * Describes a source of recorded scans. Callers can look up one scan by time, by index, or by time
 * among given scan ids, get a MidScan spanning a time range, and enumerate all scans or those in a
 * time window. It also exposes the settings, device method and device scans behind the recording.
 */
using System.Collections.Generic;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Data.Scans;

namespace Rennodex.A4MSD.Data {
    public interface IMSData {
        bool OldVersion { get; }
        uint TotalRealCount { get; }
        string Provider { get; }
        IScan GetScanByTime(float time);
        IScan GetScanByIndex(int index);
        IScan GetScanByTime(float time, IList<uint> scanIds);
        MidScan GetMidScan(float startTime, float endTime);
        IEnumerable<IScan> EnumerateAllScans();
        IEnumerable<IScan> EnumerateScansByTime(float startTime, float endTime);
        A4MSDSettings Settings { get; }
        DeviceMethod DeviceMethod { get; }
        DeviceScan[] DeviceScans { get; }
    }
}
