/*
 * Reads a legacy binary settings record from a seekable stream into an A4MSDSettings object marked
 * as OldVersion. The record is built from nested blocks: most begin with a total size and a
 * header-end offset, both measured from the block's start. The reader takes the header fields it
 * knows, then seeks to the header end so extra header fields are skipped. LoadFromStream checks
 * the signature, reads the top-level header, then the classic-mode segments (segments, scans,
 * elementary scans), then direct-input and TSim/China sections, each gated by a tag byte. Nested
 * loaders report failure by returning null or false, and the entry method turns that into one
 * exception.
 */
using System;
using System.IO;
using System.Linq;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;

namespace Rennodex.A4MSD.Data.StoreUtils
{
    public static class MSDSettingsUtilsOld
    {
        /// <summary>
        /// Threshold on the typeDirect tag read in LoadFromStream: at or above this value, except
        /// 85, a direct-input block follows the classic-mode data.
        /// </summary>
        internal const byte VersionInputTag = 39;
        /// <summary>
        /// Threshold on the same typeDirect tag: at or above this value, except 85, a scan-type
        /// byte and possibly a China-mode block follow the direct-input block.
        /// </summary>
        internal const byte VersionTSim = 40;
        internal const byte VersionV2 = 2;
        internal const byte VersionV3 = 3;

        /// <summary>
        /// Signature bytes expected at the current stream position before any record data.
        /// </summary>
        internal static byte[] Header = new byte[] { 0x56, 0x56, 0x2D, 0x46, 0x49 };
        /// <summary>
        /// Reads one byte per signature entry and compares them in order; All stops at the first
        /// mismatch, so a failed check leaves the stream just past the mismatching byte.
        /// </summary>
        public static bool CheckHeader(Stream stream)
        {
            return Header.All(b => Helper.ReadUByte(stream) == b);
        }

