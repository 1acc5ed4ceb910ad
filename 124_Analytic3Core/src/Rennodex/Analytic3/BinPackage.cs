/*
 * Saves a chromatogram package to a compressed binary file beside a given file name and reads it
 * back, returning null when that file is missing or cannot be read. SavePackageEx serializes the
 * package into memory through the Save* helpers, compresses it with Zipper and writes it under the
 * changed extension; LoadPackageEx opens that file, decompresses it and walks the Load* helpers in
 * the same order. The format has no header, version or field names: values are written one after
 * another by stream extension methods and read back by position, so each Save* method and its
 * Load* twin must stay in step. The package's main chromatogram is written in full form, while
 * each chromatogram in its list is written in a reduced form without instrument text, processing
 * settings, markers and the extra per-peak data. Collections are prefixed with a count, and
 * polymorphic values (extra values and calibration functions) with a one-byte tag from the private
 * enums.
 */
using System;
using System.IO;
using System.Threading;

namespace Rennodex.Analytic3
{
    using Rennodex.Chromatogram.Model;

    /// <summary>
    /// Сохранение и загрузка "хроматограммы" в бинарном файле
    /// </summary>
    public static class BinPackage
    {
        // расширение быстрого файла
        private const string FastExtension = "fhrx";

        /// <summary>
        /// Получить имя файла заменой расширения
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <returns>Имя файла</returns>
        public static string GetFastFileName(string fileName)
        {
            // Example: "runs\a.chrx" becomes "runs\a.fhrx", and "runs\a" with no extension becomes
            // "runs\a.fhrx". Save and load both pass through here, so they always agree on the
            // target file.
            return Path.ChangeExtension(fileName, FastExtension);
        }

        /// <summary>
        /// Сохранение "хроматограммы"
        /// </summary>
        /// <param name="chromatogramPackage">"Хроматограмма"</param>
        /// <param name="fileName">Имя файла</param>
        public static void SavePackageEx(ChromatogramPackage chromatogramPackage, string fileName)
        { // сохранение "хроматограммы"
            // The whole package is serialized into memory first, so the file on disk is only
            // opened and overwritten after SavePackage has finished without throwing. Exceptions
            // are not caught here, unlike in LoadPackageEx, and reach the caller.
            using (MemoryStream resultStream = new MemoryStream())
            { // сохранение без сжатия
                // SavePackage leaves the stream positioned at its end, which is why the rewind
                // below is needed before the data is handed to the compressor.
                SavePackage(chromatogramPackage, resultStream);
                // перемотка в начало перед сжатием
                resultStream.Position = 0;
                // сжатие
                MemoryStream compressStream = Zipper.CompressStream(resultStream) as MemoryStream;
                // сохранение результата
                using (FileStream finStream = new FileStream(GetFastFileName(fileName), FileMode.Create,
                    FileAccess.Write, FileShare.Read))
                {
                    finStream.SetLength(0);
                    // MemoryStream.WriteTo copies the entire buffer no matter where the stream's
                    // Position is, so no rewind is needed after compression.
                    compressStream.WriteTo(finStream);
                }
            }
        }

        /// <summary>
        /// Загрузка "хроматограммы"
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <returns>"Хроматограмма"</returns>
        public static ChromatogramPackage LoadPackageEx(string fileName)
        { // загрузка "хроматограммы"
            // Every failure on the way, including an unreadable archive, a truncated stream or an
            // unknown type tag, ends in the catch below and yields null, just like a missing file,
            // so a caller cannot tell the two apart.
            try
            { // обработка ошибок
                // The caller passes the name of the main file; the fast name is derived the same
                // way SavePackageEx derives it.
                string fn = GetFastFileName(fileName);
                if (!File.Exists(fn))
                { // НЕ найден быстрый файл - ненужно
                    return null;
                }

                // FileShare.ReadWrite lets this open succeed even while SavePackageEx still holds
                // the file for writing with FileShare.Read; data read at that moment may be
                // incomplete, which then surfaces as an exception and a null result.
                using (FileStream fs = new FileStream(fn, FileMode.Open,
                    FileAccess.Read, FileShare.ReadWrite))
                { // распаковка файла
                    // If the decompressed stream is not a MemoryStream, the cast gives null, the
                    // first read in LoadPackage throws, and the catch turns that into null.
                    MemoryStream unzipedStream = Zipper.DecompressStream(fs) as MemoryStream;
                    // загрузка
                    return LoadPackage(unzipedStream);
                }
            }
            catch (Exception)
            { // не загружается "молния"
                return null;
            }
        }

        // сохранение "хроматограммы"
        private static void SavePackage(ChromatogramPackage package, Stream stream)
        {
            // Package layout: the main chromatogram in full form, then the number of listed
            // chromatograms, then each of them in reduced form. LoadPackage reads exactly this
            // sequence.
            SaveChromatrogram(package.Chromatogram, stream, true);
            
            // The count comes before the items so the loader knows how many reduced chromatograms
            // to read; an empty list is just a zero count with nothing after it.
            stream.WriteCount(package.Chromatograms.Count);
            foreach (Chromatogram it in package.Chromatograms)
            {
                SaveChromatrogram(it, stream, false);
            }
        }

        // загрузка "хроматограммы"
        private static ChromatogramPackage LoadPackage(Stream stream)
        {
            // A fresh package is created and its own Chromatogram instance is filled in place
            // rather than replaced.
            ChromatogramPackage package = new ChromatogramPackage();

            Chromatogram chromatogram = package.Chromatogram;
            // full must be true here because SavePackage wrote the main chromatogram in full form;
            // with false, the loader would skip fields that are in the stream and misread
            // everything after them.
            LoadChromatogram(ref chromatogram, stream, true);
            
            // The number of listed chromatograms follows directly after the main one.
            int count = stream.ReadCount();
            for (int len = 0; len < count; len++)
            {
                // A new object on each pass gives every list entry its own chromatogram.
                chromatogram = new Chromatogram();
                LoadChromatogram(ref chromatogram, stream, false);
                package.Chromatograms.Add(chromatogram);
            }

            return package;
        }

