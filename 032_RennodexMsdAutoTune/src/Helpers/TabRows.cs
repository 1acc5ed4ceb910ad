using System;
using System.Collections.Generic;
using System.IO;

namespace Rennodex.Msd.AutoTune.Helpers
{
    /// <summary>
    /// A tab-separated table: the first row holds the column names, the first column the row keys.
    /// </summary>
    public class TabRows
    {
        private readonly List<string[]> _rows = new List<string[]>();

        public TabRows()
        {
        }

        public TabRows(TextReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                _rows.Add(line.Split('\t'));
            }
        }

        /// <summary>
        /// The index of the row whose first cell is the key (case ignored), or -1.
        /// </summary>
        public int Row(string key)
        {
            return _rows.FindIndex(row => row.Length > 0 && string.Equals(row[0], key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The index of the column whose name (in the first row) is the key (case ignored), or -1.
        /// </summary>
        public int Col(string key)
        {
            return _rows.Count == 0 ? -1 : Array.FindIndex(_rows[0], name => string.Equals(name, key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The cell, or null outside the table or for an empty cell.
        /// </summary>
        public string this[int row, int col]
        {
            get
            {
                if (row < 0 || row >= _rows.Count || col < 0 || col >= _rows[row].Length) return null;
                var value = _rows[row][col];
                return string.IsNullOrEmpty(value) ? null : value;
            }
        }
    }
}