        /// <summary>
        /// The stream must support Length and Position, since every block is bounds-checked against
        /// the remaining length and resynchronised by seeking. Every failure throws ex, or a
        /// default MSDataException when none is given.
        /// </summary>
        public static A4MSDSettings LoadFromStream(Stream stream, Exception? ex = null)
        {
            ex = ex ?? new MSDataException(@"Неудалось загрузить старую методику");
            if (!CheckHeader(stream))
                throw ex;

            // start points just past the signature; the record length and header length are both
            // offsets from here.
            long start = stream.Position;
            int v = 1;
            int length = Helper.ReadInt(stream);
            // The upper bound adds 4 back because length is measured from start and so includes
            // its own length field, which has already been read.
            if (!Helper.In(length, 8, stream.Length - stream.Position + 4))
                throw ex;
            int headerLength = Helper.ReadInt(stream);
            if (!Helper.In(headerLength, 8, length))
                throw ex;

            // The header length selects a format variant: 82, 83 and 84 map to 1, 2 and 3, and any
            // other length gives 0. Only a variant above 1 changes what is read later (an extra
            // string after the segments).
            switch (headerLength)
            {
                case 82: v = 1; break;
                case 83: v = 2; break;
                case 84: v = 3; break;
                default: v = 0; break;
            }

            A4MSDSettings settings = new A4MSDSettings() { OldVersion = true };
            settings.AnalysisLengthType = stream.ReadByte();
            settings.UserAnalysisLength = Helper.ReadDouble(stream);
            // Held locally until the ClassicMode object is created below, where it becomes its
            // RegistrationType.
            int registrationType = stream.ReadByte();
            // Values read only to advance the stream; they are not stored.
            Helper.ReadDouble(stream);
            settings.IonSourceTemp = Helper.ReadDouble(stream);
            settings.TransferLineTemp = Helper.ReadDouble(stream);
            settings.IonizationType = stream.ReadByte();
            settings.GasReagentType = stream.ReadByte();
            settings.GasReagentFlow = Helper.ReadDouble(stream);
            settings.GasReagentInlet = Helper.ReadInt(stream);
            settings.CalibrationGasType = stream.ReadByte();
            // A run of fields that are read and discarded to reach the direct-input flag.
            stream.ReadByte();
            Helper.ReadDoubleQ(stream);
            Helper.ReadDouble(stream);
            stream.ReadByte();
            Helper.ReadBoolQ(stream);
            // A null flag counts as false; it is applied to the default DirectInput after the
            // segments are read.
            bool useInput = Helper.ReadBoolQ(stream) ?? false;
            stream.ReadByte();
            int directInputTemp = Helper.ReadInt(stream);
            byte typeDirect = 0;
            bool isFast = false;
            // Newer headers carry extra trailing bytes: first the typeDirect tag, then, if still
            // short of the header end, a fast-scan flag. Older headers end here and keep the
            // defaults 0 and false.
            if (stream.Position != start + headerLength)
            {
                typeDirect = Helper.ReadUByte(stream);
                if (stream.Position != start + headerLength)
                {
                    isFast = Helper.ReadBool(stream);
                }
                // Resynchronises to the header end so any further unknown header bytes are
                // skipped.
                stream.Position = start + headerLength;
            }
            settings.IsFastScan = isFast;

            settings.ClassicMode = new Model.Classes.Modes.ClassicMode() { RegistrationType = registrationType };
  
            // Segments come directly after the header; if any segment fails to parse, the whole
            // load throws.
            if (LoadClassicMode(stream, settings.ClassicMode))
            {
                // Variants 2 and 3 store a string after the segments; it is read and discarded.
                if (v > 1)
                    Helper.ReadString(stream);
                // Every successful load gets a default DirectInput, which is overwritten only when
                // the tag says a direct-input block is present.
                settings.DirectInput = Model.Utils.MSDSettingsHelper.DefaultDirectInput();
                settings.DirectInput.IsUse = useInput;
                // Example: a tag of 39 reads the direct-input block but takes the else branch
                // below; a tag of 40 or more reads both blocks; 85 reads neither.
                if (typeDirect >= VersionInputTag && typeDirect != 85)
                    LoadDirectInput(stream, settings.DirectInput);
                if (typeDirect >= VersionTSim && typeDirect != 85)
                {
                    // A false result means the scan-type byte was unknown or the China block
                    // failed, and the load throws.
                    if (!LoadTSim(stream, settings))
                        throw ex;
                }
                else
                {
                    // Records with no scan-type section default to mode 1 with a default
                    // TSimChinaMode.
                    settings.ModeType = 1;
                    settings.TSimChinaMode = Model.Utils.MSDSettingsHelper.DefaultTSimChinaMode();
                }

                // Moves to the record end given by length, skipping any bytes the reader did not
                // consume.
                if (stream.Position != start + length)
                {
                    stream.Position = start + length;
                }

                return settings;
            }
            else
                throw ex;
        }
        /// <summary>
        /// Layout is a type byte, an unsigned 16-bit count, then count triples of doubles stored as
        /// Value, Time and Speed.
        /// </summary>
        private static void LoadDirectInput(Stream stream, DirectInput directInput)
        {
            directInput.Type = stream.ReadByte();
            ushort length = Helper.ReadUShort(stream);
            directInput.Isoterms = new Isoterm[length];
            for (int i = 0; i < length; i++)
            {
                directInput.Isoterms[i] = new Isoterm()
                {
                    Value = Helper.ReadDouble(stream),
                    Time = Helper.ReadDouble(stream),
                    Speed = Helper.ReadDouble(stream)
                };
            }
        }

        /// <summary>
        /// Fills Segments from a count-prefixed list and returns false on the first bad segment;
        /// the caller throws in that case.
        /// </summary>
        private static bool LoadClassicMode(Stream stream, ClassicMode classicMode)
        {
            int count = Helper.ReadInt(stream);
            // A zero or negative count is rejected, and so is a count larger than the remaining
            // bytes, because each segment needs at least one byte.
            if (count <= 0 || count > stream.Length - stream.Position)
                return false;
            classicMode.Segments = new Segment[count];
            for (int i = 0; i < count; i++)
            {
                // Each segment is bounded by the bytes still left in the stream.
                Segment? seg = LoadSegment(stream, (int)(stream.Length - stream.Position));
                if (seg == null)
                    return false;
                classicMode.Segments[i] = seg;
            }
            return true;
        }