        // сохранение хроматограммы
        private static void SaveChromatrogram(Chromatogram chromatogram, Stream stream, bool full)
        {
            // Field order here is the file format; LoadChromatogram reads the same fields in the
            // same order. The purpose enum is stored in one byte, so only values 0 to 255
            // round-trip.
            stream.WriteUByte((byte)chromatogram.Purpose);
            stream.WriteDouble(chromatogram.AmbientPressure);
            stream.WriteDouble(chromatogram.AmbientTemperature);
            // Only the tick count is stored, so DateTimeKind is not kept and the loaded date comes
            // back with Kind Unspecified.
            stream.WriteLong(chromatogram.AnalyseDate.Ticks);
            stream.WriteString(chromatogram.Comment);
            stream.WriteString(chromatogram.Name);
            stream.WriteInt(chromatogram.Number);
            stream.WriteString(chromatogram.Parent);
            stream.WriteBool(chromatogram.IsMethod);
            stream.WriteBool(chromatogram.IsReject);
            stream.WriteString(chromatogram.User);
            stream.WriteInt(chromatogram.Revision);
            // The sample block is written in both full and reduced form.
            SaveChromatogramSample(chromatogram.Sample, stream);
            
            // This block is present only in the main chromatogram's record, so a reduced record
            // goes straight from the sample to the extras.
            if (full)
            { // сохранение указанных данных
                stream.WriteString(chromatogram.Instrument);
                stream.WriteString(chromatogram.InstrumentXml);
                SaveProcessCalibration(chromatogram.ProcessCalibration, stream);
                SaveProcessIdentification(chromatogram.ProcessIdentification, stream);
                SaveProcessIntegration(chromatogram.ProcessIntegration, stream);
                SaveProcessQuantitation(chromatogram.ProcessQuantitation, stream);
                SaveProcesses(chromatogram.Processes, stream);
            }

            // Extras and channels are written in both forms; the channel writer gets the flag so
            // it can leave out peak details and markers in reduced form.
            SaveExtras(chromatogram.Extras, stream);
            SaveChannels(chromatogram.Channels, stream, full);
        }

        // загрузка хроматограммы
        private static void LoadChromatogram(ref Chromatogram chromatogram,
            Stream stream, bool full)
        {
            // Reads mirror SaveChromatrogram field by field; adding, removing or reordering a
            // value in one without the other shifts every later read.
            chromatogram.Purpose = (ChromatogramPurpose)stream.ReadUByte();
            chromatogram.AmbientPressure = stream.ReadDouble();
            chromatogram.AmbientTemperature = stream.ReadDouble();
            // new DateTime(long) yields Kind Unspecified; a tick count outside the valid range
            // throws ArgumentOutOfRangeException, which LoadPackageEx turns into null.
            chromatogram.AnalyseDate = new DateTime(stream.ReadLong());

            chromatogram.Comment = stream.ReadString();
            chromatogram.Name = stream.ReadString();
            chromatogram.Number = stream.ReadInt();
            chromatogram.Parent = stream.ReadString();
            chromatogram.IsMethod = stream.ReadBool();
            chromatogram.IsReject = stream.ReadBool();
            chromatogram.User = stream.ReadString();
            chromatogram.Revision = stream.ReadInt();
            ChromatogramSample sample = chromatogram.Sample;
            // Sample fields are loaded into the chromatogram's existing sample object taken from
            // the property above.
            LoadChromatogramSample(ref sample, stream);

            // Read only when full is true, matching the block SaveChromatrogram writes only for
            // the main chromatogram.
            if (full)
            { // загрузка указанных данных
                chromatogram.Instrument = stream.ReadString();
                chromatogram.InstrumentXml = stream.ReadString();
                ProcessCalibration processCalibration =
                    chromatogram.ProcessCalibration;
                // Each processing settings object is read in the same order as written:
                // calibration, identification, integration, quantitation, then the list of
                // processes.
                LoadProcessCalibration(ref processCalibration, stream);
                ProcessIdentification processIdentification =
                    chromatogram.ProcessIdentification;
                LoadProcessIdentification(ref processIdentification, stream);
                ProcessIntegration processIntegration =
                    chromatogram.ProcessIntegration;
                LoadProcessIntegration(ref processIntegration, stream);
                ProcessQuantitation processQuantitation =
                    chromatogram.ProcessQuantitation;
                LoadProcessQuantitation(ref processQuantitation, stream);
                Processes processes = chromatogram.Processes;
                LoadProcesses(ref processes, stream);
            }

            // Extras and channels follow in both forms, as in the writer.
            Extras extras = chromatogram.Extras;
            LoadExtras(ref extras, stream);
            Channels channels = chromatogram.Channels;
            // The same full flag is passed on so peaks and markers skip exactly what the saver
            // skipped.
            LoadChannels(ref channels, stream, full);
        }

        // сохранение параметров калибровки
        private static void SaveProcessCalibration(ProcessCalibration processCalibration,
            Stream stream)
        {
            // Calibration settings take two bytes' worth of values in stream terms: a bool flag
            // followed by the method enum stored as a single byte.
            stream.WriteBool(processCalibration.CheckSignificance);
            stream.WriteUByte((byte)processCalibration.Method);
        }

        // загрузка параметров калибровки
        private static void LoadProcessCalibration(ref ProcessCalibration processCalibration,
            Stream stream)
        {
            // Read order must match SaveProcessCalibration: flag first, then the method byte cast
            // back to the enum.
            processCalibration.CheckSignificance = stream.ReadBool();
            processCalibration.Method = (CalibrationMethod)stream.ReadUByte();
        }

        // сохранение параметра идентификации
        private static void SaveProcessIdentification(ProcessIdentification processIdentification,
            Stream stream)
        {
            // Identification settings: the dead time double, then the index enum byte, the
            // remove-unknowns flag and the two window enum bytes.
            stream.WriteDouble(processIdentification.DeadTime);
            stream.WriteUByte((byte)processIdentification.Index);
            stream.WriteBool(processIdentification.RemoveUnknowns);
            stream.WriteUByte((byte)processIdentification.Reper);
            stream.WriteUByte((byte)processIdentification.Usual);
        }

        // загрузка параметра идентификации
        private static void LoadProcessIdentification(ref ProcessIdentification processIdentification,
            Stream stream)
        {
            // Each byte is cast straight back to its enum; no range check is done, so an
            // unexpected byte gives an enum value with no named member.
            processIdentification.DeadTime = stream.ReadDouble();
            processIdentification.Index = (IdentificationIndex)stream.ReadUByte();
            processIdentification.RemoveUnknowns = stream.ReadBool();
            processIdentification.Reper = (IdentificationWindow)stream.ReadUByte();
            processIdentification.Usual = (IdentificationWindow)stream.ReadUByte();
        }

