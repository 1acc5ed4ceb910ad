/*
 * Reads and writes single scans in binary form. Each scan begins with a 10-byte header: float
 * time, ushort segment, ushort group number and short classic-mode number. Profile scans follow it
 * with samples per mass, start mass and a counted float array. Centroid scans follow it with a
 * ushort count and value/mass float pairs. The public writers also accept raw arrays, so a scan
 * can be written without a scan object; the private readers fill ScanCommon and the scan-specific
 * fields in the same order.
 */
using System;
using System.IO;
using Rennodex.A4MSD.Data.Scans;

namespace Rennodex.A4MSD.Data.StoreUtils {
    public static class MSRecordUtils {
        public static void WriteScanInfo(this BinaryWriter binWriter, float time, ushort numSegment, ushort numScanInGroup, short classicNumber) {
            binWriter.Write(time);
            binWriter.Write(numSegment);
            binWriter.Write(numScanInGroup);
            binWriter.Write(classicNumber);
        }

        static void WriteScanInfo(BinaryWriter binWriter, ScanCommon common) {
            WriteScanInfo(binWriter, common.BeginTime, common.NumSegment, common.NumScanInGroup, common.NumScanInClassicMode);
        }

        static void ReadScanInfo(BinaryReader binReader, ScanCommon common) {
            common.BeginTime = binReader.ReadSingle();
            common.NumSegment = binReader.ReadUInt16();
            common.NumScanInGroup = binReader.ReadUInt16();
            common.NumScanInClassicMode = binReader.ReadInt16();
        }

        public static void WriteProfileData(this BinaryWriter binWriter, float samplesPerMass, float startMass, float[] values) {
            binWriter.Write(samplesPerMass);
            binWriter.Write(startMass);
            // The count goes as a ushort, then one float per value.
            binWriter.WriteArray(values, binWriter.Write);
        }

        public static void WriteProfileData(BinaryWriter binWriter, ProfileScan profile) {
            WriteProfileData(binWriter, profile.SamplesPerMass, profile.StartMass, profile.ArY);
        }

        static void ReadProfileData(BinaryReader binReader, ProfileScan profileScan) {
            profileScan.SamplesPerMass = binReader.ReadSingle();
            profileScan.StartMass = binReader.ReadSingle();
            profileScan.ArY = binReader.ReadArray(binReader.ReadSingle);
        }

        public static void WriteCentroidData(this BinaryWriter binWriter, float[] values, float[] masses) {
            // Only as many pairs as the shorter array holds are written, e.g. 5 values and 4
            // masses give 4 pairs.
            var count = Math.Min(values.Length, masses.Length);
            binWriter.WriteCount(count);
            for (var i = 0; i < count; i++) {
                // Each pair is value then mass; ReadCentroidData reads ArY before ArX in the same
                // order.
                binWriter.Write(values[i]);
                binWriter.Write(masses[i]);
            }
        }

        static void ReadCentroidData(BinaryReader binReader, CentroidScan centroid) {
            centroid.Count = binReader.ReadCount();
            centroid.ArY = new float[centroid.Count];
            centroid.ArX = new float[centroid.Count];
            for (var i = 0; i < centroid.Count; i++) {
                centroid.ArY[i] = binReader.ReadSingle();
                centroid.ArX[i] = binReader.ReadSingle();
            }
        }

        public static void WriteCentroid(this BinaryWriter binWriter, CentroidScan centroid) {
            WriteScanInfo(binWriter, centroid);
            WriteCentroidData(binWriter, centroid.ArY, centroid.ArX);
        }

        public static CentroidScan ReadCentroid(this BinaryReader binReader) {
            var centroid = new CentroidScan();
            ReadScanInfo(binReader, centroid);
            ReadCentroidData(binReader, centroid);
            // Start and end mass are not stored, so they are derived from the loaded masses.
            centroid.CalcStartEndMass();
            return centroid;
        }

        public static void WriteProfile(this BinaryWriter binWriter, ProfileScan profile) {
            WriteScanInfo(binWriter, profile);
            WriteProfileData(binWriter, profile);
        }

        public static ProfileScan ReadProfile(this BinaryReader binReader) {
            var profile = new ProfileScan();
            ReadScanInfo(binReader, profile);
            ReadProfileData(binReader, profile);
            // EndMass, Count and ArX come from ArY, StartMass and SamplesPerMass, so nothing more
            // is read.
            return profile;
        }
    }
}