        /// <summary>
        /// Returns null for any size, header or scan-count mismatch. The header holds scan count,
        /// begin time, optional emission current, optional gain, the cathode flag and one discarded
        /// optional double.
        /// </summary>
        private static Segment? LoadSegment(Stream stream, int maxSize = Int32.MaxValue)
        {
            long start = stream.Position;
            int size = Helper.ReadInt(stream);
            if (!Helper.In(size, 8, maxSize))
                return null;
            int endHeader = Helper.ReadInt(stream);
            if (!Helper.In(endHeader, 8, size))
                return null;

            Segment result = new Segment();
            int scanCount = Helper.ReadInt(stream);
            result.BeginTime = Helper.ReadDouble(stream);
            // A present value marks the current as custom; when absent, the flag is false and the
            // value is 0. Gain is handled the same way below.
            int? emissionCurrent = Helper.ReadIntQ(stream);
            if (emissionCurrent is not null)
            {
                result.IsCustomEmissionCurrent = true;
                result.EmissionCurrent = emissionCurrent.Value;
            }
            else
            {
                result.IsCustomEmissionCurrent = false;
                result.EmissionCurrent = 0;
            }

            double? gain = Helper.ReadDoubleQ(stream);
            if (gain is not null)
            {
                result.IsCustomGain = true;
                result.Gain = gain.Value;
            }
            else
            {
                result.IsCustomGain = false;
                result.Gain = 0;
            }
            result.IsCatodeOn = Helper.ReadBool(stream);
            Helper.ReadDoubleQ(stream);

            // Jumps past any header fields not read above, so that Name is read at the header end.
            if (stream.Position != start + endHeader)
            {
                stream.Position = start + endHeader;
            }

            result.Name = Helper.ReadString(stream);
            // The scan count is stored twice, once in the header and once before the scan list; a
            // mismatch between the two rejects the segment.
            if (scanCount != Helper.ReadInt(stream))
                return null;
            if (scanCount < 0 || scanCount > stream.Length - stream.Position)
                return null;

            result.Scans = new Model.Classes.Modes.SetupScan[scanCount];
            for (int i = 0; i < scanCount; i++)
            {
                Model.Classes.Modes.SetupScan? scan = LoadScan(stream, (int)(stream.Length - stream.Position));
                if (scan is null)
                    return null;
                result.Scans[i] = scan;
            }

            return result;
        }

        /// <summary>
        /// Reads one scan block: a polarity byte in the header, then Name, SettingsId and an
        /// elementary-scan block. Its kind (Sim or Range) is stored as the integer value of
        /// OldElementaryScanType.
        /// </summary>
        private static Model.Classes.Modes.SetupScan? LoadScan(Stream stream, int maxSize = Int32.MaxValue)
        {
            long start = stream.Position;
            int size = Helper.ReadInt(stream);
            if (!Helper.In(size, 8, maxSize))
                return null;
            int endHeader = Helper.ReadInt(stream);
            if (!Helper.In(endHeader, 8, size))
                return null;

            Model.Classes.Modes.SetupScan result = new Model.Classes.Modes.SetupScan();
            result.PolarityType = stream.ReadByte();

            if (stream.Position != start + endHeader)
            {
                stream.Position = start + endHeader;
            }

            result.Name = Helper.ReadString(stream);
            result.SettingsId = Helper.ReadString(stream);
            // The out type stays Unknown when the tag byte is unrecognised, which the null check
            // below also covers.
            Model.Classes.Modes.ElementaryScan[]? elements = LoadElementaryScans(stream, out OldElementaryScanType type, (int)(stream.Length - stream.Position));
            if (type == OldElementaryScanType.Unknown || elements is null)
                return null;
            result.ElementaryScans = elements;
            result.Type = (int)type;
            return result;
        }

