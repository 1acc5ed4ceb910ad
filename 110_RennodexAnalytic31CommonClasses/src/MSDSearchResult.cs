/*
 * Holds a search result made of quality settings, a mass range and a list of triangles, each with
 * ion peaks, a spectrum and matched library components, and reads and writes it in a compact
 * binary format. The format is an eight-byte plain header followed by a GZip-compressed body
 * written with BinaryWriter. Each Save method has a Load twin that must read exactly the same
 * fields, with the same types, in the same order. Loading checks the header first and validates
 * counts and ranges as it goes. It returns null on the first bad value or on any exception, which
 * is logged. DataContract names on the class give a separate serialization path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Rennodex.Analytic31.CommonClasses
{
    [DataContract(Name = "MSDSearchResult")]
    public class MSDSearchResult : BasePropertyChanged
    {
        public const string TrianglesStr = "Triangles";

        #region Header
        /// <summary>
        /// Written uncompressed before the GZip data; LoadFromStream rejects any stream that does
        /// not begin with exactly these bytes.
        /// </summary>
        private static readonly byte[] Header = new byte[] {(byte) 'm', (byte) 's', (byte) 'r', (byte) ' ', (byte) 'v', (byte) '1', (byte) '.', (byte) '0'};
        #endregion

        #region ctor
        public MSDSearchResult()
        {
        }
        #endregion

        #region Settings
        /// <summary>
        /// The short DataMember names are the serialized contract, so renaming them breaks reading
        /// of data written with the old names.
        /// </summary>
        [DataMember(Name = "S")]
        public QualityAnalyseSettings Settings { get; set; }
        #endregion

        #region Triangle
        private List<Triangle> _triangles;
        
        [DataMember(Name = "T")]
        public List<Triangle> Triangles
        {
            get { return _triangles; }
            set
            {
                _triangles = value;
                OnPropertyChanged(TrianglesStr);
            }
        }

        /// <summary>
        /// Backing delegate for TrianglesChanged, marked NonSerialized so its subscribers are kept
        /// out of field-based serialization.
        /// </summary>
        [NonSerialized]
        private Action<object> _trianglesChanged;
        public event Action<object> TrianglesChanged
        {
            add
            {
                // Subscribes without a lock: it builds the combined delegate from a snapshot and
                // publishes it only if no other thread replaced the field in the meantime,
                // otherwise it retries with the newer value.
                Action<object> current = _trianglesChanged;
                while (true)
                {
                    Action<object> previous = current;
                    Action<object> changed = (Action<object>)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _trianglesChanged, changed, previous);
                    if (current == previous)break;
                }
            }
            remove
            {
                // Same compare-and-retry loop as add, using Delegate.Remove so that concurrent
                // unsubscribes are not lost.
                Action<object> current = _trianglesChanged;
                while (true)
                {
                    Action<object> previous = current;
                    Action<object> changed = (Action<object>)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _trianglesChanged, changed, previous);
                    if (current == previous)break;
                }
            }
        }
        /// <summary>
        /// This event fires only when this method is called; assigning Triangles raises
        /// PropertyChanged but not TrianglesChanged.
        /// </summary>
        public void CallTrianglesChanged()
        {
            if (_trianglesChanged != null)_trianglesChanged(this);
        }
        #endregion

        #region StartMass
        [DataMember(Name = "SM")]
        public double StartMass { get; set; }
        #endregion

        #region EndMass
        [DataMember(Name = "EM")]
        public double EndMass { get; set; }
        #endregion

        #region SaveToFile
        public static void SaveToFile(MSDSearchResult msdSearchResult, string fileName)
        {
            // FileMode.Create truncates an existing file; FileShare.Read still lets other readers
            // open it while it is being written.
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                SaveToStream(msdSearchResult, stream);
            }
        }
        #endregion

        #region LoadFromFile
        public static MSDSearchResult LoadFromFile(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return LoadFromStream(stream);
            }
        }
        #endregion

        #region MSDDataProvider
        /// <summary>
        /// Excluded from XML serialization and property grids; neither the data contract nor
        /// SaveToStream carries it, so it is lost on a save and load round trip.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string MSDDataProvider { get; set; }
        #endregion

        #region LoadFromStream
        public static MSDSearchResult LoadFromStream(Stream stream)
        {
            try
            {
                // CheckHeader consumes the eight header bytes, which leaves the stream positioned
                // at the compressed body.
                if (!CheckHeader(stream))return null;

                // LoadSettings fills in the existing IntegrationSettings and TriangleSettings
                // objects, so a new QualityAnalyseSettings must already hold non-null instances of
                // both.
                MSDSearchResult result = new MSDSearchResult {Settings = new QualityAnalyseSettings()};

                // Disposing the GZipStream also closes the stream it wraps, so a caller's stream
                // is closed after loading.
                using (GZipStream gZipStream = new GZipStream(stream, CompressionMode.Decompress))
                {
                    using (BinaryReader br = new BinaryReader(gZipStream))
                    {
                        LoadSettings(result.Settings, br);
                        result.StartMass = br.ReadDouble();
                        result.EndMass = br.ReadDouble();

                        int count = br.ReadInt32();
                        // A negative triangle count marks a corrupt stream.
                        if (count < 0)return null;

                        List<Triangle> triangles = new List<Triangle>();
                        for (int counter = 0; counter < count; counter++)
                        {
                            Triangle t = new Triangle();
                            // One invalid triangle aborts the whole load, and the triangles read
                            // so far are discarded.
                            if (!LoadTriangle(t, br))return null;
                            triangles.Add(t);
                        }
                        result.Triangles = triangles;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // Truncated input such as EndOfStreamException, or a corrupt GZip body, ends up
                // here and is logged; it yields null just like a failed validation.
                StaticLog.Log(ex, false);
            }
            return null;
        }
        #endregion

        #region SaveToStream
        public static void SaveToStream(MSDSearchResult msdSearchResult, Stream stream)
        {
            MSDSearchResult data = msdSearchResult;
            // The header goes straight to the raw stream, outside the compression, so it can be
            // checked without decompressing anything.
            stream.Write(Header, 0, Header.Length);
            using (GZipStream gZipStream = new GZipStream(stream, CompressionMode.Compress))
            {
                // A 64 KB buffer (1024 * 64 = 65536 bytes) collects the many small field writes
                // before they reach the compressor.
                using (BufferedStream bufferedStream = new BufferedStream(gZipStream,1024 * 64))
                {
                    using (BinaryWriter bw = new BinaryWriter(bufferedStream))
                    {
                        SaveSettings(data.Settings, bw);
                        bw.Write(data.StartMass);
                        bw.Write(data.EndMass);

                        List<Triangle> collection = data.Triangles;
                        // A null Triangles list is written as count 0, so it reloads as an empty
                        // list rather than as null.
                        int count = ReferenceEquals(collection, null) ? 0 : collection.Count;
                        bw.Write(count);
                        if (count > 0)
                        {
                            foreach (Triangle t in data.Triangles)
                            {
                                SaveTriangle(t, bw);
                            }
                        }
                        // Flush pushes buffered bytes into the compressor; the GZip trailer is
                        // written only when the GZipStream is disposed at the end of its using
                        // block.
                        bw.Flush();
                    }
                }
            }
        }
        #endregion

        #region Save/Load
        /// <summary>
        /// This order is part of the file format: integration settings come first, then triangle
        /// settings, and LoadSettings mirrors it.
        /// </summary>
        public static void SaveSettings(QualityAnalyseSettings a, BinaryWriter bw)
        {
            SaveIntegrationSettings(a.IntegrationSettings, bw);
            SaveTriangleSettings(a.TriangleSettings, bw);
        }

        public static void LoadSettings(QualityAnalyseSettings a, BinaryReader br)
        {
            LoadIntegrationSettings(a.IntegrationSettings, br);
            LoadTriangleSettigns(a.TriangleSettings, br);
        }

        public static void SaveTriangleSettings(TriangleSettings a, BinaryWriter bw)
        {
            // The enum is stored as its int value and cast back on load, so renumbering the enum
            // members changes the meaning of files already saved.
            bw.Write((int) a.ImprovedSpectrType);
            bw.Write(a.PercentHeight);
            bw.Write(a.PercentLeft);
            bw.Write(a.PercentRight);
            bw.Write(a.UseImprovedSpectr);
        }

        public static void LoadTriangleSettigns(TriangleSettings a, BinaryReader br)
        {
            a.ImprovedSpectrType = (ImprovedSpectrType) br.ReadInt32();
            a.PercentHeight = br.ReadDouble();
            a.PercentLeft = br.ReadDouble();
            a.PercentRight = br.ReadDouble();
            a.UseImprovedSpectr = br.ReadBoolean();
        }

        public static void SaveIntegrationSettings(IntegrationSettings a, BinaryWriter bw)
        {
            // The order and types must match LoadIntegrationSettings exactly. A changed property
            // type or a swapped line shifts every later field of the file.
            bw.Write(a.Asymmetry);
            bw.Write(a.Base);
            bw.Write(a.MaxMass);
            bw.Write(a.MaxTime);
            bw.Write(a.MinMass);
            bw.Write(a.MinTime);
            bw.Write(a.Plateau);
            bw.Write(a.Threshold);
            bw.Write(a.UseMassFilter);
            bw.Write(a.UseTimeFilter);
            bw.Write(a.Width);
        }

        public static void LoadIntegrationSettings(IntegrationSettings a, BinaryReader br)
        {
            a.Asymmetry = br.ReadDouble();
            a.Base = br.ReadDouble();
            a.MaxMass = br.ReadDouble();
            a.MaxTime = br.ReadDouble();
            a.MinMass = br.ReadDouble();
            a.MinTime = br.ReadDouble();
            a.Plateau = br.ReadDouble();
            a.Threshold = br.ReadDouble();
            a.UseMassFilter = br.ReadBoolean();
            a.UseTimeFilter = br.ReadBoolean();
            a.Width = br.ReadDouble();
        }

        private static bool LoadTriangle(Triangle triangle, BinaryReader br)
        {
            Triangle a = triangle;
            // reading first part

            int i = br.ReadInt32();
            // Validation failures return false instead of throwing, and the caller then rejects
            // the whole file.
            if (i < 0)return false;
            a.CandidateNumber = i;
            a.MinTime = br.ReadDouble();
            a.MaxTime = br.ReadDouble();
            i = br.ReadInt32();
            // The ion peak count is accepted only in the range 0 to 10000; anything outside it is
            // treated as corruption.
            if (i < 0 || i > 10000)return false;

            for (int counter = 0; counter < i; counter++)
            {
                // A fresh PeakPoints is needed because LoadIonoPeak writes into its existing Top,
                // Begin and End objects.
                IonoPeak ionoPeak = new IonoPeak {Points = new Chromatogram.Model.PeakPoints()};
                if (!LoadIonoPeak(ionoPeak, br))return false;
                // This appends to the IonoPeaks list of the new Triangle, so that list must
                // already exist and start empty.
                a.IonoPeaks.Add(ionoPeak);
            }

            double d = br.ReadDouble();
            if (d < 0)return false;
            a.ReperHeight = d;
            i = br.ReadInt32();
            if (i < 0)return false;
            a.ReperMass = i;
            a.ReperTime = br.ReadDouble();
            a.Left = br.ReadDouble();
            a.Right = br.ReadDouble();
            d = br.ReadDouble();
            if (d < 0)return false;
            a.ReperWidth = d;
            a.Max = br.ReadDouble();

            // spectr result info
            a.Info = new SpectrResultInfo();
            if (!LoadInfo(a.Info, br))return false;

            i = br.ReadInt32();
            if (i < 0 || i > 10000)return false;

            // Masses and abundances are stored as interleaved 16-bit pairs, with the mass first
            // and then the abundance of each entry, and are widened back to uint here.
            uint[] abounds = new uint[i];
            uint[] masses = new uint[i];
            for (int counter = 0; counter < i; counter++)
            {
                masses[counter] = br.ReadUInt16();
                abounds[counter] = br.ReadUInt16();
            }
            a.Masses = masses;
            a.Abound = abounds;
            i = br.ReadInt32();
            if (i < 0 || i > 10000)return false;

            List<NISTComponent> components = new List<NISTComponent>(i);
            for (int counter = 0; counter < i; counter++)
            {
                NISTComponent c = new NISTComponent();
                if (!LoadNISTComponent(c, br))return false;
                components.Add(c);
            }
            a.Components = components;
            // Runs only after every field, including Components, has been loaded.
            a.SetupCandidate();
            return true;
        }

        private static void SaveTriangle(Triangle triangle, BinaryWriter bw)
        {
            Triangle a = triangle;

            // write triangle part 1
            bw.Write(a.CandidateNumber);
            bw.Write(a.MinTime);
            bw.Write(a.MaxTime);
            // Each list is prefixed by its count so the loader knows how many items to read; the
            // loader rejects counts above 10000.
            bw.Write(a.IonoPeaks.Count);
            foreach (IonoPeak ionoPeak in a.IonoPeaks)
            {
                SaveIonoPeak(ionoPeak, bw);
            }

            bw.Write(a.ReperHeight);
            bw.Write(a.ReperMass);
            bw.Write(a.ReperTime);
            bw.Write(a.Left);
            bw.Write(a.Right);
            bw.Write(a.ReperWidth);
            bw.Write(a.Max);

            // spectr result info
            SaveInfo(a.Info, bw);

            // from spectr
            int count = a.Abound.Length;
            // The count is taken from Abound, but the loop also indexes Masses, so Masses must be
            // at least as long as Abound.
            bw.Write(count);

            for (int i = 0; i < count; i++)
            {
                // The ushort cast keeps only the low 16 bits; for example, a mass of 70000 is
                // saved as 70000 - 65536 = 4464.
                bw.Write((ushort) a.Masses[i]);
                bw.Write((ushort) a.Abound[i]);
            }

            // comparison results
            count = a.Components.Count;
            bw.Write(count);
            foreach (NISTComponent c in a.Components)
            {
                SaveNISTComponent(c, bw);
            }
        }

        /// <summary>
        /// Reads the signal range first, then a count-prefixed list of noise ranges capped at 10000
        /// entries, matching the order used by SaveInfo.
        /// </summary>
        private static bool LoadInfo(SpectrResultInfo a, BinaryReader br)
        {
            SpectrInfo signal = new SpectrInfo();
            if (!LoadSpectrInfo(signal, br))return false;
            a.Signal = signal;
            int count = br.ReadInt32();
            if (count < 0 || count > 10000)return false;

            List<SpectrInfo> noise = new List<SpectrInfo>();
            for (int i = 0; i < count; i++)
            {
                SpectrInfo s = new SpectrInfo();
                if (!LoadSpectrInfo(s, br))return false;
                noise.Add(s);
            }
            a.Noise = noise;
            return true;
        }

        private static void SaveInfo(SpectrResultInfo a, BinaryWriter bw)
        {
            SaveSpectrInfo(a.Signal, bw);
            bw.Write(a.Noise.Count);
            foreach (SpectrInfo s in a.Noise)
            {
                SaveSpectrInfo(s, bw);
            }
        }

        private static bool LoadSpectrInfo(SpectrInfo a, BinaryReader br)
        {
            a.StartScanNumber = br.ReadInt32();
            a.EndScanNumber = br.ReadInt32();
            // Rejects reversed ranges; equal bounds, for example scans 5 to 5, are accepted, and
            // the time range follows the same rule.
            if (a.EndScanNumber < a.StartScanNumber)return false;
            a.TimeStart = br.ReadDouble();
            a.TimeEnd = br.ReadDouble();
            return a.TimeStart <= a.TimeEnd;
        }

        private static void SaveSpectrInfo(SpectrInfo a, BinaryWriter bw)
        {
            bw.Write(a.StartScanNumber);
            bw.Write(a.EndScanNumber);
            bw.Write(a.TimeStart);
            bw.Write(a.TimeEnd);
        }

        private static void SaveIonoPeak(IonoPeak a, BinaryWriter bw)
        {
            Chromatogram.Model.PeakPoints points = a.Points;
            bw.Write(a.Mass);
            SaveTimeResponce(points.Top, bw);
            SaveTimeResponce(points.Begin, bw);
            SaveTimeResponce(points.End, bw);
        }

        private static bool LoadIonoPeak(IonoPeak a, BinaryReader br)
        {
            Chromatogram.Model.PeakPoints points = a.Points;
            int i = br.ReadInt32();
            // The mass is read as an int and accepted only in the range 0 to 100000.
            if (i < 0 || i > 100000)return false;
            a.Mass = i;
            // Top, Begin, End is the order SaveIonoPeak uses, and it must stay the same in both
            // methods.
            LoadTimeResponce(points.Top, br);
            LoadTimeResponce(points.Begin, br);
            LoadTimeResponce(points.End, br);
            return true;
        }

        private static void SaveTimeResponce(Chromatogram.Model.TimeResponse a, BinaryWriter bw)
        {
            bw.Write(a.Time);
            bw.Write(a.Response);
        }

        private static void LoadTimeResponce(Chromatogram.Model.TimeResponse a, BinaryReader br)
        {
            a.Time = br.ReadDouble();
            a.Response = br.ReadDouble();
        }

        private static bool LoadNISTComponent(NISTComponent nistComponent, BinaryReader br)
        {
            NISTComponent a = nistComponent;
            NISTName nistName = new NISTName();
            a.Name = nistName;
            // ReadString reads the length-prefixed string that BinaryWriter.Write(string)
            // produced.
            nistName.Name = br.ReadString();
            string s = br.ReadString();
            // Save writes a null SearchName as an empty string, and this line turns empty back
            // into null; Name and Library remain empty strings after a reload.
            nistName.SearchName = string.IsNullOrEmpty(s) ? null : s;
            a.ID = br.ReadInt32();
            int i = br.ReadInt32();
            if (i < 0)return false;
            a.SimNum = i;
            i = br.ReadInt32();
            // RevSimNum is taken as read, negative values included, while SimNum and Probability
            // must be non-negative.
            a.RevSimNum = i;
            double d = br.ReadDouble();
            if (d < 0)return false;
            a.Probability = d;
            a.Library = br.ReadString();
            return true;
        }

        private static void SaveNISTComponent(NISTComponent nistComponent, BinaryWriter bw)
        {
            NISTComponent a = nistComponent;
            // BinaryWriter cannot write a null string, so nulls become empty strings; a.Name
            // itself must be non-null.
            bw.Write(a.Name.Name ?? string.Empty);
            bw.Write(a.Name.SearchName ?? string.Empty);
            bw.Write(a.ID);
            bw.Write(a.SimNum);
            bw.Write(a.RevSimNum);
            bw.Write(a.Probability);
            bw.Write(a.Library ?? string.Empty);
        }

        private static bool CheckHeader(Stream stream)
        {
            // Length requires a seekable stream. The stream must be strictly longer than the
            // header, so an 8-byte file holding only the header is rejected.
            if (!(Header.Length < stream.Length))return false;

            // All stops at the first mismatching byte; at end of stream ReadByte returns -1, which
            // never equals a byte value.
            return Header.All(b => stream.ReadByte() == b);
        }
        #endregion
    }
}