        // сохранение параметров интегрирования
        private static void SaveProcessIntegration(ProcessIntegration processIntegration,
            Stream stream)
        {
            // Integration settings: ten doubles from Width1 to MinWidth, then the DisableEvents
            // flag and the template enum as one byte.
            stream.WriteDouble(processIntegration.Width1);
            stream.WriteDouble(processIntegration.Width2);
            stream.WriteDouble(processIntegration.Threshold);
            stream.WriteDouble(processIntegration.Asymmetry);
            stream.WriteDouble(processIntegration.Plateau);
            stream.WriteDouble(processIntegration.Base);
            stream.WriteDouble(processIntegration.Rider);
            stream.WriteDouble(processIntegration.MinArea);
            stream.WriteDouble(processIntegration.MinHeight);
            stream.WriteDouble(processIntegration.MinWidth);
            stream.WriteBool(processIntegration.DisableEvents);
            stream.WriteUByte((byte)processIntegration.Template);
        }

        // загрузка параметров интегрирования
        private static void LoadProcessIntegration(ref ProcessIntegration processIntegration,
            Stream stream)
        {
            // Mirrors SaveProcessIntegration; the ten doubles have the same type, so a swapped
            // pair here would load silently into the wrong fields instead of failing.
            processIntegration.Width1 = stream.ReadDouble();
            processIntegration.Width2 = stream.ReadDouble();
            processIntegration.Threshold = stream.ReadDouble();
            processIntegration.Asymmetry = stream.ReadDouble();
            processIntegration.Plateau = stream.ReadDouble();
            processIntegration.Base = stream.ReadDouble();
            processIntegration.Rider = stream.ReadDouble();
            processIntegration.MinArea = stream.ReadDouble();
            processIntegration.MinHeight = stream.ReadDouble();
            processIntegration.MinWidth = stream.ReadDouble();
            processIntegration.DisableEvents = stream.ReadBool();
            processIntegration.Template = (IntegrationTemplate)stream.ReadUByte();
        }

        // сохранение параметров количественного анализа
        private static void SaveProcessQuantitation(ProcessQuantitation processQuantitation,
            Stream stream)
        {
            // Quantitation settings: method and average enums as bytes, the unknowns flag, the
            // undetected percentage, then the Basic string.
            stream.WriteUByte((byte)processQuantitation.Method);
            stream.WriteUByte((byte)processQuantitation.Average);
            stream.WriteBool(processQuantitation.ProcessUnknowns);
            stream.WriteDouble(processQuantitation.UndetectedPercent);
            stream.WriteString(processQuantitation.Basic);
        }

        // загрузка параметров количественного анализа
        private static void LoadProcessQuantitation(ref ProcessQuantitation processQuantitation,
            Stream stream)
        {
            // Order matches SaveProcessQuantitation exactly.
            processQuantitation.Method = (QuantitationMethod)stream.ReadUByte();
            processQuantitation.Average = (QuantitationAverage)stream.ReadUByte();
            processQuantitation.ProcessUnknowns = stream.ReadBool();
            processQuantitation.UndetectedPercent = stream.ReadDouble();
            processQuantitation.Basic = stream.ReadString();
        }
        
        // сохранение образца
        private static void SaveChromatogramSample(ChromatogramSample sample, Stream stream)
        {
            // Sample layout: dilution, name, sampling date as ticks, place, vial, then the volume
            // as a delta and value pair.
            stream.WriteDouble(sample.Dilution);
            stream.WriteString(sample.Name);
            stream.WriteLong(sample.SamplingDate.Ticks);
            stream.WriteString(sample.SamplingPlace);
            stream.WriteString(sample.Vial);
            SaveDeltaValue(sample.Volume, stream);
        }

        // загрузка образца
        private static void LoadChromatogramSample(ref ChromatogramSample sample, Stream stream)
        {
            // Read in the same order as SaveChromatogramSample writes.
            sample.Dilution = stream.ReadDouble();
            sample.Name = stream.ReadString();
            // As with the analysis date, the sampling date comes back with Kind Unspecified.
            sample.SamplingDate = new DateTime(stream.ReadLong());
            sample.SamplingPlace = stream.ReadString();
            sample.Vial = stream.ReadString();
            // The volume pair is loaded into the sample's existing Volume object.
            DeltaValue Volume = sample.Volume;
            LoadDeltaValue(ref Volume, stream);
        }

        // сохранение этапов обработки
        private static void SaveProcesses(Processes processes, Stream stream)
        {
            // Process list: count first, then each process record in order; an empty list is just
            // a zero count.
            stream.WriteCount(processes.Count);
            foreach (Process item in processes)
            {
                SaveProcess(item, stream);
            }
        }

        // загрузка этапов обработки
        private static void LoadProcesses(ref Processes processes, Stream stream)
        {
            // Processes are appended to the collection passed in; it is not cleared here, so
            // loading into a collection that already has entries adds to them.
            int count = stream.ReadCount();
            for (int len = 0; len < count; len++)
            {
                Process process = new Process();
                LoadProcess(ref process, stream);
                processes.Add(process);
            }
        }

        // сохранение этапа обработки
        private static void SaveProcess(Process process, Stream stream)
        {
            // Process record: enabled flag, id string, then its own extras in the same tagged
            // format used for chromatograms and channels.
            stream.WriteBool(process.IsEnabled);
            stream.WriteString(process.Id);
            
            SaveExtras(process.Extras, stream);
        }

        // загрузка этапа обработки
        private static void LoadProcess(ref Process process, Stream stream)
        {
            // Reads the flag, the id and then the nested extras, in the order SaveProcess writes
            // them.
            process.IsEnabled = stream.ReadBool();
            process.Id = stream.ReadString();
            Extras extras = process.Extras;
            LoadExtras(ref extras, stream);
        }