        /// <summary>
        /// Reads a block with an empty header followed by one format tag byte. Single and list
        /// formats are reported as Sim and range formats as Range; integer and double variants
        /// differ only in how Mass is encoded.
        /// </summary>
        private static Model.Classes.Modes.ElementaryScan[]? LoadElementaryScans(Stream stream, out OldElementaryScanType type, int maxSize = Int32.MaxValue)
        {
            type = OldElementaryScanType.Unknown;
            long start = stream.Position;

            int size = Helper.ReadInt(stream);
            if (!Helper.In(size, 8, maxSize))
                return null;
            int endHeader = Helper.ReadInt(stream);
            if (!Helper.In(endHeader, 8, size))
                return null;

            // This block defines no header fields, so the seek simply skips whatever header bytes
            // a writer added.
            if (stream.Position != start + endHeader)
            {
                stream.Position = start + endHeader;
            }

            switch (Helper.ReadUByte(stream))
            {
                case (byte)OldTypeRangeParameter.SingleValue:
                    type = OldElementaryScanType.Sim;
                    return new Model.Classes.Modes.ElementaryScan[] { LoadSingleValue(stream) };
                case (byte)OldTypeRangeParameter.RangeValue:
                    type = OldElementaryScanType.Range;
                    return LoadRangeValue(stream);
                case (byte)OldTypeRangeParameter.ListValue:
                    type = OldElementaryScanType.Sim;
                    return LoadListValue(stream, (int)(stream.Length - stream.Position));
                case (byte)OldTypeRangeParameter.SingleDoubleValue:
                    type = OldElementaryScanType.Sim;
                    return new Model.Classes.Modes.ElementaryScan[] { LoadSingleDoubleValue(stream) };
                case (byte)OldTypeRangeParameter.RangeDoubleValue:
                    type = OldElementaryScanType.Range;
                    return LoadRangeDoubleValue(stream);
                case (byte)OldTypeRangeParameter.ListDoubleValue:
                    type = OldElementaryScanType.Sim;
                    return LoadListDoubleValue(stream, (int)(stream.Length - stream.Position));
            }
            // An unrecognised tag leaves the type Unknown, and LoadScan rejects the scan.
            type = OldElementaryScanType.Unknown;
            return null;
        }

        /// <summary>
        /// Field order on disk is integer mass, scan length, then width.
        /// </summary>
        private static Model.Classes.Modes.ElementaryScan LoadSingleValue(Stream stream)
        {
            return new Model.Classes.Modes.ElementaryScan()
            {
                Mass = Helper.ReadInt(stream),
                ScanLength = Helper.ReadDouble(stream),
                MassOrSimWidth = Helper.ReadDouble(stream)
            };
        }

        /// <summary>
        /// Same order as LoadSingleValue, but the mass is stored as a double.
        /// </summary>
        private static Model.Classes.Modes.ElementaryScan LoadSingleDoubleValue(Stream stream)
        {
            return new Model.Classes.Modes.ElementaryScan()
            {
                Mass = Helper.ReadDouble(stream),
                ScanLength = Helper.ReadDouble(stream),
                MassOrSimWidth = Helper.ReadDouble(stream)
            };
        }

        /// <summary>
        /// Range records store the second value before the scan length, which is the reverse of the
        /// single-value order, so MassOrSimWidth is read second.
        /// </summary>
        private static Model.Classes.Modes.ElementaryScan[] LoadRangeDoubleValue(Stream stream)
        {
            Model.Classes.Modes.ElementaryScan value = new Model.Classes.Modes.ElementaryScan();
            value.Mass = Helper.ReadDouble(stream);
            value.MassOrSimWidth = Helper.ReadDouble(stream);
            value.ScanLength = Helper.ReadDouble(stream);
            return new Model.Classes.Modes.ElementaryScan[] { value };
        }

