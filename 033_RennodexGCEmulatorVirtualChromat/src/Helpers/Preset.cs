/*
 * In-memory form of one preset archive: its path, the chromatograph config bytes, the raw channel
 * files by entry name and the channels parsed from them; Name is the file name without extension.
 */
using System.Collections.Generic;
using System.IO;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public class Preset
    {
        public string FileName { get; set; }

        public string Name => Path.GetFileNameWithoutExtension(FileName);

        public byte[] ChromatographConfig { get; set; }

        /// <summary>Пресет лежит в папке данных, его можно удалить</summary>
        public bool Custom { get; set; }

        public List<UniversalPresetChannel> PresetChannels { get; set; } = new List<UniversalPresetChannel>();

        public Dictionary<string, byte[]> ChannelFiles { get; set; } = new Dictionary<string, byte[]>();
    }
}
