/*
 * Locates the folder of saved tune settings and fills the three setup file lists held by Helper
 * from that folder and its CI+ and CI- subfolders. The same class also inserts text at a text box
 * caret, checks number, list and range input with regular expressions, and parses decimal strings
 * written with either a comma or a period.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Rennodex.MSD.Settings.UI
{
    public static class Utils
    {


        public const string CIPlus = "CI+";
        public const string CIMinus = "CI-";
        /// <summary>
        /// Capture group 1 holds the whole number, for example "12.5"; only a period is accepted as
        /// the decimal separator, and no sign is allowed.
        /// </summary>
        public const string DoublePattern = @"(\d+(\.\d+)?)";
        public const string IntPattern = @"(\d+)";
        /// <summary>
        /// Matches two such numbers around a hyphen with optional spaces, for example " 10.5 - 20
        /// "; groups 1 and 3 hold the two bounds.
        /// </summary>
        public const string RangeDoubleValue = @"^\s*(\d+(\.\d+)?)\s*-\s*(\d+(\.\d+)?)\s*$";


        private static string _MSDSettingsPath;


        /// <summary>
        /// Returns the assigned path when it is non-empty, and otherwise the TuneSettings folder
        /// under the common application data folder, which ends with a backslash.
        /// </summary>
        public static string MSDSettingsPath
        {
            get
            {
                if (!string.IsNullOrEmpty(_MSDSettingsPath)) return _MSDSettingsPath;

                string msdSettingsPath = null;

                if (string.IsNullOrEmpty(msdSettingsPath))
                {
                    msdSettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                      @"\Rennodex\TuneSettings\";
                }

                return msdSettingsPath;
            }
            set { _MSDSettingsPath = value; }
        }

        public static void ReloadSettings()
        {
            // New collections replace Helper's lists on each reload, so entries are not appended
            // to those from earlier reloads.
            Helper.SetupsList = new ObservableCollection<string>();
            Helper.SetupListCIPlus = new ObservableCollection<string>();
            Helper.SetupListCIMinus = new ObservableCollection<string>();
            var msdSettingsPath = MSDSettingsPath;
            // The subfolder paths are built by plain concatenation, so a custom MSDSettingsPath
            // must end with a separator or CI+ and CI- become sibling names instead of subfolders.
            CollectAllFiles(Helper.SetupsList, msdSettingsPath);
            CollectAllFiles(Helper.SetupListCIPlus, msdSettingsPath + CIPlus);
            CollectAllFiles(Helper.SetupListCIMinus, msdSettingsPath + CIMinus);
        }

        public static void SetLanguage()
        {
        }

        private static void CollectAllFiles(IList<string> collection, string path)
        {
            // A missing folder adds no files, but the list still gets its trailing empty entry.
            if (Directory.Exists(path))
            {
                foreach (string file in Directory.EnumerateFiles(path, "*", SearchOption.TopDirectoryOnly))
                {
                    collection.Add(file);
                }
            }

            // Only the first entry whose file name equals LastSettingFileName, by ordinal
            // comparison, is removed from the list.
            var lastSetting = collection.FirstOrDefault(a => Path.GetFileName(a) == LastSettingFileName);

            if (!string.IsNullOrEmpty(lastSetting)) collection.Remove(lastSetting);

            collection.Add("");
        }

        public static void PutSymbol(this TextBox txtBox, string symbol)
        {
            if (ReferenceEquals(txtBox, null))
                return;
            if (string.IsNullOrEmpty(symbol))
                return;

            // Example: text "ab" with the caret at 1 and symbol "°" gives "a°b" with the caret at
            // 2; an unfocused box gets the symbol appended at the end.
            if (txtBox.IsFocused)
            {
                var caretIndex = txtBox.CaretIndex;
                var leftText = txtBox.Text.Substring(0, caretIndex);
                var rightText = txtBox.Text.Substring(caretIndex, txtBox.Text.Length - caretIndex);
                txtBox.Text = leftText + symbol + rightText;
                txtBox.CaretIndex = caretIndex + symbol.Length;
                return;
            }
            txtBox.Text += symbol;
        }

        public static bool IsSingleIntValue(string value)
        {
            var regex = new Regex(@"^\s*\d+\s*$");
            return regex.Match(value).Success;
        }

        public static bool IsSingleFloatValue(string value)
        {
            var regex = new Regex(@"^\s*" + DoublePattern + @"\s*$");
            return regex.Match(value).Success;
        }

        /// <summary>
        /// Accepts numbers separated by whitespace, a comma or a semicolon, for example "1.5, 2;3";
        /// because a comma is a separator, "1,5" also matches, as two values.
        /// </summary>
        public static bool IsMultiFloatValue(string value)
        {
            var regex = new Regex(@"^\s*\d+(\.\d+)?((\s+|,|;)\s*\d+(\.\d+)?)*$");
            return regex.Match(value).Success;
        }

        public static bool IsMultiIntValue(string value)
        {
            var regex = new Regex(@"^\s*\d+((\s+|,|;)\s*\d+)*$");
            return regex.Match(value).Success;
        }

        public static bool IsRangeValue(string value)
        {
            // Whole numbers only; IsRangeDoubleValue also accepts decimals.
            var regex = new Regex(@"^\s*(\d+)\s*-\s*(\d+)\s*$");
            return regex.Match(value).Success;
        }

        public static bool IsRangeDoubleValue(string value)
        {
            var regex = new Regex(RangeDoubleValue);
            return regex.Match(value).Success;
        }

        public static string LastSettingFileName = Properties.Resources.Utils_LastSettingFileName;

        [Localizable(false)]
        public static string ReplaceEx(this string source, string search, string replace)
        {
            var result = source;
            // Searches from the start again after each substitution, using ordinal comparison,
            // until no occurrence is left.
            var index = result.IndexOf(search, 0, StringComparison.Ordinal);
            while (index > -1)
            {
                result = result.Substring(0, index) + replace + result.Substring(index + search.Length);
                index = result.IndexOf(search, 0, StringComparison.Ordinal);
            }
            return result;
        }

        public static double ToDouble(this string value)
        {
            var tempString = value.ReplaceEx(",", ".");
            return Convert.ToDouble(tempString, CultureInfo.InvariantCulture);
        }
    }
}