        /// <summary>
        /// Integer form of the range record: two ints, then the scan length as a double.
        /// </summary>
        private static Model.Classes.Modes.ElementaryScan[] LoadRangeValue(Stream stream)
        {
            Model.Classes.Modes.ElementaryScan value = new();
            value.Mass = Helper.ReadInt(stream);
            value.MassOrSimWidth = Helper.ReadInt(stream);
            value.ScanLength = Helper.ReadDouble(stream);
            return new Model.Classes.Modes.ElementaryScan[] { value };
        }

        /// <summary>
        /// A nested list block of single double-valued elements, each preceded by its own tag byte.
        /// </summary>
        private static Model.Classes.Modes.ElementaryScan[]? LoadListDoubleValue(Stream stream, int maxSize = Int32.MaxValue)
        {
            // Offsets in this block count from the format tag that LoadElementaryScans already
            // consumed, hence the -1. Example: a tag at offset 200 with endHeader 13 puts the
            // first element tag at 213.
            long start = stream.Position - 1;
            int size = Helper.ReadInt(stream);
            if (!Helper.In(size, 8, maxSize))
                return null;
            int endHeader = Helper.ReadInt(stream);
            if (!Helper.In(endHeader, 8, size))
                return null;

            int count = Helper.ReadInt(stream);
            if (stream.Position != start + endHeader)
            {
                stream.Position = start + endHeader;
            }
            if (count < 0 || count > stream.Length - stream.Position)
                return null;

            Model.Classes.Modes.ElementaryScan[] result = new Model.Classes.Modes.ElementaryScan[count];
            for (int i = 0; i < count; i++)
            {
                // Each element must carry tag 4; any other byte rejects the whole list.
                if (Helper.ReadUByte(stream) != 4)
                    return null;
                result[i] = LoadSingleDoubleValue(stream);
            }

            return result;
        }

        /// <summary>
        /// Integer-mass counterpart of LoadListDoubleValue, with offsets also measured from the
        /// consumed tag byte.
        /// </summary>
        private static Model.Classes.Modes.ElementaryScan[]? LoadListValue(Stream stream, int maxSize = Int32.MaxValue)
        {
            long start = stream.Position - 1;
            int size = Helper.ReadInt(stream);
            if (!Helper.In(size, 8, maxSize))
                return null;
            int endHeader = Helper.ReadInt(stream);
            if (!Helper.In(endHeader, 8, size))
                return null;

            int count = Helper.ReadInt(stream);
            if (stream.Position != start + endHeader)
            {
                stream.Position = start + endHeader;
            }
            if (count < 0 || count > stream.Length - stream.Position)
                return null;

            Model.Classes.Modes.ElementaryScan[] result = new Model.Classes.Modes.ElementaryScan[count];
            for (int i = 0; i < count; i++)
            {
                // Each element must carry tag 1 and is then read as an integer single value.
                if (Helper.ReadUByte(stream) != 1)
                    return null;
                result[i] = LoadSingleValue(stream);
            }

            return result;
        }

        /// <summary>
        /// Reads the scan-type byte. Normal and tSim need no further data and get mode 1 with a
        /// default China mode. China sets mode 3 and succeeds only if its block parses. Any other
        /// value fails.
        /// </summary>
        private static bool LoadTSim(Stream stream, A4MSDSettings settings)
        {
            OldScanType type = (OldScanType)stream.ReadByte();
            switch (type)
            {
                case OldScanType.Normal: { settings.ModeType = 1; settings.TSimChinaMode = Model.Utils.MSDSettingsHelper.DefaultTSimChinaMode(); return true; } 
                case OldScanType.tSim: { settings.ModeType = 1; settings.TSimChinaMode = Model.Utils.MSDSettingsHelper.DefaultTSimChinaMode(); return true; }
                case OldScanType.China: { settings.ModeType = 3; settings.TSimChinaMode = LoadTSimChinaMode(stream); return settings.TSimChinaMode is not null; }
                default: return false;
            }
        }

