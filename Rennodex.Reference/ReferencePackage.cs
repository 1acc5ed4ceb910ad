using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Reference
{
    /// <summary>One row of a reference table: its cells as text.</summary>
    [Serializable]
    public class TabRow : List<string>
    {
        public TabRow()
        {
        }

        public TabRow(IEnumerable<string> cells) : base(cells)
        {
        }
    }

    /// <summary>The rows of a reference table.</summary>
    [Serializable]
    public class TabRows : List<TabRow>
    {
    }

    /// <summary>A substance of the reference: its names (the first is the main one, the rest synonyms).</summary>
    [Serializable]
    public class ReferenceComponent
    {
        public List<string> Names { get; set; } = new List<string>();

        public string Name
        {
            get { return Names.FirstOrDefault(); }
        }
    }

    /// <summary>
    /// Reference data a calculation uses: the substances with their synonyms and named tables
    /// (constants, coefficients).
    /// </summary>
    [Serializable]
    public class ReferencePackage
    {
        private readonly Dictionary<string, TabRows> _tables = new Dictionary<string, TabRows>();

        public List<ReferenceComponent> Components { get; set; } = new List<ReferenceComponent>();

        public IEnumerable<string> TableNames
        {
            get { return _tables.Keys; }
        }

        /// <summary>The table under name, or defaultTable when the package has none.</summary>
        public TabRows GetTable(string name, TabRows defaultTable = null)
        {
            TabRows table;
            return name != null && _tables.TryGetValue(name, out table) ? table : defaultTable;
        }

        public void SetTable(string name, TabRows table)
        {
            _tables[name] = table;
        }

        /// <summary>
        /// True when both names are equal (ignoring case) or stand in one component's name list.
        /// </summary>
        public bool IsRefSynonim(string name1, string name2)
        {
            if (name1 == null || name2 == null) return false;
            if (string.Equals(name1, name2, StringComparison.CurrentCultureIgnoreCase)) return true;
            var component = Components.FirstOrDefault(c => c.Names.Any(n => string.Equals(n, name1, StringComparison.CurrentCultureIgnoreCase)));
            return component != null && component.Names.Any(n => string.Equals(n, name2, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