        // сохранение прочего
        private static void SaveExtras(Extras extras, Stream stream)
        {
            // Each extra is written as key, name and group strings, then a one-byte TypeValue tag,
            // then a payload whose form depends on the tag; a null value has no payload.
            stream.WriteCount(extras.Count);
            foreach (Extra it in extras)
            {
                stream.WriteString(it.Key);
                stream.WriteString(it.Name);
                stream.WriteString(it.Group);
                object value = it.Value;
                // Null is tested first so that none of the type tests below ever has to deal with
                // a null value.
                if (object.ReferenceEquals(value, null))
                {
                    stream.WriteUByte((byte)TypeValue.Null);
                }
                else if (value is bool)
                {
                    stream.WriteUByte((byte)TypeValue.Bool);
                    stream.WriteBool((bool)value);
                }
                else if (value is string)
                {
                    stream.WriteUByte((byte)TypeValue.String);
                    stream.WriteString((string)value);
                }
                else if (value is char)
                {
                    stream.WriteUByte((byte)TypeValue.Char);
                    stream.WriteChar((char)value);
                }
                else if (value is byte)
                {
                    stream.WriteUByte((byte)TypeValue.Byte);
                    // Stream.WriteByte, from the base Stream class, writes the value as one raw
                    // byte; LoadExtras reads it back with Stream.ReadByte.
                    stream.WriteByte((byte)value);
                }
                else if (value is short)
                {
                    stream.WriteUByte((byte)TypeValue.Short);
                    stream.WriteShort((short)value);
                }
                else if (value is ushort)
                {
                    stream.WriteUByte((byte)TypeValue.UShort);
                    stream.WriteUShort((ushort)value);
                }
                else if (value is int)
                {
                    stream.WriteUByte((byte)TypeValue.Int32);
                    stream.WriteInt((int)value);
                }
                else if (value is uint)
                {
                    stream.WriteUByte((byte)TypeValue.UInt32);
                    stream.WriteUInt((uint)value);
                }
                else if (value is long)
                {
                    stream.WriteUByte((byte)TypeValue.Int64);
                    stream.WriteLong((long)value);
                }
                else if (value is ulong)
                {
                    stream.WriteUByte((byte)TypeValue.UInt64);
                    stream.WriteULong((ulong)value);
                }
                else if (value is double)
                {
                    stream.WriteUByte((byte)TypeValue.Double);
                    stream.WriteDouble((double)value);
                }
                else if (value is float)
                {
                    stream.WriteUByte((byte)TypeValue.Float);
                    stream.WriteFloat((float)value);
                }
                else if (value is System.DateTime)
                {
                    stream.WriteUByte((byte)TypeValue.DateTime);
                    // DateTime values are stored as their tick count under tag 13, so their Kind
                    // is not kept either.
                    stream.WriteLong(((System.DateTime)value).Ticks);
                }
                else
                {
                    // Boxed int values were already handled above, so this unboxing to int only
                    // succeeds for a boxed enum whose underlying type is int. Such an enum is
                    // stored under the Int32 tag and comes back from LoadExtras as a plain int,
                    // not as the enum. Any other type throws InvalidCastException here.
                    try
                    {
                        int x = (int)value;
                        stream.WriteUByte((byte)TypeValue.Int32);
                        stream.WriteInt(x);
                    }
                    catch (Exception)
                    {
                        // неподдерживаемый тип
                        // сохраняется как пустое значение
                        stream.WriteUByte((byte)TypeValue.Null);
                        Thread.Sleep(0);
                        continue;
                    }
                }
            }
        }