        /// <summary>
        /// Reads the TSim block nested inside the China-mode block. Its header field order (skipped
        /// byte, cathode flag, discarded optional double, emission current, gain) differs from the
        /// segment header. The tik list is left empty and unused.
        /// </summary>
        private static Model.Classes.Modes.TSimMode? LoadTSimMode(Stream stream)
        {
            long start = stream.Position;
            int size = Helper.ReadInt(stream);
            // As with the top-level record, the size includes its own already-read field, hence
            // the +4.
            if (!Helper.In(size, 8, stream.Length - stream.Position + 4))
                return null;
            int endHeader = Helper.ReadInt(stream);
            if (!Helper.In(endHeader, 8, size))
                return null;

            // One header byte is read and discarded.
            Helper.ReadUByte(stream);
            Model.Classes.Modes.TSimMode result = new Model.Classes.Modes.TSimMode()
            {
                UseTik = false,
                Tik = new Model.Classes.Modes.SetupScan[0],
                TikTime = null
            };
            result.IsCatodeOn = Helper.ReadBool(stream);
            Helper.ReadDoubleQ(stream);
            int? emissionCurrent = Helper.ReadIntQ(stream);
            if (emissionCurrent is not null)
            {
                result.IsCustomEmissionCurrent = true;
                result.EmissionCurrent = emissionCurrent.Value;
            }
            else
            {
                result.IsCustomEmissionCurrent = false;
                result.EmissionCurrent = 0;
            }

            double? gain = Helper.ReadDoubleQ(stream);
            if (gain is not null)
            {
                result.IsCustomGain = true;
                result.Gain = gain.Value;
            }
            else
            {
                result.IsCustomGain = false;
                result.Gain = 0;
            }

            if (stream.Position != start + endHeader)
            {
                stream.Position = start + endHeader;
            }

            int length = Helper.ReadInt(stream);
            if (length < 0 || length > stream.Length - stream.Position)
                return null;
            result.Scans = new Model.Classes.Modes.TSimScan[length];
            for (int i = 0; i < length; i++)
            {
                Model.Classes.Modes.TSimScan? scan = LoadSimScan(stream);
                if (scan is null)
                    return null;
                result.Scans[i] = scan;
            }
            // Moves to the block end so that bytes after the scan list do not disturb the caller.
            if (stream.Position != start + size)
            {
                stream.Position = start + size;
            }
            return result;
        }

        /// <summary>
        /// A sim-scan block: after a discarded byte, the header holds Name, RetentionTime,
        /// WindowWidth, a polarity byte and SettingsId. The body is a count followed by (mass, scan
        /// length) double pairs.
        /// </summary>
        private static Model.Classes.Modes.TSimScan? LoadSimScan(Stream stream)
        {
            long start = stream.Position;
            int size = Helper.ReadInt(stream);
            if (!Helper.In(size, 8, stream.Length - stream.Position + 4))
                return null;
            int endHeader = Helper.ReadInt(stream);
            if (!Helper.In(endHeader, 8, size))
                return null;

            Helper.ReadUByte(stream);
            Model.Classes.Modes.TSimScan result = new Model.Classes.Modes.TSimScan();
            result.Name = Helper.ReadString(stream);
            result.RetentionTime = Helper.ReadDouble(stream);
            result.WindowWidth = Helper.ReadDouble(stream);
            result.PolarityType = stream.ReadByte();
            result.SettingsId = Helper.ReadString(stream);

            if (stream.Position != start + endHeader)
            {
                stream.Position = start + endHeader;
            }

            int length = Helper.ReadInt(stream);
            if (length < 0 || length > stream.Length - stream.Position)
                return null;
            result.ElementaryScans = new Model.Classes.Modes.ElementaryScan[length];
            for (int i = 0; i < length; i++)
            {
                // Sim-scan elements store no width on disk, so each one gets a fixed width of 1.
                Model.Classes.Modes.ElementaryScan scan = new Model.Classes.Modes.ElementaryScan() { MassOrSimWidth = 1 };
                scan.Mass = Helper.ReadDouble(stream);
                scan.ScanLength = Helper.ReadDouble(stream);
                result.ElementaryScans[i] = scan;
            }
            // Moves to the block end to skip any trailing data within this scan.
            if (stream.Position != start + size)
            {
                stream.Position = start + size;
            }
            return result;
        }

