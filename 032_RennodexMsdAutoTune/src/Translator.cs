/*
 * Gives display text for keys from a tab-separated table, using the column named by the current
 * culture's two-letter language code. An unreadable file gives an empty table, and a null cell
 * falls back to the key itself.
 */
using System.Globalization;
using System.IO;
using Rennodex.Msd.AutoTune.Helpers;

namespace Rennodex.Msd.AutoTune
{
    class Translator
    {
        #region Properties

        private readonly TabRows _rows;
        private readonly int _col;

        public string this[string key] => _rows[_rows.Row(key), _col] ?? key;

        #endregion

        public Translator(string path)
        {
            try
            {
                using (var reader = new StreamReader(path))
                    _rows = new TabRows(reader);
            }
            catch
            {
                _rows = new TabRows();
            }
            _col = _rows.Col(CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
        }
    }
}
