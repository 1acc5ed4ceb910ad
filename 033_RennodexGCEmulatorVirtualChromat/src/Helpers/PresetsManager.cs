/*
 * Finds, reads, saves and deletes emulator presets. Each preset is a zip archive holding a .vcc
 * chromatograph config and .json channel files. Presets come from two EmulatorPresets folders: one
 * beside the running assembly and one under the data folder, which SaveCustomPreset writes to.
 * Listing joins both with the bundled folder first, and name lookups take the first match, so a
 * bundled preset wins over a saved one of the same name. Only presets in the data folder can be
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public static class PresetsManager
    {
        /// <summary>Готовые пресеты, которые идут вместе с программой, и записанные в папке данных.
        /// Записанные пресеты можно удалить</summary>
        public static IEnumerable<string> GetPresets()
        {
            var dir = GetCustomDir();
            var result = GetFiles(GetPresetsDir());
            // When both folders resolve to the same path, that path is listed once so no preset
            // appears twice.
            return IsSameDir(GetPresetsDir(), dir) ? result : result.Concat(GetFiles(dir));
        }

        /// <summary>Только те пресеты, которые можно удалить</summary>
        public static IEnumerable<string> GetCustomPresets()
        {
            return GetFiles(GetCustomDir());
        }

        private static IEnumerable<string> GetFiles(string dir)
        {
            if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
            return Directory.EnumerateFiles(dir, "*" + PresetExtension);
        }

        /// <summary>Пресеты идут вместе с программой в EmulatorPresets рядом с файлом эмулятора</summary>
        private static string GetPresetsDir()
        {
            var root = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
            return Path.Combine(root, PresetsFolder);
        }

        /// <summary>Папка для записанных пресетов в папке данных</summary>
        private static string GetCustomDir()
        {
            // An empty DataFolder means the current directory; GetFullPath fixes the result as an
            // absolute path at the time of the call.
            return Path.Combine(Path.GetFullPath(
                string.IsNullOrEmpty(StoragePathHelper.DataFolder) ? "." : StoragePathHelper.DataFolder), PresetsFolder);
        }

        private static bool IsSameDir(string a, string b)
        {
            // Full paths are compared without a trailing separator and ignoring case, so
            // C:\Data\EmulatorPresets\ and c:\data\emulatorpresets count as the same.
            return string.Equals(Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar),
                Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsCustom(string fileName)
        {
            return IsSameDir(Path.GetDirectoryName(Path.GetFullPath(fileName)) ?? "", GetCustomDir());
        }

        /// <summary>Имя пресета становится именем файла:
        /// без символов, которые запрещены в файловой системе, без концевых пробелов и точки</summary>
        public static bool IsValidName(string name)
        {
            // For example "Blank run" passes. " a" and "a " fail the trim check, "a." fails the
            // dot check, "a/b" holds a forbidden character, and a 101-character name is too long.
            return !string.IsNullOrWhiteSpace(name)
                   && name.Length <= MaxNameLength
                   && name == name.Trim()
                   && !name.EndsWith(".")
                   && name.IndexOfAny(InvalidNameChars) < 0;
        }

        /// <summary>Имена не различаются по регистру, как и имена файлов в Windows</summary>
        public static string FindPreset(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Matches the whole file name without extension; the order from GetPresets makes a
            // bundled preset win.
            return GetPresets().FirstOrDefault(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Сохранить не готовый пресет. Пишет во временный файл и заменяет им старый,
        /// чтобы при сбое остался целым либо прежний пресет, либо новый</summary>
        public static string SaveCustomPreset(string name, byte[] config, IDictionary<string, byte[]> channelFiles)
        {
            var dir = GetCustomDir();
            Directory.CreateDirectory(dir);
            // The name goes into the path as given; IsValidName is the check that keeps it a plain
            // file name.
            var fileName = Path.Combine(dir, name + PresetExtension);
            var temp = fileName + ".tmp";
            // Removes a temp file left by an earlier failed save, because ZipFile.Open in Create
            // mode will not open a file that already exists.
            File.Delete(temp);
            using (var zf = ZipFile.Open(temp, ZipArchiveMode.Create))
            {
                WriteEntry(zf, name + ".vcc", config);
                // Each key becomes an entry name as given; GetPreset reads back as channels only
                // entries ending in .json.
                foreach (var file in channelFiles)
                    WriteEntry(zf, file.Key, file.Value);
            }
            File.Move(temp, fileName, true);
            return fileName;
        }

        private static void WriteEntry(ZipArchive zf, string name, byte[] content)
        {
            using (var stream = zf.CreateEntry(name).Open())
            {
                stream.Write(content, 0, content.Length);
            }
        }

        public static bool DeleteCustomPreset(string name)
        {
            // Searches only the custom folder, so bundled presets are never deleted here; when no
            // name matches, the method returns false.
            var file = GetCustomPresets().FirstOrDefault(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
            if (file == null) return false;
            File.Delete(file);
            return true;
        }

        public static Preset GetPreset(string fileName)
        {
            try
            {
                // An exact name match is tried first. Failing that, the first preset whose name
                // contains the text, ignoring case, is taken, so "fid" can pick "Demo FID".
                fileName = FindPreset(fileName) ?? GetPresets().FirstOrDefault(f =>
                    Path.GetFileNameWithoutExtension(f).IndexOf(fileName, StringComparison.InvariantCultureIgnoreCase) >= 0);
                if (string.IsNullOrEmpty(fileName))
                    return null;
                var preset = new Preset {FileName = fileName, Custom = IsCustom(fileName)};
                using (var zf = ZipFile.Open(fileName, ZipArchiveMode.Read))
                {
                    foreach (var entry in zf.Entries)
                    {
                        // Entries with an empty Name are folder entries in the archive and are
                        // skipped.
                        if (!string.IsNullOrEmpty(entry.Name))
                        {
                            using (var stream = entry.Open())
                            {
                                using (var memoryStream = new MemoryStream())
                                {
                                    // Copying into memory lets a .json entry be used twice, once
                                    // as raw bytes and once for parsing; Position is reset so
                                    // reading starts at the beginning.
                                    stream.CopyTo(memoryStream);
                                    memoryStream.Position = 0;
                                    // The extension match is case-sensitive, so .VCC or .JSON
                                    // entries are ignored, as are all other extensions.
                                    switch (Path.GetExtension(entry.Name))
                                    {
                                        case ".vcc":
                                            preset.ChromatographConfig = new byte[memoryStream.Length];
                                            memoryStream.Read(preset.ChromatographConfig, 0, preset.ChromatographConfig.Length);
                                            break;
                                        case ".json":
                                            // ToArray copies the whole buffer without moving
                                            // Position, so parsing afterwards still starts at byte
                                            // 0.
                                            preset.ChannelFiles[entry.Name] = memoryStream.ToArray();
                                            var channel = memoryStream.JsonDeserializeFromStream<UniversalPresetChannel>();
                                            preset.PresetChannels.Add(channel);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    return preset;
                }
            }
            catch (Exception e)
            {
                // Any failure while finding, opening or parsing an archive is logged here, and the
                // caller gets null rather than a partly filled preset.
                EventsLogger.Error(nameof(PresetsManager), e, "{c920a402-714a-4d14-b9f0-7505805e4f5f}");
            }
            return null;
        }

        /// <summary>Папка с готовыми пресетами, которая идёт вместе с программой</summary>
        private const string PresetsFolder = "EmulatorPresets";

        /// <summary>Пресет — обычный zip архив</summary>
        private const string PresetExtension = ".zip";

        /// <summary>Ограничение длины имени, чтобы путь не упёрся в максимальный путь файловой системы</summary>
        private const int MaxNameLength = 100;

        /// <summary>
        /// Adds the characters that Windows forbids to the platform's own list, so the same names
        /// are rejected on every platform.
        /// </summary>
        private static readonly char[] InvalidNameChars =
            Path.GetInvalidFileNameChars().Concat(@"<>:""/\|?*".ToCharArray()).Distinct().ToArray();
    }
}
