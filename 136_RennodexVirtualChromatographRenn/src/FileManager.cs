/*
 * Keeps one named file in a fixed log folder under the common application data directory, creating
 * the folder and an empty file on construction, and writes or reads a whole object as XML through
 * SerializerHelper.
 */
using System;
using System.IO;
using System.IO.Ports;
using Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager
{
    internal class FileManager
    {
        private static readonly String LogPath =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Rennodex", "Logs", "LiquidChromatograph.LAS");
        private readonly string _filePath;


        public FileManager(String fileName)
        {
            _filePath = Path.Combine(LogPath, fileName);
            Initialization();
        }

        private void Initialization()
        {
            if (!Directory.Exists(LogPath))
            {
                Directory.CreateDirectory(LogPath);
            }
            if (!File.Exists(_filePath))
            {
                // Create a file to write to. 
                File.Create(_filePath).Dispose();
            }
        }

        /// <summary>
        /// Writes to Xml file
        /// </summary>
        public void WriteXmlFile<T>(T obj)
        {
            // Any failure is swallowed, so a caller can't tell that a write was lost.
            try
            {
                var stringBuilder = SerializerHelper.ToXmlString(obj);
                    // FileMode.Create replaces the file's whole content with this object, and
                    // FileShare.Read lets readers open the file meanwhile.
                    using (var sw = new StreamWriter(new FileStream(_filePath, FileMode.Create, FileAccess.Write, FileShare.Read)))
                    {
                        sw.Write(stringBuilder);
                        sw.Flush();
                    }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Reads XML file
        /// </summary>
        public T ReadXmlFile<T>()
        {
            try
            {
                // OpenOrCreate recreates an empty file if it was deleted after construction.
                using (var sr = new StreamReader(new FileStream(_filePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read)))
                {
                        var serializer = SerializerHelper.FromXmlString<T>(sr.ReadToEnd());
                        return serializer;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as one from deserializing, returns default(T), which is null
                // for reference types.
                return default(T);
            }
        }

    }
}