        /// <summary>
        /// Parses the China-mode block: a sub-version byte with optional fields, a list of tik
        /// scans, then a nested TSim block. That block supplies the cathode, emission and gain
        /// settings and the scan list.
        /// </summary>
        private static Model.Classes.Modes.TSimChinaMode? LoadTSimChinaMode(Stream stream)
        {
            long start = stream.Position;
            int size = Helper.ReadInt(stream);
            if (!Helper.In(size, 8, stream.Length - stream.Position + 4))
                return null;
            int endHeader = Helper.ReadInt(stream);
            if (!Helper.In(endHeader, 8, size))
                return null;

            // Defaults used when the sub-version predates the stored polarity, SettingsId and
            // SimLength.
            Model.Classes.Modes.TSimChinaMode result = new Model.Classes.Modes.TSimChinaMode
            {
                SimLength = 0.1,
                PolarityType = 1
            };
            // Example: a tikType of 0 or 1 keeps the defaults and a minimum segment length of
            // 0.08. A value of 2 reads the three extra fields and keeps 0.08. A value of 3 or more
            // reads them and uses 0.008.
            int tikType = stream.ReadByte();
            result.MinSegmentLength = tikType < 3 ? 0.08 : 0.008;


            if (tikType >= 2)
            {
                result.PolarityType = stream.ReadByte();
                result.SettingsId = Helper.ReadString(stream);
                result.SimLength = Helper.ReadDouble(stream);
            }

            if (stream.Position != start + endHeader)
            {
                stream.Position = start + endHeader;
            }

            // The tik scan list follows the header end; a count of zero is allowed and just
            // disables tik.
            int length = Helper.ReadInt(stream);
            if (length < 0 || length > stream.Length - stream.Position)
                return null;

            result.UseTik = length > 0;
            result.Tik = new Model.Classes.Modes.SetupScan[length];
            for (int i = 0; i < length; i++)
            {
                Model.Classes.Modes.SetupScan? scan = LoadScan(stream, (int)(stream.Length - stream.Position));
                if (scan is null)
                    return null;
                result.Tik[i] = scan;
            }

            // A failed nested TSim block fails the whole China mode, and LoadTSim then returns
            // false.
            Model.Classes.Modes.TSimMode? mode = LoadTSimMode(stream);
            if (mode is null)
                return null;

            result.IsCatodeOn = mode.IsCatodeOn;

            result.IsCustomEmissionCurrent = mode.IsCustomEmissionCurrent;
            result.EmissionCurrent = mode.EmissionCurrent;

            result.IsCustomGain = mode.IsCustomGain;
            result.Gain = mode.Gain;

            // Converts each TSim scan to a China scan that keeps only the masses, name, retention
            // time and window width; the per-mass scan lengths and the fixed width of 1 are
            // dropped.
            length = mode.Scans.Length;
            result.Scans = new Model.Classes.Modes.TSimChinaScan[length];
            for (int i = 0; i < length; i++)
            {
                Model.Classes.Modes.TSimScan simScan = mode.Scans[i];
                Model.Classes.Modes.TSimChinaScan scan = new Model.Classes.Modes.TSimChinaScan()
                {
                    Masses = simScan.ElementaryScans.Select(a => a.Mass).ToArray(),
                    Name = simScan.Name,
                    RetentionTime = simScan.RetentionTime,
                    WindowWidth = simScan.WindowWidth
                };
                result.Scans[i] = scan;
            }
            return result;
        }
    }
}
