/*
 * Builds one MRM component channel from centroid scans. A scan counts only if its BeginTime falls
 * inside the component's retention window, and the first such scan raises Started once. The
 * method's scan mode then decides how the scan is handled. On the paths that write, each accepted
 * scan becomes one summed intensity point appended to the X/Y lists, and the whole accumulated
 * arrays are handed to the session channel writer.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using Rennodex.Panel.MSD.Model.Mode;
using Rennodex.Converter.Logger;
using System;

namespace Rennodex.Panel.Instrument.Aggregator.ChannelBuilder
{
    internal class ComponentChannel : MSDChannel
    {
        private readonly MrmComponentScan _scan;
        private readonly UiMsdMethod _method;
        private const double Epsilon = 0.1;

        public ComponentChannel(MrmComponent component, MrmComponentScan scan, UiMsdMethod method, IMSDInstrument instrument)
        {
            _scan = scan;
            _method = method;
            Component = component;
            ScanIds = new HashSet<uint>();
            Name = "CW_" + component.Name;
            SessionChannel = new MsdSessionChannel(this, instrument);
        }

        public MrmComponent Component { get; private set; }

        public MsdSessionChannel SessionChannel { get; set; }

        private bool IsStarted { get; set; }

        public event Action<ComponentChannel> Started;

        /// <summary>
        /// Returns true for any in-window scan, even when the mode or MSD type leads to no
        /// processing. Out-of-window scans return false before Started or anything else happens.
        /// </summary>
        public bool ProcessScan(CentroidScan scan)
        {
            if (!IsIn(scan))
            {
                return false;
            }

            if (!IsStarted)
            {
                IsStarted = true;
                Started?.Invoke(this);
            }

            switch (_method.CurrentScanMode)
            {
                case "mrm":
                    switch (_method.Type)
                    {
                        case MSDType.GC:
                        case MSDType.GC_TSIM:
                            ProcessChina(scan);
                            break;
                        case MSDType.GC_Q3:
                        case MSDType.GC_Q3_EI:
                            ProcessQ3(scan);
                            break;
                    }
                    break;
                case "tsim":
                    ProcessChina(scan);
                    break;
                case "standard":
                    EventsLogger.Warning(this, new Exception("ScanMode=standard при анализе компонентов"), "");
                    break;
            }

            return true;
        }

        /// <summary>
        /// Passes the scan on when its start or end mass lies within ±0.5 of MassQ2.Min. Example:
        /// with Min 100, a StartMass of 99.7 or an EndMass of 100.5 is accepted, but a scan from 99
        /// to 101 is rejected.
        /// </summary>
        private void ProcessChina(CentroidScan scan)
        {
            scan.CalcStartEndMass();

            var minMass = _scan.MassQ2.Min - 0.5;
            var maxMass = _scan.MassQ2.Min + 0.5;

            if ((minMass <= scan.StartMass && maxMass >= scan.StartMass) || ((minMass <= scan.EndMass && maxMass >= scan.EndMass)))
            {
                Write(scan);
            }
        }

        /// <summary>
        /// The first written scan creates both lists and fixes StartTime. Each scan adds the sum of
        /// its ArY (0 when empty) at BeginTime / 60. The full X and Y arrays are passed to the
        /// writer on every call, so the work grows with the number of points.
        /// </summary>
        private void Write(CentroidScan scan)
        {
            if (Y == null)
            {
                StartTime = scan.BeginTime / 60;
                Y = new List<double>();
                X = new List<double>();
                IsStarted = true;
            }

            Y.Add(scan.ArY.Length == 0 ? 0 : scan.ArY.Sum());
            X.Add(scan.BeginTime / 60);
            EndTime = scan.BeginTime / 60;

            // After the first point StartTime equals EndTime, so CorrectFreq runs only once a
            // later point has a larger time.
            if (StartTime < EndTime)
            {
                CorrectFreq();
            }

            var repo = (MsdChannelWriter)SessionChannel.ChannelWriter;

            repo.WriteY(Y.ToArray());
            repo.WriteX(X.ToArray());
        }

        private void ProcessQ3(CentroidScan scan)
        {
            ((MsdChannelInfo)SessionChannel.Info).IsQ3 = true;
        }

        /// <summary>
        /// Window bounds are in BeginTime units: retention time and half-width are scaled by 60,
        /// matching the division by 60 in Write. Example: RetentionTime 5 and WindowWidth 2 give
        /// 240 to 360, and IsIn includes both ends.
        /// </summary>
        private double MinTime
        {
            get { return (Component.RetentionTime - Component.WindowWidth / 2) * 60; }
        }

        private double MaxTime
        {
            get { return (Component.RetentionTime + Component.WindowWidth / 2) * 60; }
        }

        private bool IsIn(CentroidScan scan)
        {
            return (scan.BeginTime >= MinTime && scan.BeginTime <= MaxTime);
        }
    }
}
