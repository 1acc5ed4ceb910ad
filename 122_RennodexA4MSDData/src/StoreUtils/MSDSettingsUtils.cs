/*
 * Converts instrument settings (A4MSDSettings) to and from a fixed binary layout, and builds an
 * acquisition configuration from them. A write begins with a top-level mark and a version byte. It
 * then emits the scalar fields, the direct-input block, the classic-mode block and the
 * TSimChina-mode block; each nested block starts with its own mark. Loading reads the same
 * sequence back in exactly that order, so the three save entry points (gzip-compressed,
 * uncompressed through MSBinaryWriter, and onto a caller's writer) and LoadFromReader must all
 * change together. LoadFromUnknownVersionStream falls back to MSDSettingsUtilsOld when the current
 * layout cannot be read, and CreateConfig walks the active mode to collect settings identifiers
 * and the session length.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Data.StoreUtils
{
    /// <summary>
    /// Holds no state: every method works only on its arguments, and the private load/save pairs
    /// below are shared by all public load and save paths.
    /// </summary>
    public static class MSDSettingsUtils
    {
        #region ДОПУСТИМЫЕ ПЕРЕМЕННЫЕ ЗНАЧЕНИЯ
        //=============================================================
        //17.04.18 Сохранение произвольной длины регистрации
        //16.07.18 Ионный источник, линия переноса
        //30.11.18 Добавление настроек ионизации
        //04.12.18 Добавление возможности прямого ввода
        //04.02.19 Добавление реактанта
        //09.10.20 Двойной эмиссионный линейный ток
        //25.01.20 Добавление тиков и существенных ионов
        //17.05.21 Добавление режима форсированного выделения гелия
        public const int MarkSettings = 25012021;

        /// <summary>
        /// Written as a single byte right after MarkSettings. LoadFromReader rejects any stored
        /// version above VersionLast and reads older or equal versions with the same field layout.
        /// </summary>
        public const int Version = 1; // Version 1               Добавление настроек выделения гелия
        /// <summary>
        /// Upper bound for the version check on load; because it is tied to Version, raising
        /// Version also raises what this code accepts.
        /// </summary>
        private const int VersionLast = Version;
        #endregion

        #region ДОПУСТИМЫЕ ПЕРЕМЕННЫЕ ЗНАЧЕНИЯ СОСТАВНЫХ ЧАСТЕЙ
        /// <summary>
        /// Block marks. Each is written at the start of its block and checked first when that block
        /// is read, so the writing and reading sides must use the same value.
        /// </summary>
        public const int MarkDirectInput = 1654;
        public const int MarkClassicMode = 67;
        public const int MarkTSimMode = 210125;
        public const int MarkTSimChinaMode = 2101251656;
        #endregion

        #region ФУНКЦИИ ЗАГРУЗКИ И СОХРАНЕНИЯ ПАРАМЕТРОВ ПРИБОРА
        /// <summary>
        /// Produces an independent copy by serializing into an in-memory compressed stream and
        /// reading it back, so only fields that SaveToBinStream writes survive the round trip.
        /// </summary>
        public static A4MSDSettings Clone(A4MSDSettings settings)
        {
            var stream = new MemoryStream();
            SaveToBinStream(settings, stream);
            // SaveToBinStream has already disposed its gzip stream, which completes the compressed
            // data, and left the memory stream open. Rewinding makes the reader start at the
            // settings mark.
            stream.Position = 0;
            A4MSDSettings clone = LoadFromBinStream(stream);
            // OldVersion is not part of the binary layout, so it is copied by hand; without this
            // line the clone would carry the default value.
            clone.OldVersion = settings.OldVersion;
            return clone;
        }

        public static A4MSDSettings LoadFromBinStream(Stream stream)
        {
            // leaveOpen is true, so the caller's stream stays open after this method and can still
            // be repositioned, as LoadFromUnknownVersionStream does.
            using (var gzStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress, true))
            using (var ms = MSUtilsCommon.GetBuffer(gzStream))
            using (var binReader = new BinaryReader(ms, System.Text.Encoding.UTF8))
            {
                // The reader uses UTF-8, the same encoding SaveToBinStream's writer uses, so
                // strings read back as they were written.
                return LoadFromReader(binReader);
            }
        }

        /// <summary>
        /// Reads fields in the exact order the three save methods write them. Scalar fields have no
        /// length prefixes, so one missing or extra read shifts every later value.
        /// </summary>
        public static A4MSDSettings LoadFromReader(BinaryReader binReader)
        {
            var settings = new A4MSDSettings();

            // The data must begin with MarkSettings. Any exception thrown anywhere in this method
            // is what makes LoadFromUnknownVersionStream switch to the old format.
            MSUtilsCommon.CheckMark(binReader, MarkSettings);

            //==============================================
            //19.02.18 Добавление версии структуры
            //==============================================
            Byte version = MSUtilsCommon.ReadEnum(binReader);
            // Example: with VersionLast = 1, a stored byte 2 throws MSDataException, while 0 or 1
            // continue. Beyond this check, the version value does not change how later fields are
            // read.
            if (version > VersionLast)
            {
                throw new MSDataException($"Версия сохранённых настроек = {version} максимальная поддерживаемая версия = {VersionLast}");
            }
            //==============================

            settings.IsFastScan = binReader.ReadBoolean();
            settings.AnalysisLengthType = MSUtilsCommon.ReadEnum(binReader);
            settings.UserAnalysisLength = binReader.ReadDouble();

            //16.07.18 Ионный источник, линия переноса
            settings.IonSourceTemp = binReader.ReadDouble();
            settings.TransferLineTemp = binReader.ReadDouble();
            //==============================================
            //30.11.18 Добавление настроек ионизации
            settings.IonizationType = MSUtilsCommon.ReadEnum(binReader);
            //04.02.19 Добавление реактанта
            settings.GasReagentType = MSUtilsCommon.ReadEnum(binReader);
            settings.GasReagentFlow = binReader.ReadDouble();
            settings.GasReagentInlet = MSUtilsCommon.ReadEnum(binReader);
            settings.CalibrationGasType = MSUtilsCommon.ReadEnum(binReader);
            //===============================================
            //04.12.18 Добавление возможности прямого ввода
            settings.ModeType = MSUtilsCommon.ReadEnum(binReader);
            // Both mode blocks are always in the stream, whatever ModeType holds; ModeType only
            // chooses which one CreateConfig uses.
            settings.DirectInput = LoadDirectInput(binReader);
            //===============================================
            settings.ClassicMode = LoadClassicMode(binReader);
            // The TSimChina block comes last, matching the final call in each save method.
            settings.TSimChinaMode = LoadTSimChinaMode(binReader);
            //===================================================

            return settings;
        }

        /// <summary>
        /// Попытаться загрузить старые параметры и поправить класс для совместимости со старыми прошивками.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static A4MSDSettings LoadFromUnknownVersionStream(Stream stream)
        {
            // Remembers where the settings start, so the old-format reader can retry from the same
            // place after the new-format attempt has consumed bytes.
            long position = stream.Position;
            // Any exception from the current-format load, including a version or mark mismatch,
            // leads to the old-format path. Exceptions thrown by the old reader itself are not
            // caught here.
            try
            {
                return LoadFromBinStream(stream);
            }
            catch (Exception)
            {
                // Requires a seekable stream; rewinding undoes whatever the gzip reader consumed.
                stream.Position = position;
                //Значит считаем с него информацию и конвертируем её в новый формат.
                A4MSDSettings settings = MSDSettingsUtilsOld.LoadFromStream(stream, null);
                if (settings != null && settings.ClassicMode != null)
                {
                    // Replaces the registration type produced by the old reader with Centroid on
                    // every old-format load. This is skipped when the reader returned null or no
                    // classic mode.
                    settings.ClassicMode.RegistrationType = RegistrationType.Centroid;//Старый всегда был MsScan (== 2).
                }
                return settings;
            }
        }

        /// <summary>
        /// Extension method that writes the gzip-compressed form read by LoadFromBinStream.
        /// DirectInput, ClassicMode and TSimChinaMode must all be non-null, since each is
        /// dereferenced while writing.
        /// </summary>
        public static void SaveToBinStream(this A4MSDSettings settings, Stream stream)
        {
            A4MSDSettings tmpSettings = settings;

            // leaveOpen is true, so the target stream stays open. The gzip data is finished when
            // the using block disposes the stream, so it is complete only after this method
            // returns.
            using (var gzStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress, true))
            using (var ms = MSUtilsCommon.GetBuffer(gzStream))
            using (var binWriter = new BinaryWriter(ms, System.Text.Encoding.UTF8))
            {
                // Must stay the first value written, because LoadFromReader checks it before
                // anything else.
                MSUtilsCommon.WriteMark(binWriter, MarkSettings);

                //==============================================
                //19.02.18 Добавление версии структуры
                //==============================================
                MSUtilsCommon.WriteEnum(binWriter, Version);
                //==============================
                binWriter.Write(tmpSettings.IsFastScan);
                MSUtilsCommon.WriteEnum(binWriter, tmpSettings.AnalysisLengthType);
                binWriter.Write(tmpSettings.UserAnalysisLength);
                //16.07.18 Ионный источник, линия переноса
                binWriter.Write(tmpSettings.IonSourceTemp);
                binWriter.Write(tmpSettings.TransferLineTemp);
                //==============================================
                //30.11.18 Добавление настроек ионизации
                MSUtilsCommon.WriteEnum(binWriter, tmpSettings.IonizationType);
                //04.02.19 Добавление реактанта
                MSUtilsCommon.WriteEnum(binWriter, tmpSettings.GasReagentType);
                binWriter.Write(tmpSettings.GasReagentFlow);
                MSUtilsCommon.WriteEnum(binWriter, tmpSettings.GasReagentInlet);
                MSUtilsCommon.WriteEnum(binWriter, tmpSettings.CalibrationGasType);
                //===============================================
                //04.12.18 Добавление возможности прямого ввода
                MSUtilsCommon.WriteEnum(binWriter, tmpSettings.ModeType);
                SaveDirectInput(binWriter, tmpSettings.DirectInput);
                //===============================================
                SaveClassicMode(binWriter, tmpSettings.ClassicMode);
                SaveTSimChinaMode(binWriter, tmpSettings.TSimChinaMode);
                //===================================================
            }
        }
        /// <summary>
        /// Writes the same layout without compression through an MSBinaryWriter over the caller's
        /// stream. LoadFromBinStream expects gzip data, so this output has to be read through
        /// LoadFromReader instead.
        /// </summary>
        public static void SaveToBinStreamUncompressed(A4MSDSettings settings, Stream stream)
        {
            A4MSDSettings tmpSettings = settings;

            using (var ms = new MSBinaryWriter(stream))
            {
                MSUtilsCommon.WriteMark(ms, MarkSettings);

                //==============================================
                //19.02.18 Добавление версии структуры
                //==============================================
                MSUtilsCommon.WriteEnum(ms, Version);
                //==============================
                ms.Write(tmpSettings.IsFastScan);
                MSUtilsCommon.WriteEnum(ms, tmpSettings.AnalysisLengthType);
                ms.Write(tmpSettings.UserAnalysisLength);
                //16.07.18 Ионный источник, линия переноса
                ms.Write(tmpSettings.IonSourceTemp);
                ms.Write(tmpSettings.TransferLineTemp);
                //==============================================
                //30.11.18 Добавление настроек ионизации
                MSUtilsCommon.WriteEnum(ms, tmpSettings.IonizationType);
                //04.02.19 Добавление реактанта
                MSUtilsCommon.WriteEnum(ms, tmpSettings.GasReagentType);
                ms.Write(tmpSettings.GasReagentFlow);
                MSUtilsCommon.WriteEnum(ms, tmpSettings.GasReagentInlet);
                MSUtilsCommon.WriteEnum(ms, tmpSettings.CalibrationGasType);
                //===============================================
                //04.12.18 Добавление возможности прямого ввода
                MSUtilsCommon.WriteEnum(ms, tmpSettings.ModeType);
                SaveDirectInput(ms, tmpSettings.DirectInput);
                //===============================================
                SaveClassicMode(ms, tmpSettings.ClassicMode);
                SaveTSimChinaMode(ms, tmpSettings.TSimChinaMode);
                //===================================================
            }
        }

        /// <summary>
        /// Writes the layout onto a writer the caller owns and neither disposes nor flushes it. The
        /// caller decides on compression and encoding, and can write more data after it.
        /// </summary>
        public static void SaveToWriter(A4MSDSettings settings, BinaryWriter binWriter)
        {
            A4MSDSettings tmpSettings = settings;

            MSUtilsCommon.WriteMark(binWriter, MarkSettings);

            //==============================================
            //19.02.18 Добавление версии структуры
            //==============================================
            MSUtilsCommon.WriteEnum(binWriter, Version);
            //==============================
            binWriter.Write(tmpSettings.IsFastScan);
            MSUtilsCommon.WriteEnum(binWriter, tmpSettings.AnalysisLengthType);
            binWriter.Write(tmpSettings.UserAnalysisLength);
            //16.07.18 Ионный источник, линия переноса
            binWriter.Write(tmpSettings.IonSourceTemp);
            binWriter.Write(tmpSettings.TransferLineTemp);
            //==============================================
            //30.11.18 Добавление настроек ионизации
            MSUtilsCommon.WriteEnum(binWriter, tmpSettings.IonizationType);
            //04.02.19 Добавление реактанта
            MSUtilsCommon.WriteEnum(binWriter, tmpSettings.GasReagentType);
            binWriter.Write(tmpSettings.GasReagentFlow);
            MSUtilsCommon.WriteEnum(binWriter, tmpSettings.GasReagentInlet);
            MSUtilsCommon.WriteEnum(binWriter, tmpSettings.CalibrationGasType);
            //===============================================
            //04.12.18 Добавление возможности прямого ввода
            MSUtilsCommon.WriteEnum(binWriter, tmpSettings.ModeType);
            SaveDirectInput(binWriter, tmpSettings.DirectInput);
            //===============================================
            SaveClassicMode(binWriter, tmpSettings.ClassicMode);
            SaveTSimChinaMode(binWriter, tmpSettings.TSimChinaMode);
            //===================================================
        }

        #region Поблочное чтение и запись данных

        /// <summary>
        /// Reads the direct-input block: mark, type and use flag, then an isoterm array whose
        /// elements are three doubles each, in Speed, Value, Time order.
        /// </summary>
        private static DirectInput LoadDirectInput(BinaryReader binReader)
        {
            MSUtilsCommon.CheckMark(binReader, MarkDirectInput);
            return new DirectInput
            {
                Type = MSUtilsCommon.ReadEnum(binReader),
                IsUse = binReader.ReadBoolean(),
                Isoterms = MSUtilsCommon.ReadArray(binReader, () =>
                {
                    return new Isoterm
                    {
                        Speed = binReader.ReadDouble(),
                        Value = binReader.ReadDouble(),
                        Time = binReader.ReadDouble()
                    };
                })
            };
        }

        /// <summary>
        /// Mirror of LoadDirectInput. Every isoterm must be written as exactly three doubles, or
        /// every later block will be misread.
        /// </summary>
        private static void SaveDirectInput(BinaryWriter binWriter, DirectInput input)
        {
            binWriter.Write(MarkDirectInput);
            MSUtilsCommon.WriteEnum(binWriter, input.Type);
            binWriter.Write(input.IsUse);
            MSUtilsCommon.WriteArray(binWriter, input.Isoterms, isoterm =>
            {
                binWriter.Write(isoterm.Speed);
                binWriter.Write(isoterm.Value);
                binWriter.Write(isoterm.Time);
            });
        }
        #endregion
        #endregion

        #region ФУНКЦИИ ЗАГРУЗКИ И СОХРАНЕНИЯ СТРУКТУРЫ "КЛАССИЧЕСКИЙ РЕЖИМ"
        /// <summary>
        /// Reads the registration type, then a nested array. Each segment holds the base segment
        /// fields, a name, a begin time and its own scan array, read element by element through the
        /// factories passed to ReadArray.
        /// </summary>
        private static ClassicMode LoadClassicMode(BinaryReader binReader)
        {
            MSUtilsCommon.CheckMark(binReader, MarkClassicMode);

            return new ClassicMode
            {
                RegistrationType = MSUtilsCommon.ReadEnum(binReader),//25.01.20 Добавление тиков и существенных ионов
                Segments = MSUtilsCommon.ReadArray(binReader, () =>
                {
                    Segment seg = new Segment();
                    // The base segment fields come before the name, the same order SaveClassicMode
                    // writes them through SaveBaseSegment.
                    LoadBaseSegment(binReader, seg);//03.09.20 Унификация свойств 
                    seg.Name = binReader.ReadString();
                    seg.BeginTime = binReader.ReadDouble();
                    seg.Scans = MSUtilsCommon.ReadArray(binReader, () =>
                    {
                        return LoadSetupScan(binReader);
                    });

                    return seg;
                })
            };
        }

        private static void SaveClassicMode(BinaryWriter binWriter, ClassicMode classicMode)
        {
            MSUtilsCommon.WriteMark(binWriter, MarkClassicMode);

            MSUtilsCommon.WriteEnum(binWriter, classicMode.RegistrationType);//25.01.20 Добавление тиков и существенных ионов

            MSUtilsCommon.WriteArray(binWriter, classicMode.Segments, segment =>
            {
                SaveBaseSegment(binWriter, segment);//03.09.20 Унификация свойств 
                MSUtilsCommon.WriteString(binWriter, segment.Name);
                // CreateConfig uses BeginTime + 1 as the minimum session length needed for this
                // segment.
                binWriter.Write(segment.BeginTime);  //в мс

                MSUtilsCommon.WriteArray(binWriter, segment.Scans, scan =>
                {
                    SaveSetupScan(binWriter, scan);
                });
            });
        }
        #endregion

        #region ФУНКЦИИ ЗАГРУЗКИ И СОХРАНЕНИЯ СТРУКТУР "СКАН"
        //===================================================
        //03.09.20 Унификация свойств 
        private static SetupScan LoadSetupScan(BinaryReader binReader)
        {
            // A setup scan is a base setup scan followed by its Type enum; this layout serves both
            // classic-mode scans and tik scans.
            var scan = new SetupScan();
            LoadBaseSetupScan(binReader, scan);
            scan.Type = MSUtilsCommon.ReadEnum(binReader);
            return scan;
        }

        private static void SaveSetupScan(BinaryWriter binWriter, SetupScan scan)
        {
            SaveBaseSetupScan(binWriter, scan);
            MSUtilsCommon.WriteEnum(binWriter, scan.Type);
        }

        /// <summary>
        /// Layout shared by SetupScan and TSimScan: name, polarity, settings id, then the
        /// elementary scan array. Derived scan kinds append their own fields after it.
        /// </summary>
        private static void LoadBaseSetupScan(BinaryReader binReader, BaseSetupScan scan)
        {
            scan.Name = binReader.ReadString();
            scan.PolarityType = MSUtilsCommon.ReadEnum(binReader);
            // SettingsId is the key that CreateConfig collects into its polarity lists.
            scan.SettingsId = binReader.ReadString();
            scan.ElementaryScans = LoadElementaryScans(binReader);
        }

        private static void SaveBaseSetupScan(BinaryWriter binWriter, BaseSetupScan scan)
        {
            MSUtilsCommon.WriteString(binWriter, scan.Name);
            MSUtilsCommon.WriteEnum(binWriter, scan.PolarityType);
            MSUtilsCommon.WriteString(binWriter, scan.SettingsId);
            SaveElementaryScans(binWriter, scan.ElementaryScans);
        }

        /// <summary>
        /// Each elementary scan is three doubles, in Mass, MassOrSimWidth, ScanLength order.
        /// </summary>
        private static ElementaryScan[] LoadElementaryScans(BinaryReader binReader)
        {
            return MSUtilsCommon.ReadArray(binReader, () =>
            {
                ElementaryScan v = new ElementaryScan();
                v.Mass = binReader.ReadDouble();
                v.MassOrSimWidth = binReader.ReadDouble();
                v.ScanLength = binReader.ReadDouble(); //в мс
                return v;
            });
        }

        private static void SaveElementaryScans(BinaryWriter binWriter, ElementaryScan[] scans)
        {
            MSUtilsCommon.WriteArray(binWriter, scans, scan =>
            {
                binWriter.Write(scan.Mass);
                binWriter.Write(scan.MassOrSimWidth);
                binWriter.Write(scan.ScanLength); //в мс
            });
        }
        #endregion

        #region ФУНКЦИИ ЗАГРУЗКИ И СОХРАНЕНИЯ СТРУКТУР "СЕГМЕНТ""
        /// <summary>
        /// Reads five fields in fixed order: cathode flag, custom-emission flag, emission current,
        /// custom-gain flag and gain. The values are read whatever the flags hold.
        /// </summary>
        private static void LoadBaseSegment(BinaryReader binReader, BaseSegment segment)
        {
            //09.10.20 Двойной эмиссионный линейный ток
            segment.IsCatodeOn = binReader.ReadBoolean();
            segment.IsCustomEmissionCurrent = binReader.ReadBoolean();
            segment.EmissionCurrent = binReader.ReadDouble();
            segment.IsCustomGain = binReader.ReadBoolean();
            segment.Gain = binReader.ReadDouble();
        }
        /// <summary>
        /// Writes current and gain even when the custom flags are false, which keeps this block a
        /// fixed length.
        /// </summary>
        private static void SaveBaseSegment(BinaryWriter binWriter, BaseSegment segment)
        {
            //09.10.20 Двойной эмиссионный линейный ток
            binWriter.Write(segment.IsCatodeOn);
            binWriter.Write(segment.IsCustomEmissionCurrent);
            binWriter.Write(segment.EmissionCurrent);
            binWriter.Write(segment.IsCustomGain);
            binWriter.Write(segment.Gain);
        }
        #endregion

        #region ФУНКЦИИ ЗАГРУЗКИ И СОХРАНЕНИЯ СТРУКТУР "ТИК"
        //25.01.20 Добавление тиков и существенных ионов
        private static void LoadBaseTikMode(BinaryReader binReader, BaseTikMode baseTik)
        {
            // Tik settings shared by TSimMode and TSimChinaMode: a use flag, a time, then an array
            // of setup scans in the same layout as classic scans.
            baseTik.UseTik = binReader.ReadBoolean();
            // ReadDoubleQ must stay paired with WriteDoubleQ in SaveBaseTikMode, because
            // MSUtilsCommon defines the stored form of this value.
            baseTik.TikTime = MSUtilsCommon.ReadDoubleQ(binReader);
            baseTik.Tik = MSUtilsCommon.ReadArray(binReader, () =>
            {
                return LoadSetupScan(binReader);
            });
        }

        private static void SaveBaseTikMode(BinaryWriter binWriter, BaseTikMode baseTik)
        {
            binWriter.Write(baseTik.UseTik);
            MSUtilsCommon.WriteDoubleQ(binWriter, baseTik.TikTime);
            MSUtilsCommon.WriteArray(binWriter, baseTik.Tik, scan =>
            {
                SaveSetupScan(binWriter, scan);
            });
        }
        #endregion

        #region ФУНКЦИИ ЗАГРУЗКИ И СОХРАНЕНИЯ СТРУКТУРЫ "СУЩЕСТВЕННЫЕ ИОНЫ"
        //25.01.20 Добавление тиков и существенных ионов
        private static TSimMode LoadTSimMode(BinaryReader binReader)
        {
            // Block order: mark, base segment, tik settings, desired scan length, then scans that
            // extend the base setup scan with a retention time and a window width.
            MSUtilsCommon.CheckMark(binReader, MarkTSimMode);

            var retval = new TSimMode();
            LoadBaseSegment(binReader, retval);
            LoadBaseTikMode(binReader, retval);
            retval.WishScanLength = binReader.ReadDouble();
            retval.Scans = MSUtilsCommon.ReadArray(binReader, () =>
            {
                var scan = new TSimScan();
                LoadBaseSetupScan(binReader, scan);
                scan.RetentionTime = binReader.ReadDouble();
                scan.WindowWidth = binReader.ReadDouble();
                return scan;
            });
            return retval;
        }

        private static void SaveTSimMode(BinaryWriter binWriter, TSimMode tSimMode)
        {
            MSUtilsCommon.WriteMark(binWriter, MarkTSimMode);
            SaveBaseSegment(binWriter, tSimMode);
            SaveBaseTikMode(binWriter, tSimMode);
            binWriter.Write(tSimMode.WishScanLength);
            MSUtilsCommon.WriteArray(binWriter, tSimMode.Scans, simScan =>
            {
                SaveBaseSetupScan(binWriter, simScan);
                binWriter.Write(simScan.RetentionTime);
                binWriter.Write(simScan.WindowWidth);
            });
        }
        #endregion

        #region ФУНКЦИИ ЗАГРУЗКИ И СОХРАНЕНИЯ СТРУКТУРЫ "СУЩЕСТВЕННЫЕ ИОНЫ КИТАЙ"
        //17.05.21 Добавление режима форсированного выделения гелия
        private static TSimChinaMode LoadTSimChinaMode(BinaryReader binReader)
        {
            // Unlike classic mode, one SettingsId and one polarity apply to the whole mode.
            // Individual scans store only a name, a retention time, a window width and a mass
            // list.
            MSUtilsCommon.CheckMark(binReader, MarkTSimChinaMode);

            var retval = new TSimChinaMode();
            LoadBaseSegment(binReader, retval);
            LoadBaseTikMode(binReader, retval);
            retval.MinSegmentLength = binReader.ReadDouble();
            retval.SimLength = binReader.ReadDouble();
            retval.SettingsId = binReader.ReadString();
            retval.PolarityType = MSUtilsCommon.ReadEnum(binReader);

            retval.Scans = MSUtilsCommon.ReadArray(binReader, () =>
            {
                return new TSimChinaScan()
                {
                    Name = binReader.ReadString(),
                    RetentionTime = binReader.ReadDouble(),
                    WindowWidth = binReader.ReadDouble(),
                    Masses = MSUtilsCommon.ReadArray(binReader, () =>
                    {
                        // Each mass is a bare double; the number of masses comes from the array
                        // framing handled by ReadArray.
                        return binReader.ReadDouble();
                    })
                };
            });
            return retval;
        }

        private static void SaveTSimChinaMode(BinaryWriter binWriter, TSimChinaMode tSimChinaMode)
        {
            MSUtilsCommon.WriteMark(binWriter, MarkTSimChinaMode);
            SaveBaseSegment(binWriter, tSimChinaMode);
            SaveBaseTikMode(binWriter, tSimChinaMode);
            binWriter.Write(tSimChinaMode.MinSegmentLength);
            binWriter.Write(tSimChinaMode.SimLength);
            MSUtilsCommon.WriteString(binWriter, tSimChinaMode.SettingsId);
            MSUtilsCommon.WriteEnum(binWriter, tSimChinaMode.PolarityType);

            // Mass lists are written as nested arrays, one per scan, matching the inner ReadArray
            // in LoadTSimChinaMode.
            MSUtilsCommon.WriteArray(binWriter, tSimChinaMode.Scans, simChinaScan =>
            {
                MSUtilsCommon.WriteString(binWriter, simChinaScan.Name);
                binWriter.Write(simChinaScan.RetentionTime);
                binWriter.Write(simChinaScan.WindowWidth);
                MSUtilsCommon.WriteArray(binWriter, simChinaScan.Masses, value =>
                {
                    binWriter.Write(value);
                });
            });
        }
        #endregion

        #region ДОПОЛНИТЕЛЬНЫЕ ФУНКЦИИ
        /// <summary>
        /// Builds an MSConfig from the settings: a chemical-ionisation flag, direct-input flags,
        /// settings ids grouped by ionisation and polarity, and a session length at least as long
        /// as the active mode needs. settings.DirectInput and the mode object selected by ModeType
        /// must be non-null.
        /// </summary>
        public static MSConfig CreateConfig(A4MSDSettings settings)
        {
            MSConfig msConfig = new MSConfig();
            //30.11.18 Добавление настроек ионизации
            msConfig.ChemicalIonisationPresent = settings.IonizationType == IonizationType.CI;
            //04.12.18 Следующие свойства необходимы для формирования настроек ПО сбора данных
            msConfig.DirectInputPresent = settings.DirectInput.IsUse;
            msConfig.DirectInputType = settings.DirectInput.Type;

            //=============================================================================
            //17.04.18 Добавление длины регистрации
            double SessionTime = MSDSettingsHelper.GetAnalysisTime(settings, -1d);
            List<string> positiveChemicalList = new List<string>();
            List<string> negativeChemicalList = new List<string>();
            List<string> positiveElectronList = new List<string>();
            List<string> negativeElectronList = null;
            const int CI = IonizationType.CI;

            // With CI the positive ids go to the chemical list, otherwise to the electron list.
            var elementScanPositiveList = settings.IonizationType == CI ? positiveChemicalList : positiveElectronList;
            var elementScanNegativeList = settings.IonizationType == CI ? negativeChemicalList : positiveElectronList;

            //Длина регистрации
            switch (settings.ModeType)
            {
                // Only Classic and TSimChina add ids or length. Any other ModeType leaves the
                // lists empty and SessionTime as the helper returned it.
                case ModeType.Classic: //Классический
                    foreach (Segment segment in settings.ClassicMode.Segments)
                    {
                        // Example: the helper returns 300 and segments begin at 0 and 500. 0 + 1
                        // does not raise it, while 500 + 1 raises it to 501.
                        double timeSeg = segment.BeginTime + 1;
                        if (SessionTime < timeSeg)
                            SessionTime = timeSeg;

                        foreach (var scan in segment.Scans)
                        {
                            // Classic scans carry their own polarity, so one segment can feed both
                            // lists; AddUnique keeps each id only once per list.
                            if ((scan.PolarityType == PolarityType.Positive))
                                AddUnique(elementScanPositiveList, scan.SettingsId);
                            else
                                AddUnique(elementScanNegativeList, scan.SettingsId);
                        }
                    }
                    break;
                case ModeType.TSimChina: //Существенный ион (Китай)
                    TSimChinaMode simChinaMode = settings.TSimChinaMode;
                    // The mode-wide settings id is added first, then each tik scan's id according
                    // to its own polarity.
                    if (simChinaMode.PolarityType == PolarityType.Positive)
                        AddUnique(elementScanPositiveList, simChinaMode.SettingsId);
                    else
                        AddUnique(elementScanNegativeList, simChinaMode.SettingsId);

                    //25.01.20 Добавление тика
                    foreach (var scan in simChinaMode.Tik)
                    {
                        if ((scan.PolarityType == PolarityType.Positive))
                            AddUnique(elementScanPositiveList, scan.SettingsId);
                        else
                            AddUnique(elementScanNegativeList, scan.SettingsId);
                    }

                    //14.11.20 BUG #3035 Минимальная длина сегмента != 0
                    foreach (var scan in simChinaMode.Scans)
                    {
                        // Example: a scan at retention time 10 with window width 2 needs 12, so
                        // SessionTime rises to 12 if it was lower. The largest retention time plus
                        // window wins.
                        double timeWin = scan.RetentionTime + scan.WindowWidth;
                        if (timeWin > SessionTime)
                            SessionTime = timeWin;
                    }
                    break;
            }

            // The argument order here is electron positive, electron negative, chemical positive,
            // chemical negative.
            msConfig.FillSettings(positiveElectronList, negativeElectronList, positiveChemicalList, negativeChemicalList);

            // The converter ignores its ScanParam and returns zero for both the default emission
            // current and the default gain.
            msConfig.Converter = (ScanParam a) => //RevisionNumber = 2 
            {
                ConverterResult retVal = new ConverterResult();
                retVal.DefEmmissionCurrent = 0;
                retVal.DefGain = 0;
                return retVal;
            };
            
            // Set unconditionally, whatever the settings contain.
            msConfig.AdminMode = true; //RevisionNumber = 3
            msConfig.SessionTime = SessionTime; //RevisionNumber = 5
            return msConfig;
        }

        /// <summary>
        /// A linear Contains check keeps the list free of duplicates and in first-seen order.
        /// </summary>
        private static void AddUnique(List<string> list, string item)
        {
            if (!list.Contains(item)) list.Add(item);
        }
        #endregion
    }
}
