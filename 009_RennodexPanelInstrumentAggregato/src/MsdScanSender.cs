/*
 * Uploads the stored MSD data of one chromatogram through the database client. SendData sends the
 * metadata once and records the sent flag back into meta.data. SendScans pushes scans, then sims,
 * in chunks of 5, and keeps a per-channel count of items the server holds so that each call sends
 * only the rest. Both return false without sending while the chromatogram callback gives a
 * negative number. Requests block on .Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Analytic4.DBClient;
using Analytic4.Model;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Instrument.Aggregator
{
    class MsdScanSender : IDisposable
    {
        public const string ScansChannelName = "scan";
        public const string SimsChannelName = "sim";
        private readonly DBClientWrapper _client;
        private readonly string _project;
        private readonly Func<int> _chromatogram;
        private readonly MsdScanFileWriter41 _writer;
        private readonly A4MSDataV41 _data;
        private int _scanPosition;
        private int _simPosition;
        /// <summary>
        /// Count of items the server holds for each channel; it is both the skip count into the
        /// read array and the start offset sent with each chunk.
        /// </summary>
        private int _writedScansCount;
        private int _writedSimsCount;

        public MsdScanSender(DBClientWrapper client, MsdScanFileWriter41 writer, string project, Func<int> chromatogram)
        {
            _client = client;
            _project = project;
            _chromatogram = chromatogram;
            _writer = writer;
            _data = _writer.ReadScanData();
        }

        #region Utils

        private struct Wrapper<TValue>
        {
            public Wrapper(int index, TValue value)
            {
                this.Index = index;
                this.Value = value;
            }

            public int Index { get; private set; }
            public TValue Value { get; private set; }
        }

        /// <summary>
        /// Groups by index divided by chunkSize. Example: 12 items with size 5 give chunks of 5, 5
        /// and 2; an empty array gives an empty list.
        /// </summary>
        public static List<T[]> SplitArray<T>(T[] sourceArray, int chunkSize = 10)
        {
            return sourceArray
                .Select((x, i) => new Wrapper<T>(i, x))              // Pair the item with its index  
                .GroupBy(x => x.Index / chunkSize)                   // Group the items by their integer division value  
                .Select(x => x.Select(v => v.Value).ToArray())       // Select the values back out  
                .ToList();
        }
        #endregion

        public bool SendScans()
        {
            if (_chromatogram() < 0)
                return false;
            var scanPosition = _scanPosition;
            var simPosition = _simPosition;
            var scans = _writer.ReadScan(ref scanPosition);

            var scansTotal = scans.Length;
            scans = scans.Skip(_writedScansCount).ToArray();

            foreach (var chunk in SplitArray(scans, 5))
            {
                // The chromatogram callback is queried again for every chunk.
                var r = _client.appendMSDV41Scans(_project,
                    _chromatogram(),
                    ScansChannelName,
                    chunk,
                    _writedScansCount).Result;

                if (r.HasException)
                {
                    string skipped;
                    if (!r.ResponceHeaders.TryGetValue("skp", out skipped))
                        return false;
           
                    // On failure, the skp header gives the count the server already holds, and the
                    // next call resumes from it. Example: 7 of 10 sent, then skp=10 counts all 10
                    // and moves on to the sims.
                    _writedScansCount = int.Parse(skipped);
                    // The comparison is with the total, because the server count includes scans
                    // skipped in this pass.
                    if (_writedScansCount == scansTotal)
                        break;
                    return false;
                }

                // Advanced only after the server accepts the chunk, so a failed call leaves the
                // count at the last confirmed position.
                _writedScansCount += chunk.Length;
            }

            var sims = _writer.ReadSim(ref simPosition);
            var simsTotal = sims.Length;
            sims = sims.Skip(_writedSimsCount).ToArray();

            foreach (var chunk in SplitArray(sims, 5))
            {
                var r = _client.appendMSDV41Scans(_project,
                    _chromatogram(),
                    SimsChannelName,
                    chunk,
                    _writedSimsCount).Result;

                if (r.HasException)
                {
                    string skipped;
                    if (!r.ResponceHeaders.TryGetValue("skp", out skipped))
                        return false;

                    // Same skp recovery as for scans, except that reaching the total ends the call
                    // with success.
                    _writedSimsCount = int.Parse(skipped);
                    if (_writedSimsCount == simsTotal)
                        return true;
                    return false;
                }

                _writedSimsCount += chunk.Length;
            }

            // True when every remaining scan and sim chunk was accepted, including the case where
            // nothing was left to send.
            return true;
        }

        public bool SendData()
        {
            if (_chromatogram() < 0)
                return false;

            var data = _writer.ReadScanData();

            // Metadata already marked as sent is not sent again.
            if (data.sended)
                return true;

            var r = _client.createMsd41Data(_project,
                _chromatogram(),
                data).Result;

            // Сбой отправки данных
            if (r.HasException)
            {
                EventsLogger.Error(this, r.WebException, "{397F1C73-DBB7-4FFE-AB9E-6D04F719139D}");
                string skipped;
                // A failed request counts as success only when the response carries the
                // msd41exists header; any other failure returns false and leaves the flag unset.
                if (!r.ResponceHeaders.TryGetValue("msd41exists", out skipped))
                    return false;
            }

            // The flag is set on the writer's cached object and saved; saving clears that cache,
            // so the next read loads the stored file.
            data.sended = true;
            _writer.WriteMsScanData(data);
            return true;
        }

        public void Dispose()
        {
        }
    }
}
