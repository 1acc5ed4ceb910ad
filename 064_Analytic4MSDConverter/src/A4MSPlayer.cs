/*
 * Replays the scans of a loaded data file in time order, raising an event for each scan whose
 * begin time the playback clock has passed. One enumerator over all scans is kept between
 * SetCurrentTime calls, so times should only increase; ResetTime restarts from the first scan.
 * Centroid scans go to OnCentroidScan; any other scan is passed to OnProfileScan through an `as`
 * cast, which gives null if it is not a ProfileScan.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Rennodex.A4MSD.Data;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;

namespace Analytic4.MSD.Converter
{
    public class A4MSPlayer
    {
        private IMSData _msData;
        private IEnumerator<IScan> _scans;

        private bool _isFinish;

        public A4MSPlayer(string fileName)
        {
            _msData = MSDataUtils.LoadFromFile(fileName, null);
            _scans = _msData.EnumerateAllScans().GetEnumerator();
        }

        public DeviceMethod DeviceMethod
        {
            get => _msData.DeviceMethod;
        }

        public A4MSDSettings Settings
        {
            get => _msData.Settings;
        }

        public void ResetTime()
        {
            _scans = _msData.EnumerateAllScans().GetEnumerator();
            _isFinish = false;
        }

        private bool NextScan()
        {
            // Once the enumerator is exhausted, _isFinish stays true and SetCurrentTime does
            // nothing until ResetTime.
            _isFinish = !_scans.MoveNext();
            return !_isFinish;
        }

        public void SetCurrentTime(double time)
        {
            if (_isFinish)
                return;
            // When no scan is current yet, this advances once; an empty sequence ends playback
            // here.
            if (_scans.Current == null && !NextScan())
                return;
            // A strict less-than: with scans at 0.5, 1.0 and 1.5 and time 1.2, the first two are
            // raised and the 1.5 scan stays current for a later call; a scan exactly at the given
            // time waits for a larger time.
            while (_scans.Current.BeginTime < time)
            {
                RaiseEvent(_scans.Current);
                if (!NextScan())
                    return;
            }
        }

        private void RaiseEvent(IScan scan)
        {
            var centroid = scan as CentroidScan;
            if (centroid == null)
                CallOnProfileScan(scan as ProfileScan);
            else
                CallOnCentroidScan(centroid);
        }

        public event Action<CentroidScan> OnCentroidScan;
        public event Action<ProfileScan> OnProfileScan;


        private void CallOnCentroidScan(CentroidScan scan)
        {
            OnCentroidScan?.Invoke(scan);
        }
        private void CallOnProfileScan(ProfileScan scan)
        {
            OnProfileScan?.Invoke(scan);
        }
    }
}