        // загрузка прочего
        private static void LoadExtras(ref Extras extras, Stream stream)
        {
            // Entries are appended to the collection passed in; the count read first decides how
            // many records follow, and zero means none.
            int num = stream.ReadCount();
            for (int len = 0; len < num; len++)
            {
                string key = stream.ReadString();
                string name = stream.ReadString();
                string group = stream.ReadString();
                // The key, name and group strings are read before the tag, matching the writer,
                // and the tag then selects the reader for the payload.
                switch ((TypeValue)stream.ReadUByte())
                {
                    // A Null tag has no payload, so nothing more is read for this entry.
                    case TypeValue.Null:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = null
                            });
                            break;
                        }
                    case TypeValue.Bool:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = stream.ReadBool()
                            });
                            break;
                        }
                    case TypeValue.String:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = stream.ReadString()
                            });
                            break;
                        }
                    case TypeValue.Char:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = stream.ReadChar()
                            });
                            break;
                        }
                    // Stream.ReadByte returns an int, and -1 at end of stream; in the default
                    // unchecked context the cast turns that -1 into 255 instead of throwing.
                    case TypeValue.Byte:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = (byte)stream.ReadByte()
                            });
                            break;
                        }
                    case TypeValue.Short:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = stream.ReadShort()
                            });
                            break;
                        }
                    case TypeValue.UShort:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = stream.ReadUShort()
                            });
                            break;
                        }
                    // The Int32 tag also holds values saved through the enum fallback in
                    // SaveExtras, so those come back here as plain int.
                    case TypeValue.Int32:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = stream.ReadInt()
                            });
                            break;
                        }
                    case TypeValue.UInt32:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = stream.ReadUInt()
                            });
                            break;
                        }
                    case TypeValue.Int64:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = stream.ReadLong()
                            });
                            break;
                        }
                    case TypeValue.UInt64:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = stream.ReadULong()
                            });
                            break;
                        }
                    case TypeValue.Double:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = stream.ReadDouble()
                            });
                            break;
                        }
                    case TypeValue.Float:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = stream.ReadFloat()
                            });
                            break;
                        }
                    // The tick count is turned back into a DateTime with Kind Unspecified; an
                    // invalid tick count throws.
                    case TypeValue.DateTime:
                        {
                            extras.Add(new Extra
                            {
                                Group = group,
                                Key = key,
                                Name = name,
                                Value = new System.DateTime(stream.ReadLong())
                            });
                            break;
                        }
                    // A tag outside the TypeValue members stops loading with an exception, which
                    // LoadPackageEx turns into a null package.
                    default:
                        {
                            throw new Exception("Тип не найден");
                        }
                }
            }
        }

        // сохранение каналов
        private static void SaveChannels(Channels channels, Stream stream, bool full)
        {
            // Channel list: count first, then each channel with the same full flag the
            // chromatogram was written with.
            stream.WriteCount(channels.Count);
            foreach (Channel it in channels)
            {
                SaveChannel(it, stream, full);
            }
        }

        // загрузка каналов
        private static void LoadChannels(ref Channels channels,
            Stream stream, bool full)
        {
            int count = stream.ReadCount();
            for (int len = 0; len < count; len++)
            {
                // Each channel is created fresh, filled from the stream and appended to the
                // collection passed in.
                Channel channel = new Channel();
                LoadChannel(ref channel, stream, full);
                channels.Add(channel);
            }
        }

        // сохранение канала
        private static void SaveChannel(Channel channel, Stream stream, bool full)
        {
            // Channel layout: name, response unit, samples, peaks, extras, and markers only in
            // full form, which is why the flag is passed down.
            stream.WriteString(channel.Name);
            stream.WriteString(channel.ResponseUnit);
            SaveSamples(channel.Samples, stream);
            SavePeaks(channel.Peaks, stream, full);
            SaveExtras(channel.Extras, stream);
            // Markers are left out of reduced records, so LoadChannel must check the same flag
            // before reading them.
            if (full)
            {
                SaveMarkers(channel.Markers, stream);
            }
        }

        // загрузка канала
        private static void LoadChannel(ref Channel channel,
            Stream stream, bool full)
        {
            // Same order as SaveChannel: name, unit, samples, peaks, extras, then markers when
            // full.
            channel.Name = stream.ReadString();
            channel.ResponseUnit = stream.ReadString();
            Samples samples = channel.Samples;
            LoadSamples(ref samples, stream);
            Peaks peaks = channel.Peaks;
            LoadPeaks(ref peaks, stream, full);
            Extras extras = channel.Extras;
            LoadExtras(ref extras, stream);
            if (full)
            {
                Markers markers = channel.Markers;
                LoadMarkers(ref markers, stream);
            }
        }

        // сохранение измерений
        private static void SaveSamples(Samples samples, Stream stream)
        {
            // Samples layout: the calculation block, start time, frequency, then the count of
            // points and each point as a double.
            SaveSamplesCalculation(samples.Calculation, stream);
            stream.WriteDouble(samples.StartTime);
            stream.WriteDouble(samples.Frequency);
            // The point count comes before the data so the loader can size its array once.
            stream.WriteCount(samples.Data.Count);
            foreach (double it in samples.Data)
            {
                double value = (double)it;
                stream.WriteDouble(value);
            }
        }

        // загрузка измерений
        private static void LoadSamples(ref Samples samples, Stream stream)
        {
            // The calculation block is loaded into the existing object before the timing values,
            // matching the write order.
            SamplesCalculation calculation = samples.Calculation;
            LoadSamplesCalculation(ref calculation, stream);
            samples.StartTime = stream.ReadDouble();
            samples.Frequency = stream.ReadDouble();
            int count = stream.ReadCount();
            // Unlike the other collections, which are appended to, Data is replaced by a new array
            // of exactly the stored length; a zero count gives an empty array.
            Double[] doubles = new Double[count];
            for (int len = 0; len < count; len++)
            {
                doubles[len] = stream.ReadDouble();
            }
            samples.Data = doubles;
        }

        // сохранение расчёта по измерениям
        private static void SaveSamplesCalculation(SamplesCalculation calculation, Stream stream)
        {
            // Six doubles in a fixed order: drift current, drift voltage, noise current, noise
            // voltage, start time, end time.
            stream.WriteDouble(calculation.DriftAmperage);
            stream.WriteDouble(calculation.DriftVoltage);
            stream.WriteDouble(calculation.NoiseAmperage);
            stream.WriteDouble(calculation.NoiseVoltage);
            stream.WriteDouble(calculation.StartTime);
            stream.WriteDouble(calculation.EndTime);
        }

        // загрузка расчета по измерениям
        private static void LoadSamplesCalculation(ref SamplesCalculation calculation, Stream stream)
        {
            // Read in the same order as SaveSamplesCalculation writes.
            calculation.DriftAmperage = stream.ReadDouble();
            calculation.DriftVoltage = stream.ReadDouble();
            calculation.NoiseAmperage = stream.ReadDouble();
            calculation.NoiseVoltage = stream.ReadDouble();
            calculation.StartTime = stream.ReadDouble();
            calculation.EndTime = stream.ReadDouble();
        }

        // сохранение меток
        private static void SaveMarkers(Markers markers, Stream stream)
        {
            // Marker list: count, then each marker record; it exists only in full-form channels.
            stream.WriteCount(markers.Count);
            foreach (Marker it in markers)
            {
                SaveMarker(it, stream);
            }
        }

        // загрузка меток
        private static void LoadMarkers(ref Markers markers, Stream stream)
        {
            // Markers are appended to the collection passed in, one new object per record.
            int count = stream.ReadCount();
            for (int len = 0; len < count; len++)
            {
                Marker marker = new Marker();
                LoadMarker(ref marker, stream);
                markers.Add(marker);
            }
        }

        // сохранение метки
        private static void SaveMarker(Marker marker, Stream stream)
        {
            // Marker record: group string, time, type string, value.
            stream.WriteString(marker.Group);
            stream.WriteDouble(marker.Time);
            stream.WriteString(marker.Type);
            stream.WriteDouble(marker.Value);
        }

        // загрузка метки
        private static void LoadMarker(ref Marker marker, Stream stream)
        {
            // Mirrors SaveMarker field by field.
            marker.Group = stream.ReadString();
            marker.Time = stream.ReadDouble();
            marker.Type = stream.ReadString();
            marker.Value = stream.ReadDouble();
        }

        // сохранение пиков
        private static void SavePeaks(Peaks peaks, Stream stream, bool full)
        {
            // Peak list: count, then each peak; the full flag decides whether each peak record
            // carries its extended part.
            stream.WriteCount(peaks.Count);
            foreach (Peak it in peaks)
            {
                SavePeak(it, stream, full);
            }
        }

        // загрузка пиков
        private static void LoadPeaks(ref Peaks peaks, Stream stream, bool full)
        {
            int num = stream.ReadCount();
            for (int len = 0; len < num; len++)
            {
                // Each peak is new, filled with the same flag used when writing and appended to
                // the collection passed in.
                Peak peak = new Peak();
                LoadPeak(ref peak, stream, full);
                peaks.Add(peak);
            }
        }

        // сохранение пика
        private static void SavePeak(Peak peak, Stream stream, bool full)
        {
            // Peak layout: group, identification enum byte, name, standard, response enum byte,
            // concentration, retention and calculation; full form adds the second calculation, the
            // calibration function and the boundary points.
            stream.WriteString(peak.Group);
            stream.WriteUByte((byte)peak.Identification);
            stream.WriteString(peak.Name);
            stream.WriteString(peak.Standard);
            stream.WriteUByte((byte)peak.Response);
            SavePeakConcentration(peak.Concentration, stream);
            SavePeakRetention(peak.Retention, stream);
            SaveCalculation(peak.Calculation, stream);

            // Reduced records stop after the basic calculation, so LoadPeak checks the same flag
            // before reading on.
            if (full)
            {
                SaveCalculation2(peak.Calculation2, stream);
                SavePeakFunction(peak.CalibrationFunc, stream);
                SavePoints(peak.Points, stream);
            }
        }

        // загрузка пика
        private static void LoadPeak(ref Peak peak, Stream stream, bool full)
        {
            // Reads mirror SavePeak; the two enum values are each one byte.
            peak.Group = stream.ReadString();
            peak.Identification = (PeakIdentification)stream.ReadUByte();
            peak.Name = stream.ReadString();
            peak.Standard = stream.ReadString();
            peak.Response = (PeakResponse)stream.ReadUByte();
            PeakConcentration Concentration = peak.Concentration;
            LoadPeakConcentration(ref Concentration, stream);
            PeakRetention Retention = peak.Retention;
            LoadPeakRetention(ref Retention, stream);
            PeakCalculation Calculation = peak.Calculation;
            LoadCalculation(ref Calculation, stream);

            // Present only in full-form records, in the order second calculation, calibration
            // function, points.
            if (full)
            { // загрузка указанных полей
                PeakCalculation2 Calculation2 = peak.Calculation2;
                LoadCalculation2(ref Calculation2, stream);
                // The function is built from scratch and assigned, since its concrete type is only
                // known once the tag has been read.
                peak.CalibrationFunc = LoadPeakFunction(stream);
                // The whole peak is passed because LoadPoints assigns peak.Points itself, and only
                // when the stream says points are present.
                LoadPoints(ref peak, stream);
            }
        }

        // сохранение функции калибровки
        private static void SavePeakFunction(CalibrationFunction function, Stream stream)
        {
            // Type tests run in this order and the first match decides the tag. A null function
            // matches none of them and is saved with the Null tag.
            if (function is PolynomialCalibrationFunction)
            { // сохранение многочлена
                stream.WriteUByte((byte)TypeFunction.PolynomialCalibrationFunction);
                PolynomialCalibrationFunction functionEx = (PolynomialCalibrationFunction)function;
                stream.WriteInt(functionEx.Degree);
                stream.WriteDouble(functionEx.Determination);
                stream.WriteInt(functionEx.Freedom);
                stream.WriteBool(functionEx.IsAddition);
                stream.WriteBool(functionEx.IsAverage);
                stream.WriteBool(functionEx.IsK0Zero);
                stream.WriteBool(functionEx.IsLogarithmic);
                stream.WriteDouble(functionEx.RelativeStandardDeviation);
                stream.WriteDouble(functionEx.ResidualStandardDeviation);
                stream.WriteDouble(functionEx.StandardDeviation);
                // Delta and K are written through SaveDoubles, each as a count followed by
                // index-tagged values.
                SaveDoubles(functionEx.Delta, stream);
                SaveDoubles(functionEx.K, stream);
            }
            else if (function is PiecewiseCalibrationFunction)
            { // сохранение кусочного
                stream.WriteUByte((byte)TypeFunction.PiecewiseCalibrationFunction);
                PiecewiseCalibrationFunction functionEx = (PiecewiseCalibrationFunction)function;
                // A piecewise function is stored only as its list of calibration points.
                SaveCalibrationPoints(functionEx.Points, stream);
            }
            else if (function is AverageCalibrationFunction)
            { // сохранение "из среднего"
                stream.WriteUByte((byte)TypeFunction.AverageCalibrationFunction);
                AverageCalibrationFunction functionEx = (AverageCalibrationFunction)function;
                // An average function is stored only as its K value.
                stream.WriteDouble(functionEx.K);
            }
            else if (function is TabularCalibrationFunction)
            { // сохранение табличного
                stream.WriteUByte((byte)TypeFunction.TabularCalibrationFunction);
                TabularCalibrationFunction functionEx = (TabularCalibrationFunction)function;
                // A tabular function is stored the same way, only its K value, under its own tag
                // so the loader rebuilds the right type.
                stream.WriteDouble(functionEx.K);
            }
            else
            { // нет функции или неподдерживаемый тип
                // Any other function type also gets the Null tag, so after loading the peak has no
                // calibration function.
                stream.WriteUByte((byte)TypeFunction.Null);
            }
        }

        // загрузка функции калибртовки
        private static CalibrationFunction LoadPeakFunction(Stream stream)
        {
            // The tag byte must be one of TypeFunction's members as written by SavePeakFunction;
            // the order of the cases does not matter because they are chosen by tag.
            switch ((TypeFunction)stream.ReadUByte())
            {
                case TypeFunction.PolynomialCalibrationFunction:
                    {
                        // Object initializer assignments run in the order written, so these reads
                        // follow the exact order in which SavePeakFunction wrote the fields.
                        PolynomialCalibrationFunction function =
                            new PolynomialCalibrationFunction
                            {
                                Degree = stream.ReadInt(),
                                Determination = stream.ReadDouble(),
                                Freedom = stream.ReadInt(),
                                IsAddition = stream.ReadBool(),
                                IsAverage = stream.ReadBool(),
                                IsK0Zero = stream.ReadBool(),
                                IsLogarithmic = stream.ReadBool(),
                                RelativeStandardDeviation = stream.ReadDouble(),
                                ResidualStandardDeviation = stream.ReadDouble(),
                                StandardDeviation = stream.ReadDouble()
                            };
                        // Delta and K are filled by appending into the function's own lists; the
                        // local variable is reused for K after Delta has been read.
                        Doubles Delta = function.Delta;
                        LoadDoubles(ref Delta, stream);
                        Delta = function.K;
                        LoadDoubles(ref Delta, stream);
                        return function;
                    }
                case TypeFunction.PiecewiseCalibrationFunction:
                    {
                        // The points array comes back new from LoadCalibrationPoints and is
                        // assigned as a whole.
                        return new PiecewiseCalibrationFunction
                            {
                                Points = LoadCalibrationPoints(stream)
                            };
                    }
                case TypeFunction.TabularCalibrationFunction:
                    {
                        return new TabularCalibrationFunction
                            {
                                K = stream.ReadDouble()
                            };
                    }
                case TypeFunction.AverageCalibrationFunction:
                    {
                        return new AverageCalibrationFunction
                            {
                                K = stream.ReadDouble()
                            };
                    }
                case TypeFunction.Null:
                    {
                        // The Null tag gives a peak with no calibration function, which is also
                        // what any unsupported function type turns into.
                        return null;
                    }
                default:
                    {
                        // An unknown tag stops loading; LoadPackageEx turns the exception into
                        // null.
                        throw new Exception("Неизвестная функция");
                    }
            }
        }

        // сохранение точек калибровки
        private static void SaveCalibrationPoints(CalibrationPoint[] points, Stream stream)
        {
            // Calibration points: count, then a quantity and response double pair for each point.
            stream.WriteCount(points.Length);
            foreach (CalibrationPoint it in points)
            {
                stream.WriteDouble(it.Quantity);
                stream.WriteDouble(it.Response);
            }
        }

        // загрузка точек калибровки
        private static CalibrationPoint[] LoadCalibrationPoints(Stream stream)
        {
            int count = stream.ReadCount();
            // The array is sized from the stored count and filled element by element in the same
            // pair order.
            CalibrationPoint[] result = new CalibrationPoint[count];
            for (int len = 0; len < count; len++)
            {
                result[len].Quantity = stream.ReadDouble();
                result[len].Response = stream.ReadDouble();
            }
            return result;
        }

        // сохранение дополнительных данных
        private static void SaveDoubles(Doubles values, Stream stream)
        {
            // Each value is preceded by its index as one byte, which LoadDoubles checks to detect
            // a stream that is out of step.
            stream.WriteCount(values.Count);
            for (int len = 0; len < values.Count; len++)
            {
                // The index is cast to a byte, so index 256 is written as 0; with LoadDoubles'
                // check this means a list loads only if it has at most 256 entries.
                stream.WriteByte((byte)len);
                stream.WriteDouble(values[len]);
            }
        }

        // загрузка дополнительных данных
        private static void LoadDoubles(ref Doubles doubles, Stream stream)
        {
            int count = stream.ReadCount();
            for (int len = 0; len < count; len++)
            {
                // Stream.ReadByte returns 0 to 255, or -1 at end of stream, and is compared with
                // the loop index. Example: for three values the bytes must be 0, 1, 2; any
                // mismatch throws, and LoadPackageEx returns null.
                if (stream.ReadByte() != len)
                {
                    throw new Exception();
                }
                // Values are appended to the list passed in, which is not cleared first.
                doubles.Add(stream.ReadDouble());
            }
        }

        // сохранение точек пика
        private static void SavePoints(PeakPoints peakPoints, Stream stream)
        {
            // A leading flag records whether the peak has points at all: false alone for null,
            // true followed by three time and response pairs.
            if (object.ReferenceEquals(peakPoints, null))
            {
                stream.WriteBool(false);
                return;
            }
            else
            {
                stream.WriteBool(true);
                SaveTimeResponse(peakPoints.Begin, stream);
                SaveTimeResponse(peakPoints.Top, stream);
                SaveTimeResponse(peakPoints.End, stream);
            }
        }

        // загрузка точки пика
        private static void LoadPoints(ref Peak peak, Stream stream)
        {
            // When the flag is false nothing else was written, so the peak keeps whatever Points
            // value a new Peak starts with.
            bool exists = stream.ReadBool();
            if (!exists)
            {
                return;
            }

            // Begin, Top and End are read into a fresh PeakPoints in that order, and the peak
            // receives it only after all three have been read.
            PeakPoints peakPoints = new PeakPoints();
            TimeResponse value = peakPoints.Begin;
            LoadTimeResponse(ref value, stream);
            value = peakPoints.Top;
            LoadTimeResponse(ref value, stream);
            value = peakPoints.End;
            LoadTimeResponse(ref value, stream);
            peak.Points = peakPoints;
        }

        // сохранение концентрации
        private static void SavePeakConcentration(PeakConcentration peakConcentration, Stream stream)
        {
            // Concentration layout: delta, value, min limit, max limit and multiplier as doubles,
            // then the unit string.
            stream.WriteDouble(peakConcentration.Delta);
            stream.WriteDouble(peakConcentration.Value);
            stream.WriteDouble(peakConcentration.MinLimit);
            stream.WriteDouble(peakConcentration.MaxLimit);
            stream.WriteDouble(peakConcentration.Multiplier);
            stream.WriteString(peakConcentration.Unit);
        }

        // загрузка концентрации
        private static void LoadPeakConcentration(ref PeakConcentration peakConcentration, Stream stream)
        {
            // Same order as SavePeakConcentration; the five doubles would load silently into the
            // wrong fields if reordered.
            peakConcentration.Delta = stream.ReadDouble();
            peakConcentration.Value = stream.ReadDouble();
            peakConcentration.MinLimit = stream.ReadDouble();
            peakConcentration.MaxLimit = stream.ReadDouble();
            peakConcentration.Multiplier = stream.ReadDouble();
            peakConcentration.Unit = stream.ReadString();
        }

        // сохранение удерживания
        private static void SavePeakRetention(PeakRetention peakRetention, Stream stream)
        {
            // Retention layout: begin and end times, then the index and the time, each as a
            // percent and value pair.
            stream.WriteDouble(peakRetention.BeginTime);
            stream.WriteDouble(peakRetention.EndTime);
            SavePercentValue(peakRetention.Index, stream);
            SavePercentValue(peakRetention.Time, stream);
        }

        // загрузка удерживания
        private static void LoadPeakRetention(ref PeakRetention peakRetention, Stream stream)
        {
            // The local variable is reused: first filled as Index, then as Time, matching the
            // write order.
            peakRetention.BeginTime = stream.ReadDouble();
            peakRetention.EndTime = stream.ReadDouble();
            PercentValue PercentValue = peakRetention.Index;
            LoadPercentValue(ref PercentValue, stream);
            PercentValue = peakRetention.Time;
            LoadPercentValue(ref PercentValue, stream);
        }

        // сохранение значения в процентах
        private static void SavePercentValue(PercentValue percentValue, Stream stream)
        {
            // Percent first, then value; LoadPercentValue reads them in the same order.
            stream.WriteDouble(percentValue.Percent);
            stream.WriteDouble(percentValue.Value);
        }

        // загрузка значения в процентах
        private static void LoadPercentValue(ref PercentValue percentValue, Stream stream)
        {
            percentValue.Percent = stream.ReadDouble();
            percentValue.Value = stream.ReadDouble();
        }

        // сохранение точки
        private static void SaveTimeResponse(TimeResponse timeResponse, Stream stream)
        {
            // Time first, then response, for each of the three peak points.
            stream.WriteDouble(timeResponse.Time);
            stream.WriteDouble(timeResponse.Response);
        }

        // загрузка точки
        private static void LoadTimeResponse(ref TimeResponse timeResponse, Stream stream)
        {
            timeResponse.Time = stream.ReadDouble();
            timeResponse.Response = stream.ReadDouble();
        }

        // сохранение дополнительных вычислений
        private static void SaveCalculation2(PeakCalculation2 calculation2, Stream stream)
        {
            // The base calculation fields are written first by passing calculation2 to
            // SaveCalculation, then the four extra fields follow, so the second block begins with
            // the same layout as the first.
            SaveCalculation(calculation2, stream);
            stream.WriteDouble(calculation2.Accuracy);
            stream.WriteDouble(calculation2.Amplitude);
            stream.WriteDouble(calculation2.AmplitudePercent);
            stream.WriteInt(calculation2.Count);
        }

        // загрузка дополнительных вычислений
        private static void LoadCalculation2(ref PeakCalculation2 calculation2, Stream stream)
        {
            // The PeakCalculation2 overload of LoadCalculation is chosen here because a ref
            // argument must match the parameter type exactly.
            LoadCalculation(ref calculation2, stream);
            calculation2.Accuracy = stream.ReadDouble();
            calculation2.Amplitude = stream.ReadDouble();
            calculation2.AmplitudePercent = stream.ReadDouble();
            // Count is stored as an int, unlike the doubles before it.
            calculation2.Count = stream.ReadInt();
        }

        // сохранения вычислений
        private static void SaveCalculation(PeakCalculation calculation, Stream stream)
        {
            // Calculation layout: five doubles, the concentration pair, eight doubles, the volume
            // pair, then the width. Both LoadCalculation overloads read this exact sequence.
            stream.WriteDouble(calculation.Accuracy);
            stream.WriteDouble(calculation.AccuracyPercent);
            stream.WriteDouble(calculation.Area);
            stream.WriteDouble(calculation.AreaPercent);
            stream.WriteDouble(calculation.Asymmetry);
            SaveDeltaValue(calculation.Concentration, stream);
            stream.WriteDouble(calculation.Height);
            stream.WriteDouble(calculation.HeightPercent);
            stream.WriteDouble(calculation.Index);
            stream.WriteDouble(calculation.Plates);
            stream.WriteDouble(calculation.PlatesPerMeter);
            stream.WriteDouble(calculation.Resolution);
            stream.WriteDouble(calculation.Time);
            SaveDeltaValue(calculation.Volume, stream);
            stream.WriteDouble(calculation.Width);
        }

        // загрузка вычислений
        private static void LoadCalculation(ref PeakCalculation2 calculation, Stream stream)
        {
            // This overload exists because a ref PeakCalculation2 variable cannot be passed to a
            // ref PeakCalculation parameter; its body must stay identical to the other overload
            // and to SaveCalculation.
            calculation.Accuracy = stream.ReadDouble();
            calculation.AccuracyPercent = stream.ReadDouble();
            calculation.Area = stream.ReadDouble();
            calculation.AreaPercent = stream.ReadDouble();
            calculation.Asymmetry = stream.ReadDouble();
            DeltaValue Concentration = calculation.Concentration;
            LoadDeltaValue(ref Concentration, stream);
            calculation.Height = stream.ReadDouble();
            calculation.HeightPercent = stream.ReadDouble();
            calculation.Index = stream.ReadDouble();
            calculation.Plates = stream.ReadDouble();
            calculation.PlatesPerMeter = stream.ReadDouble();
            calculation.Resolution = stream.ReadDouble();
            calculation.Time = stream.ReadDouble();
            DeltaValue Volume = calculation.Volume;
            LoadDeltaValue(ref Volume, stream);
            calculation.Width = stream.ReadDouble();
        }

        // загрузка вычислений
        private static void LoadCalculation(ref PeakCalculation calculation, Stream stream)
        {
            // Used for the basic peak calculation; the same field order as the PeakCalculation2
            // overload above.
            calculation.Accuracy = stream.ReadDouble();
            calculation.AccuracyPercent = stream.ReadDouble();
            calculation.Area = stream.ReadDouble();
            calculation.AreaPercent = stream.ReadDouble();
            calculation.Asymmetry = stream.ReadDouble();
            DeltaValue Concentration = calculation.Concentration;
            LoadDeltaValue(ref Concentration, stream);
            calculation.Height = stream.ReadDouble();
            calculation.HeightPercent = stream.ReadDouble();
            calculation.Index = stream.ReadDouble();
            calculation.Plates = stream.ReadDouble();
            calculation.PlatesPerMeter = stream.ReadDouble();
            calculation.Resolution = stream.ReadDouble();
            calculation.Time = stream.ReadDouble();
            DeltaValue Volume = calculation.Volume;
            LoadDeltaValue(ref Volume, stream);
            calculation.Width = stream.ReadDouble();
        }

        // сохранение концентрации
        private static void SaveDeltaValue(DeltaValue deltaValue, Stream stream)
        {
            // A delta and value pair, used for sample volume and for the calculation's
            // concentration and volume.
            stream.WriteDouble(deltaValue.Delta);
            stream.WriteDouble(deltaValue.Value);
        }

        // загрузка концентрации
        private static void LoadDeltaValue(ref DeltaValue deltaValue, Stream stream)
        {
            // Delta first, then value, matching SaveDeltaValue.
            deltaValue.Delta = stream.ReadDouble();
            deltaValue.Value = stream.ReadDouble();
        }

        // тип функции калибровки
        private enum TypeFunction : int
        {
            /// <summary>
            /// These numbers are written to files as one byte each; changing them would make
            /// existing files load as a different function type or fail.
            /// </summary>
            PolynomialCalibrationFunction = 0,
            PiecewiseCalibrationFunction = 1,
            TabularCalibrationFunction = 2,
            AverageCalibrationFunction = 3,
            /// <summary>
            /// Tag for a missing or unsupported function; LoadPeakFunction returns null for it.
            /// </summary>
            Null = 4,
        }

        // тип значения
        private enum TypeValue : int
        {
            /// <summary>
            /// Tags stored before each extra's payload as one byte; renumbering a member would make
            /// existing files read the payload with the wrong reader.
            /// </summary>
            Null = 0,
            Bool = 1,
            String = 2,
            Char = 3,
            Byte = 4,
            Short = 5,
            UShort = 6,
            Int32 = 7,
            UInt32 = 8,
            Int64 = 9,
            UInt64 = 10,
            Double = 11,
            Float = 12,
            /// <summary>
            /// DateTime values use tag 13 and are stored as ticks.
            /// </summary>
            DateTime = 13,
        }
    }
}
