/*
 * Turns a Method into the binary method frame and reads that frame back. BinaryWriter and
 * BinaryReader use the same field order: a header, then a ushort-counted list of segments, each
 * with a ushort-counted list of scans. Compose writes each scan's start mass and duration from
 * ScanCorrection and a sample count. Parse returns those counts in a separate array. Scan copies a
 * method's settings and sets every scan's duration from one rate.
 */
using System;
using System.IO;

namespace Rennodex.Msd.Communication.Scanning
{
    /// <summary>
    /// The method frame: analysis time, mode, temperatures and calibration gas, then each segment (begin, repeats,
    /// cathode) with its scans (effective start mass, end mass, duration, SIM, polarity).
    /// </summary>
    public static class MethodFrameComposer
    {
        /// <summary>
        /// Seconds between two scans, to settle the RF.
        /// </summary>
        public static double GetScanPause(IMethodMode mode)
        {
            // Fast SIM pauses 2 ms between scans, everything else 5 ms.
            return mode.IsFastSim ? 0.002 : 0.005;
        }

        public static byte[] Compose(Method method)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // Times go as whole milliseconds in a uint; fractions are cut off.
                writer.Write((uint)method.AnalyseTime.TotalMilliseconds);
                writer.Write(method.IsFastSim);
                writer.Write(method.IsElectrometer);
                // Temperatures go as raw doubles, so NaN ("not set") survives the round trip.
                writer.Write(method.IonSourceTemperature);
                writer.Write(method.TransitionLineTemperature);
                writer.Write((byte)method.CalibrationGas);
                // Parse reads this count first, so segments must follow it directly.
                writer.Write((ushort)method.Segments.Count);
                foreach (var segment in method.Segments)
                {
                    writer.Write((uint)segment.BeginTime.TotalMilliseconds);
                    writer.Write(segment.NumRepeats);
                    writer.Write(segment.IsCatodeOn);
                    writer.Write((ushort)segment.Scans.Count);
                    foreach (var scan in segment.Scans)
                    {
                        // The start mass and duration written come from ScanCorrection, not from
                        // the scan's own values.
                        var correction = new ScanCorrection(scan, method);
                        writer.Write(correction.MinMass);
                        // The end mass is written uncorrected.
                        writer.Write(scan.MaxMass);
                        writer.Write(correction.Duration);
                        // In electrometer mode the count is ScanCorrection's own. Otherwise it is
                        // the corrected span times samples per mass, rounded. Example: masses
                        // 10–20 give 100 for a normal scan and 200 for slow SIM.
                        writer.Write((uint)(method.IsElectrometer ? correction.Count : Math.Round((scan.MaxMass - correction.MinMass) * scan.GetSamplesPerMass(method))));
                        writer.Write(scan.IsSim);
                        writer.Write(scan.IsNegativeIons);
                    }
                }
                // Flushed so that every byte is in the stream before ToArray.
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The method of a frame, as the detector reads it: each scan's MinMass is the effective start mass and
        /// its Duration the corrected one.
        /// </summary>
        public static Method Parse(byte[] bytes, out uint[] counts)
        {
            // Reads fields in exactly Compose's order. Fields the frame lacks (tune, TuneKey, lens
            // voltages, chemical ionization) stay at their defaults.
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                var method = new Method
                {
                    AnalyseTime = TimeSpan.FromMilliseconds(reader.ReadUInt32()),
                    IsFastSim = reader.ReadBoolean(),
                    IsElectrometer = reader.ReadBoolean(),
                    IonSourceTemperature = reader.ReadDouble(),
                    TransitionLineTemperature = reader.ReadDouble(),
                    CalibrationGas = (CalibrationGas)reader.ReadByte(),
                };
                // Counts go into one flat list in scan order across all segments.
                var countList = new System.Collections.Generic.List<uint>();
                int segments = reader.ReadUInt16();
                for (var i = 0; i < segments; i++)
                {
                    var segment = new MethodSegment
                    {
                        BeginTime = TimeSpan.FromMilliseconds(reader.ReadUInt32()),
                        NumRepeats = reader.ReadUInt32(),
                        IsCatodeOn = reader.ReadBoolean(),
                    };
                    int scans = reader.ReadUInt16();
                    for (var j = 0; j < scans; j++)
                    {
                        segment.Scans.Add(new MethodScan
                        {
                            MinMass = reader.ReadDouble(),
                            MaxMass = reader.ReadDouble(),
                            Duration = reader.ReadDouble(),
                        });
                        // In the frame the count sits between the duration and the SIM flag, so it
                        // is read here.
                        countList.Add(reader.ReadUInt32());
                        segment.Scans[j].IsSim = reader.ReadBoolean();
                        segment.Scans[j].IsNegativeIons = reader.ReadBoolean();
                    }
                    method.Segments.Add(segment);
                }
                counts = countList.ToArray();
                return method;
            }
        }
    }

    /// <summary>
    /// A method whose scans all run at one rate: each scan's duration is its mass span over the rate.
    /// </summary>
    public class Scan : Method
    {
        public double ScanRate { get; private set; }

        public Scan(Method method, double scanRate)
        {
            ScanRate = scanRate;
            IsFastSim = method.IsFastSim;
            IsElectrometer = method.IsElectrometer;
            AnalyseTime = method.AnalyseTime;
            IonSourceTemperature = method.IonSourceTemperature;
            TransitionLineTemperature = method.TransitionLineTemperature;
            CalibrationGas = method.CalibrationGas;
            // The segment list is shared with the source method, so the durations set below change
            // that method's scans too.
            Segments = method.Segments;
            foreach (var scan in Scans)
            {
                // Example: a 50–550 scan at rate 1000 takes 0.5 s; a rate of zero or less gives 0.
                scan.Duration = scanRate > 0 ? (scan.MaxMass - scan.MinMass) / scanRate : 0;
            }
        }

        public int Count
        {
            // Counts the scans of all segments together.
            get { return System.Linq.Enumerable.Count(Scans); }
        }
    }
}
