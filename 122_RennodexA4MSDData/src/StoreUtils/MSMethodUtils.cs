/*
 * Stores a DeviceMethod as a gzip-compressed binary record and reads it back. The record starts
 * with the Header mark and a one-byte version. Then come the method fields, the optional chemical
 * ionization block, DirectInputIsoterms, segments with their nested scans, and the matching id
 * arrays. SaveToBinStream and LoadFromBinStream must list fields in the same order with the same
 * types, since nothing else marks where a field starts. Arrays carry a ushort count, and both
 * methods leave the caller's stream open.
 */
using System;
using System.IO;
using System.Text;
using Rennodex.A4MSD.Model.Classes;

namespace Rennodex.A4MSD.Data.StoreUtils {
    public static class MSMethodUtils {
        /// <summary>
        /// Written first and checked first on load; a mismatch raises MSDMarkException.
        /// </summary>
        public const int Header = 27012021; // 27.01.2021
        /// <summary>
        /// Written as one byte; loading rejects any higher value but reads lower ones with the
        /// current layout.
        /// </summary>
        public const int Version = 0x0001;

        public static void SaveToBinStream(this DeviceMethod method, Stream stream) {
            // The usings are disposed innermost first. The writer closes the buffer, which flushes
            // into the gzip stream and closes it, ending the compressed data. leaveOpen true keeps
            // the caller's stream open.
            using (var gZipStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress, true))
            using (var buffer = gZipStream.GetBuffer())
            using (var binWriter = new BinaryWriter(buffer, Encoding.UTF8)) {
                binWriter.WriteMark(Header);
                binWriter.WriteEnum(Version);
                binWriter.Write(method.AnalysisTime);
                binWriter.Write(method.IsCentroid);
                binWriter.Write(method.SamplesPerMass);
                binWriter.Write(method.IonSourceTemperature);
                binWriter.Write(method.TransitionLineTemperature);
                binWriter.WriteEnum(method.CalibrationGas);
                // One bool flag, then the fields only when ionization is present.
                SaveChemicalIonization(binWriter, method.ChemicalIonization);
                // Прямой ввод
                binWriter.WriteArray(method.DirectInputIsoterms, isoterm => {
                    binWriter.Write(isoterm.Speed);
                    binWriter.Write(isoterm.Value);
                    binWriter.Write(isoterm.Time);
                });
                // Сегменты хроматограммы
                binWriter.WriteArray(method.Segments, segment => {
                    binWriter.Write(segment.BeginTime);
                    binWriter.Write(segment.IsCatodeOn);
                    binWriter.WriteDoubleQ(segment.EmissionCurrent);
                    binWriter.WriteDoubleQ(segment.Gain);
                    //сканы в сегментах
                    binWriter.WriteArray(segment.Scans, scan => {
                        binWriter.Write(scan.NumSegment);
                        binWriter.Write(scan.NumScanInGroup);
                        binWriter.Write(scan.NumScanInClassicMode);
                        binWriter.Write(scan.MinMass);
                        binWriter.Write(scan.MaxMass);
                        binWriter.Write(scan.IsSim);
                        binWriter.Write(scan.ScanLength);
                        binWriter.Write(scan.IsNegativeIons);
                        // A null SettingsId is written as an empty string, so it loads back as
                        // empty.
                        binWriter.WriteString(scan.SettingsId);
                    });
                });
                // Array of arrays: an outer ushort count, then each inner array with its own
                // count; elements are read back as UInt32.
                binWriter.WriteArray(method.MatchingIds, values => {
                    binWriter.WriteArray(values, binWriter.Write);
                });
            }
        }

        private static void SaveChemicalIonization(BinaryWriter binWriter, DeviceChemicalIonization ionization) {
            if (ionization.IsNull()) {
                binWriter.Write(false);
                return;
            }
            binWriter.Write(true);
            binWriter.WriteEnum(ionization.GasReagent);
            binWriter.WriteEnum(ionization.GasReagentInlet);
            binWriter.Write(ionization.GasReagentFlow);
        }

        private static DeviceChemicalIonization LoadChemicalIonization(BinaryReader binReader) {
            // Mirrors SaveChemicalIonization: a false flag means no block and gives null.
            if (binReader.ReadBoolean()) {
                return new DeviceChemicalIonization {
                    GasReagent = binReader.ReadEnum(),
                    GasReagentInlet = binReader.ReadEnum(),
                    GasReagentFlow = binReader.ReadDouble()
                };
            }
            return null;
        }

        public static DeviceMethod LoadFromBinStream(Stream stream) {
            using (var gZipStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress, true))
            using (var buffer = gZipStream.GetBuffer())
            using (var binReader = buffer.GetReader()) {
                binReader.CheckMark(Header);
                var version = binReader.ReadEnum();
                if (version > Version) {
                    throw new MSDataException($"Версия сохранённого метода = {version} максимальная поддерживаемая версия = {Version}");
                }
                // Object initializer members are evaluated top to bottom, so their order here is
                // the read order and must match SaveToBinStream.
                return new DeviceMethod {
                    AnalysisTime = binReader.ReadDouble(),
                    IsCentroid = binReader.ReadBoolean(),
                    SamplesPerMass = binReader.ReadDouble(),
                    IonSourceTemperature = binReader.ReadDouble(),
                    TransitionLineTemperature = binReader.ReadDouble(),
                    CalibrationGas = binReader.ReadEnum(),
                    ChemicalIonization = LoadChemicalIonization(binReader),
                    DirectInputIsoterms = binReader.ReadArray(() => new Isoterm {Speed = binReader.ReadDouble(), Value = binReader.ReadDouble(), Time = binReader.ReadDouble()}),
                    Segments = binReader.ReadArray(() => {
                        // Field order matches the segment lambda in SaveToBinStream;
                        // EmissionCurrent and Gain turn NaN back into null.
                        return new DeviceSegment {
                            BeginTime = binReader.ReadDouble(),
                            IsCatodeOn = binReader.ReadBoolean(),
                            EmissionCurrent = binReader.ReadDoubleQ(),
                            Gain = binReader.ReadDoubleQ(),
                            Scans = binReader.ReadArray(() => {
                                // Same field order as the scan lambda on write; SettingsId is read
                                // as a length-prefixed string.
                                return new DeviceScan {
                                    NumSegment = binReader.ReadUInt16(),
                                    NumScanInGroup = binReader.ReadUInt16(),
                                    NumScanInClassicMode = binReader.ReadUInt16(),
                                    MinMass = binReader.ReadDouble(),
                                    MaxMass = binReader.ReadDouble(),
                                    IsSim = binReader.ReadBoolean(),
                                    ScanLength = binReader.ReadDouble(),
                                    IsNegativeIons = binReader.ReadBoolean(),
                                    SettingsId = binReader.ReadString()
                                };
                            })
                        };
                    }),
                    MatchingIds = binReader.ReadArray(() => binReader.ReadArray(binReader.ReadUInt32))
                };
            }
        }
    }
}
