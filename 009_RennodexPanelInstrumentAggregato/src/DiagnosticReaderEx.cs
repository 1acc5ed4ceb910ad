/*
 * Reads stored diagnostic channels from a per-profile folder. GetChannels lists the metadata of
 * each channel folder. GetChannelSamples decompresses the channel's .gz archives whose timestamped
 * names fall in a requested range and concatenates them into a new .result file. It returns that
 * stream along with a list of gaps where no samples were recorded. Gap sizes come from each
 * archive's start time, the sample count of the previous archive and the channel frequency stored
 * in the metadata file. The class also measures the size of the writer's diagnostic directory and
 * holds byte-escaping helpers for a framed format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Analytic4.Model;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public static class DiagnosticReaderEx
    {
        /// <summary>
        /// These are the marker and escape bytes for WriteData and WriteZerosCount; a data byte
        /// equal to either is written as FrameEscape followed by the byte XOR FrameEscapeMask.
        /// </summary>
        public const byte ZerosMarker = 192;
        public const byte FrameEscape = 125;
        public const byte FrameEscapeMask = 32;

        /// <summary>
        /// The field is static and assignable, so every path built below uses whatever value it
        /// holds at call time.
        /// </summary>
        public static string ServerDiagnosticDir = Path.Combine(StoragePathHelper.DataFolder, "ServerDiagnostic");

        
        public static DiagnosticChannelMetaData[] GetChannels(string profileId)
        {
            // Returns null rather than an empty array for a missing id or profile folder, so
            // callers must check for it.
            if (string.IsNullOrEmpty(profileId))
            {
                return null;
            }

            string profileDir = Path.Combine(ServerDiagnosticDir, profileId);
            if (!Directory.Exists(profileDir))
            {
                return null;
            }

            var dirs = Directory.EnumerateDirectories(profileDir).ToArray();
            var metaData = new List<DiagnosticChannelMetaData>();
            foreach (var dir in dirs.Select((s, i) => new {dir = s, id = i}))
            {
                // Folders without a metadata file are skipped silently.
                var metaDataFile = Path.Combine(dir.dir, "channel.met");
                if (!File.Exists(metaDataFile))
                {
                    continue;
                }

                metaData.Add(Serializer.JsonDeserializeFromFile<DiagnosticChannelMetaData>(metaDataFile));
            }

            return metaData.ToArray();
        }

        public static FileStream GetChannelSamples(string profileId, string channelId, DateTime start, DateTime stop,
            out ChannelResponseMeta meta)
        {
            EventsLogger.Info(nameof(DiagnosticReaderEx), $"+Начинаю чтение диагностики " +
                                                         $"Профиль: {profileId}; " +
                                                         $"Канал {channelId}; " +
                                                         $"Старт: {start}; " +
                                                         $"Стоп: {stop}");
            var buffer = new byte[1024];
            var channelDir = Path.Combine(ServerDiagnosticDir, profileId, channelId);
            var zeroIntervals = new List<channelZeroInterval>();

            // meta is assigned before any early return, so callers get the ids even when null is
            // returned.
            meta = new ChannelResponseMeta
            {
                id = channelId,
                profileId = profileId,
                start = DateTime.MinValue
            };


            if (!Directory.Exists(channelDir))
            {
                EventsLogger.Info(nameof(DiagnosticReaderEx),
                    "Директория канала отсутствует! " +
                    $"Канал {channelId};");
                return null;
            }

            var metaData = LoadMetaData(profileId, channelId);
            if (metaData == null)
            {
                EventsLogger.Info(nameof(DiagnosticReaderEx),
                    "Нет метаданных канала; " +
                    $"Канал {channelId};");
                return null;
            }

            // DateTime.ParseExact in GetDate throws for an archive name that does not match the
            // stamp format, which ends the whole call.
            var allFiles = Directory.EnumerateFiles(channelDir, "*.gz").Select(f => new {file = f, date = GetDate(f)});
            // Archives are ordered by the date parsed from their name and filtered inclusively at
            // both ends of the range.
            var files = allFiles.OrderBy(f => f.date).Where(f => f.date >= start && f.date <= stop).ToArray();
            // The output starts at the earliest selected archive; when none match, this is
            // MinValue and an empty .result stream is still returned.
            meta.start = files.FirstOrDefault()?.date ?? DateTime.MinValue;
            // A new GUID name keeps concurrent requests apart, and DiagnosticCleanerEx deletes
            // these files on its daily pass.
            var path = Path.Combine(channelDir, $"{Guid.NewGuid():N}.result");

            // Starting from the first archive's own date means the first archive never produces a
            // gap.
            var lastSample = meta.start;

            var stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);

            foreach (var file in files)
            {
                var date = file.date;
                // The gap is whole seconds times frequency, with the seconds truncated before
                // multiplying. For example, if the previous archive began at 10:00:00 and held 600
                // samples at 1 Hz, lastSample is 10:10:00; an archive at 10:12:30 then gives 150
                // seconds, so 150 zero samples at 1 Hz or 300 at 2 Hz. Overlapping or adjacent
                // archives give 0.
                var zeroSec = lastSample < date ? ((int) (date - lastSample).TotalSeconds) * metaData.Frequency : 0;
                if (zeroSec > 0)
                {
                    // index is the sample index where the gap begins, counting 4 bytes per sample;
                    // the zeros themselves are not written, only described in meta.
                    zeroIntervals.Add(new channelZeroInterval
                    {
                        index = (int) (stream.Position / 4),
                        count = (int) zeroSec
                    });
                }

                using (var fileStream = new FileStream(file.file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var decompressor = new GZipStream(fileStream, CompressionMode.Decompress))
                {
                    var len = stream.Length;
                    int readed;
                    while ((readed = decompressor.Read(buffer)) > 0)
                    {
                        try
                        {
                            // A failed chunk write is logged and reading continues with the next
                            // chunk.
                            stream.Write(buffer, 0, readed);
                        }
                        catch (Exception ex)
                        {
                            EventsLogger.Error(nameof(DiagnosticReaderEx), ex, "{f39bda8f-d5c4-47aa-99d2-91dd9564b21a}");
                        }
                    }

                    // Bytes added by this archive divided by 4 give its sample count; at the
                    // metadata frequency, that count sets the time from which the next gap is
                    // measured.
                    var sampleCount = (stream.Length - len) / 4;
                    lastSample = date.AddSeconds(sampleCount / metaData.Frequency);
                }
            }

            meta.zeroIntervals = zeroIntervals.ToArray();
            EventsLogger.Info(nameof(DiagnosticReaderEx), $"-Чтение диагностики завершено " +
                                                         $"Профиль: {profileId}; " +
                                                         $"Канал {channelId}; " +
                                                         $"Старт: {start}; " +
                                                         $"Стоп: {stop}");

            // The returned FileStream is not disposed here, so the caller owns it and must dispose
            // it to release the file.
            return stream;
        }

        private static void WriteData(Stream stream, ArraySegment<byte> data)
        {
            // Only the segment's window of the underlying array is walked.
            for (var i = data.Offset; i < data.Offset + data.Count; i++)
            {
                var b = data.Array[i];

                if (b == ZerosMarker || b == FrameEscape)
                {
                    stream.WriteByte(FrameEscape);
                    stream.WriteByte((byte) (b ^ FrameEscapeMask));
                }
                else
                {
                    stream.WriteByte(b);
                }
            }
        }

        /// <summary>
        /// Writes the raw marker and then the count through StreamHelper; since WriteData escapes
        /// that byte inside data, an unescaped marker always starts a zeros count.
        /// </summary>
        private static void WriteZerosCount(Stream stream, uint count)
        {
            stream.WriteByte(ZerosMarker);
            StreamHelper.WriteUInt32(stream, count, true);
        }

        public static DiagnosticChannelMetaData LoadMetaData(string profileId, string channelId)
        {
            GetChannelDir(profileId, channelId);
            var metaFile = GetMetaFile(profileId, channelId);
            // Returns null when the channel has no metadata file.
            return !File.Exists(metaFile) ? null : Serializer.JsonDeserializeFromFile<DiagnosticChannelMetaData>(metaFile);
        }

        private static string GetChannelDir(string profileId, string channelId)
        {
            return Path.Combine(ServerDiagnosticDir, profileId, channelId);
        }

        private static string GetMetaFile(string profileId, string channelId)
        {
            return Path.Combine(GetChannelDir(profileId, channelId), "channel.met");
        }

        public static DateTime GetDate(string fileName)
        {
            // Replace removes ".sam" so that both "<stamp>.sam" and "<stamp>.sam.gz" reduce to the
            // stamp: the latter becomes "<stamp>.gz", and GetFileNameWithoutExtension leaves
            // "<stamp>". InvariantCulture keeps parsing independent of the machine locale.
            return DateTime.ParseExact(Path.GetFileNameWithoutExtension(fileName.Replace(".sam", "")),
                "yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
        }

        public static long GetDiagnosticSize()
        {
            try
            {
                // Returns 0 when the directory is missing and -1 when enumeration fails, so
                // callers can tell an empty store from an unknown size.
                return Directory.Exists(DiagnosticWriterEx.DiagnosticDirectory)
                           ? DirSize(new DirectoryInfo(DiagnosticWriterEx.DiagnosticDirectory))
                           : 0;
            }
            catch (Exception exc)
            {
                EventsLogger.Error(nameof(DiagnosticWriter), exc, "{eb8ca6e1-d477-4687-ba96-2975ef5133ca}");
                return -1;
            }
        }

        public static long DirSize(DirectoryInfo dir)
        {
            // Recurses into every subfolder; any failure throws out to GetDiagnosticSize, which
            // turns it into -1.
            return dir.GetFiles().Sum(fi => fi.Length) +
                   dir.GetDirectories().Sum(DirSize);
        }

        private static byte[] _floatBuffer = new byte[4];
    }
}
