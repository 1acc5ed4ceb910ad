/*
 * Keeps an INI file in memory as sections in file order, each holding keys in insertion order.
 * Load rebuilds the section list from a file and Save writes it back. Name lookups ignore case, so
 * AddSection and AddKey return an existing entry rather than add a second one. The typed getters
 * parse text in the invariant culture and fall back to the default when the key is missing or its
 * value does not parse. The numeric SetValue overloads format the same way, so a value read back
 * after Save gives the same number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>An INI file: [Section] lines followed by Key=Value lines; numbers in the invariant culture.</summary>
    public class IniFile
    {
        private readonly List<IniSection> _sections = new List<IniSection>();

        public void Load(string fileName)
        {
            // Clearing first means Load replaces what an earlier Load read instead of merging with
            // it.
            _sections.Clear();
            IniSection section = null;
            foreach (var raw in File.ReadAllLines(fileName))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // "[Main]" gives the name "Main". A repeated header returns the earlier
                    // section, so its keys merge into one section.
                    section = AddSection(line.Substring(1, line.Length - 2));
                    continue;
                }
                var eq = line.IndexOf('=');
                // Lines before the first header are skipped. So are lines with no '=' and lines
                // with an empty key, such as "=5". Blank and comment lines are therefore not kept
                // by a later Save.
                if (section == null || eq <= 0) continue;
                // Only the key is trimmed again. Splitting at the first '=' turns "Path=a=b" into
                // the value "a=b". A repeated key overwrites the earlier value, so the last one
                // wins.
                section.AddKey(line.Substring(0, eq).Trim()).SetValue(line.Substring(eq + 1));
            }
        }

        public void Save(string fileName)
        {
            var lines = new List<string>();
            foreach (var section in _sections)
            {
                lines.Add("[" + section.Name + "]");
                // A key whose value was never set is written as "Name=", because a null string
                // concatenates as empty.
                lines.AddRange(section.Keys.Select(k => k.Name + "=" + k.Value));
            }
            File.WriteAllLines(fileName, lines);
        }

        /// <summary>The section of that name (case-insensitive); null when there is none.</summary>
        public IniSection GetSection(string name)
        {
            return _sections.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The section of that name, added when there is none.</summary>
        public IniSection AddSection(string name)
        {
            var section = GetSection(name);
            if (section == null) _sections.Add(section = new IniSection(name));
            return section;
        }
    }

    public class IniSection
    {
        private readonly List<IniKey> _keys = new List<IniKey>();

        public IniSection(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public IEnumerable<IniKey> Keys
        {
            get { return _keys; }
        }

        /// <summary>The key of that name, added when there is none.</summary>
        public IniKey AddKey(string name)
        {
            var key = Find(name);
            if (key == null) _keys.Add(key = new IniKey(name));
            return key;
        }

        public string GetStringValue(string name, string defaultValue)
        {
            var key = Find(name);
            return key == null ? defaultValue : key.Value;
        }

        /// <summary>A folder or file path: the value as written.</summary>
        public string GetStringPath(string name, string defaultValue)
        {
            return GetStringValue(name, defaultValue);
        }

        public double GetDouble(string name, double defaultValue)
        {
            double value;
            // A missing key passes null to TryParse, which fails, so the default is returned. Text
            // that is not a number also gives the default.
            return double.TryParse(GetStringValue(name, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public int GetInt(string name, int defaultValue)
        {
            int value;
            return int.TryParse(GetStringValue(name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        private IniKey Find(string name)
        {
            return _keys.FirstOrDefault(k => string.Equals(k.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class IniKey
    {
        public IniKey(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }

        public void SetValue(string value)
        {
            Value = value;
        }

        public void SetValue(double value)
        {
            // The "R" format gives text that GetDouble parses back to the same double.
            Value = value.ToString("R", CultureInfo.InvariantCulture);
        }

        public void SetValue(int value)
        {
            Value = value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
