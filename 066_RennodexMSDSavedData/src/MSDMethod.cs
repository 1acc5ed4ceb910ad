/*
 * Saves and loads a method's text, preceded by a fixed six-byte header. Load checks the header
 * first; if it does not match, Load rewinds the stream to where it started and returns null. This
 * requires a seekable stream.
 */
using System.Linq;
using System.IO;
using Rennodex.MSD.Settings;


namespace Rennodex.MSD.SavedData
{
    public class MSDMethod
    {
        private static readonly byte[] Header = { (byte) 'M', (byte) 'A', (byte) '-', (byte) 'S', (byte) 'F', (byte) 'I' };

        public static bool CheckHeader(Stream stream)
        {
            // All stops reading at the first byte that differs.
            return Header.All(b => Helper.ReadUByte(stream) == b);
        }

        public void SaveHeader(Stream stream)
        {
            foreach (var b in Header)
            {
                Helper.WriteUByte(stream, b);
            }

        }

        public static MSDMethod Load(Stream stream)
        {
            var position = stream.Position;
            if (!CheckHeader(stream))
            {
                stream.Position = position;
                return null;
            }
            return new MSDMethod {Text = Helper.ReadString(stream)};
        }

        public void Save(Stream stream)
        {
            SaveHeader(stream);
            Helper.WriteString(stream, Text);
        }

        public string Text { get; set; }
    }
}
