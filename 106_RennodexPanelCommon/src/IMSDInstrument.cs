/*
 * Mass spectrometer instrument. Methods are exchanged as strings through GetMethod, SetMethod and
 * MethodReceived, and built scans arrive through ScanBuilded as untyped objects. Queues are run
 * and cancelled, GetQueue lists a queue's items, and QueueProgress reports MsdQueueEvent values.
 * The instrument also exposes tunes, calibrations, cathode activity and its configuration.
 */
using System;
using System.Collections.Generic;

namespace Rennodex.Panel.Common
{
    public interface IMSDInstrument : ILicenseDependentInstrument
    {
        event Action<IMSDInstrument, object /* Scan */> ScanBuilded;        
        object MsdSettings { get; }
        object DeviceMethod { get; }
        MSDType MSDType { get; }
        string GetMethod();
        void SetMethod(string uiMethod);

        event Action<IMSDInstrument, string /* uiMethod */> MethodReceived;
        
        string[] GetCalibrations();

        void StopMsd();

        void RunDiagnostics();

        KeyValuePair<string, string>[] GetQueues();
        string GetUiMode(string source);
        
        string[] GetTunes();
        TuneDummy GetTune(string tuneName);

        /// <summary>
        /// excludes is optional and null by default.
        /// </summary>
        void RunQueue(string autoTune, int[] excludes = null);

        MsdQueueEventItem[] GetQueue(string name);
        

        MsdConfigInfo GetConfig();

        void StartVacuumInterlock();
        int GetCathodeActivity();
        void SetCathodeActivity(int cathode);

        bool IsTuneRunning { get; }
        object MrmWritable { get; }
        double ScanDelay { get; }

        object MsdMode { get; }

        /// <summary>
        /// The method as the detector got it (its method packet).
        /// </summary>
        object OriginalMethod { get; }

        void CancelQueue();
        event Action<MsdQueueEvent> QueueProgress;
    }
}
