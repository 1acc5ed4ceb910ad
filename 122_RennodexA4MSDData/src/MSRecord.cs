/*
 * Writes a recording's scans to a stream. BeginSave writes the header and installs the binary
 * writer; it must come before any append, because the appends write through BinWriter. Each append
 * checks that the scan kind matches the method (centroid or profile), gets the classic-mode number
 * from CheckData, and writes scan info and data before FinishScan.
 */
using System.IO;
using System.Linq;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Data
{
    public class MSRecord : MSRecordBase, IMSRecord
    {
        public MSRecord(A4MSDSettings settings, DeviceMethod deviceMethod) 
            : base(settings, deviceMethod)
        {
        }

        #region IMSRecord

        public void WorkWithOldScans()
        {
            // Loops over a copied array, so changing values does not disturb the enumeration. Each
            // stored number is replaced by its absolute value.
            foreach (var pair in _dicNumScanInClassicMode.ToArray())
            {
                _dicNumScanInClassicMode[pair.Key] = System.Math.Abs(pair.Value);
            }
        }

        public void BeginSave(Stream stream)
        {
            WriteHeaderTo(stream);

            SetBinWriter(stream.GetWriter());
        }

        public void AppendCentroidScan(float time, ushort numSegment, ushort numScanInGroup, float[] values,
            float[] masses)
        {
            // A centroid scan on a profile method throws.
            if (!IsCentroid)
            {
                throw WrongTypeRegistartion();
            }

            var numScanInClassicMode = CheckData(time, numSegment, numScanInGroup);
            BinWriter.WriteScanInfo(time, numSegment, numScanInGroup, numScanInClassicMode);
            BinWriter.WriteCentroidData(values, masses);
            FinishScan();
        }

        public void AppendProfileScan(float time, float samplesPerMass, float startMass, ushort numSegment,
            ushort numScanInGroup, float[] values)
        {
            // A profile scan on a centroid method throws.
            if (IsCentroid)
            {
                throw WrongTypeRegistartion();
            }

            var numScanInClassicMode = CheckData(time, numSegment, numScanInGroup);
            BinWriter.WriteScanInfo(time, numSegment, numScanInGroup, numScanInClassicMode);
            BinWriter.WriteProfileData(samplesPerMass, startMass, values);
            FinishScan();
        }

        #endregion
    }
}
