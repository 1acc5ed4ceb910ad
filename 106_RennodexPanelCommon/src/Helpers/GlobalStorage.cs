/*
 * Keeps string values by key in one XML file shared by the whole machine. The file is read once,
 * when the single instance is created, and each write saves every entry again. The get and set
 * accessors lock the same dictionary, so a save never runs alongside another access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Values kept for the whole machine across runs (CommonApplicationData/Rennodex/GlobalStorage.xml),
    /// by key; an absent key reads as null.
    /// </summary>
    public class GlobalStorage
    {
        private readonly string _fileName;
        private readonly Dictionary<string, string> _values;

        public static GlobalStorage Instance { get; } = new GlobalStorage(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rennodex", "GlobalStorage.xml"));

        private GlobalStorage(string fileName)
        {
            _fileName = fileName;
            _values = new Dictionary<string, string>();
            try
            {
                if (File.Exists(fileName))
                {
                    // If a key appears twice in the file, the later item wins.
                    foreach (var item in XDocument.Load(fileName).Root.Elements("Item"))
                        _values[(string)item.Attribute("Key")] = (string)item.Attribute("Value");
                }
            }
            catch (Exception exception)
            {
                // A missing root or malformed file is logged, and the store keeps whatever items
                // were read before the error.
                EventsLogger.Error(this, exception, "{5E0C7A1B-9D42-4F6B-8A3E-1C2D3E4F5A6B}");
            }
        }

        public string this[string key]
        {
            get
            {
                lock (_values)
                {
                    return _values.TryGetValue(key, out var value) ? value : null;
                }
            }
            set
            {
                lock (_values)
                {
                    // The new value stays in memory even if the save below fails.
                    _values[key] = value;
                    try
                    {
                        // The Rennodex folder may not exist before the first write, and Save would
                        // fail without it.
                        Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
                        // A null value is saved as an empty string, so after a restart it reads as
                        // "" rather than null.
                        new XDocument(new XElement("GlobalStorage",
                                _values.Select(p => new XElement("Item", new XAttribute("Key", p.Key), new XAttribute("Value", p.Value ?? "")))))
                            .Save(_fileName);
                    }
                    catch (Exception exception)
                    {
                        EventsLogger.Error(this, exception, "{8B1F2C3D-4E5A-4B6C-9D7E-0F1A2B3C4D5E}");
                    }
                }
            }
        }
    }
}
