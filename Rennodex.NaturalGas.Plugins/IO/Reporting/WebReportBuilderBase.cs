/*
 * Assembles an HTML page in one shared buffer. BuildReport clears the buffer and writes the page
 * head with the subclass title. BuildReportBody then fills it through the Write and table helpers,
 * and BuildReport closes the page and saves it as UTF-8 to the setup result's web path. The
 * helpers only make sense while BuildReportBody runs. Every cell or item passes through Text, and
 * numbers are rounded to significant digits through AuxMath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Rennodex.Auxiliary.Mathematic;
using Rennodex.NaturalGas.Calculations;

namespace Rennodex.NaturalGas.IO.Reporting
{
    /// <summary>
    /// HTML report of a calculation: the builder writes its title and body, BuildReport saves the
    /// page to the web report path of the setup result.
    /// </summary>
    public abstract class WebReportBuilderBase<T> where T : class
    {
        private readonly StringBuilder html = new StringBuilder();

        /// <summary>
        /// Cell attributes of an HTML report table; in a row an Attr applies to the cell before it.
        /// </summary>
        public class Attr
        {
            /// <summary>
            /// Spans of 1 and a width of 0 are the defaults and emit no attribute.
            /// </summary>
            private int colspan = 1, rowspan = 1, width;
            private bool red;

            /// <summary>
            /// Each access gives a fresh instance, so chained settings never carry over to another
            /// cell.
            /// </summary>
            public static Attr Make { get { return new Attr(); } }

            public Attr Colspan(int n) { colspan = n; return this; }
            public Attr Rowspan(int n) { rowspan = n; return this; }
            public Attr Width(int n) { width = n; return this; }
            public Attr Red() { red = true; return this; }

            internal bool IsRed { get { return red; } }

            /// <summary>
            /// Builds the attribute text for the opening cell tag; e.g. Colspan(2).Red() gives
            /// colspan="2" and style="color:red", each with a leading space.
            /// </summary>
            internal string ToHtml()
            {
                var sb = new StringBuilder();
                if (colspan > 1) sb.Append(" colspan=\"").Append(colspan).Append('"');
                if (rowspan > 1) sb.Append(" rowspan=\"").Append(rowspan).Append('"');
                if (width > 0) sb.Append(" width=\"").Append(width).Append('"');
                if (red) sb.Append(" style=\"color:red\"");
                return sb.ToString();
            }
        }

        protected CalculationSetupData SetupData { get; private set; }

        /// <summary>
        /// Valid only once BuildReport has stored the setup data; null when the stored options are
        /// not a T.
        /// </summary>
        protected T Options { get { return SetupData.SetupResult.Options as T; } }

        protected virtual string GetReportTitle()
        {
            return string.Empty;
        }

        protected abstract void BuildReportBody();

        /// <summary>
        /// SetupData is set first because the body reads Options through it; the setup must already
        /// hold a result with a web report path.
        /// </summary>
        public void BuildReport(CalculationSetupData sdta)
        {
            SetupData = sdta;
            html.Clear();
            html.AppendLine("<html><head><meta charset=\"utf-8\"><title>" + GetReportTitle() + "</title></head><body>");
            BuildReportBody();
            html.AppendLine("</body></html>");
            File.WriteAllText(sdta.SetupResult.ReportPathWeb, html.ToString(), Encoding.UTF8);
        }

        protected void Write(params object[] items)
        {
            foreach (object item in items) html.Append(Text(item));
        }

        protected void WriteLine(params object[] items)
        {
            Write(items);
            html.AppendLine();
        }

        protected void WriteLineBreak(params object[] items)
        {
            Write(items);
            html.AppendLine("<br>");
        }

        /// <summary>
        /// Writes the line only when item number checkedIndex is not empty.
        /// </summary>
        protected void WriteLineBreakChecked(int checkedIndex, params object[] items)
        {
            // With items (label, value) and checkedIndex 1, a null or empty value drops the whole
            // line, label included; checkedIndex must lie inside items.
            if (!string.IsNullOrEmpty(Text(items[checkedIndex]))) WriteLineBreak(items);
        }

        /// <summary>
        /// The value to the report's significant digits (the options' ReportRoundLength, 4 without
        /// one); "-" for NaN.
        /// </summary>
        protected string SDRoundStr(double number)
        {
            // Reflection lets any options type with a ReportRoundLength property set the digit
            // count; its value goes through Convert.ToInt32.
            PropertyInfo p = Options.GetType().GetProperty("ReportRoundLength");
            return SDRoundStr(number, p != null ? Convert.ToInt32(p.GetValue(Options, null)) : 4);
        }

        protected static string SDRoundStr(double number, int length)
        {
            // The decimal count comes from AuxMath.SDRoundLen for this value and length.
            return RoundStr(number, SDRoundLen(number, length));
        }

        protected static int SDRoundLen(double number, int length)
        {
            return AuxMath.SDRoundLen(number, length);
        }

        protected static string RoundStr(double number, int length)
        {
            // Fixed-point format with exactly length decimals, so trailing zeros stay and the
            // separator follows the current culture.
            return double.IsNaN(number) ? "-" : AuxMath.Round(number, length).ToString("f" + length);
        }

        public static string Red(string text)
        {
            return "<font color=\"red\">" + text + "</font>";
        }

        /// <summary>
        /// Border 1 here; both the T and TN variants give border 0.
        /// </summary>
        protected void WriteTableHeader(string title = null) { WriteTable(title, 1); }
        protected void WriteTableHeaderT(string title) { WriteTable(title, 0); }
        protected void WriteTableHeaderTN(string title) { WriteTable(title, 0); }

        private void WriteTable(string title, int border)
        {
            // A title, if any, goes out as raw HTML before the table tag.
            if (!string.IsNullOrEmpty(title)) html.AppendLine(title);
            html.AppendLine("<table border=\"" + border + "\" cellspacing=\"0\" cellpadding=\"3\">");
        }

        /// <summary>
        /// Closes the table, followed by that many line breaks.
        /// </summary>
        protected void WriteTableFooter(int breaks = 0)
        {
            html.AppendLine("</table>");
            for (int i = 0; i < breaks; i++) html.AppendLine("<br>");
        }

        /// <summary>
        /// Every header overload writes th cells and every data overload writes td cells; the T and
        /// TN suffixes change nothing.
        /// </summary>
        protected void WriteTableHeaderRow(params object[] cells) { WriteRow("th", cells); }
        protected void WriteTableHeaderRow(IEnumerable<object> cells) { WriteRow("th", cells); }
        protected void WriteTableHeaderRowT(params object[] cells) { WriteRow("th", cells); }
        protected void WriteTableHeaderRowTN(params object[] cells) { WriteRow("th", cells); }
        protected void WriteTableDataRow(params object[] cells) { WriteRow("td", cells); }
        protected void WriteTableDataRow(IEnumerable<object> cells) { WriteRow("td", cells); }
        protected void WriteTableDataRowT(params object[] cells) { WriteRow("td", cells); }
        protected void WriteTableDataRowTN(params object[] cells) { WriteRow("td", cells); }

        private void WriteRow(string tag, IEnumerable<object> cells)
        {
            var row = new List<KeyValuePair<object, Attr>>();
            foreach (object cell in cells)
            {
                // An Attr that follows a cell replaces that cell's attributes, so ("A",
                // Attr.Make.Colspan(2), "B") gives two cells, with A spanning two columns. An Attr
                // that opens a row has no cell before it, so it becomes a cell itself, written
                // through Convert.ToString.
                if (cell is Attr attr && row.Count > 0)
                    row[row.Count - 1] = new KeyValuePair<object, Attr>(row[row.Count - 1].Key, attr);
                else
                    row.Add(new KeyValuePair<object, Attr>(cell, null));
            }
            html.Append("<tr>");
            foreach (var cell in row)
                html.Append('<').Append(tag).Append(cell.Value != null ? cell.Value.ToHtml() : string.Empty).Append('>')
                    .Append(Text(cell.Key)).Append("</").Append(tag).Append('>');
            html.AppendLine("</tr>");
        }

        /// <summary>
        /// Null gives empty text, strings pass unchanged, other sequences are flattened
        /// recursively, and anything else goes through Convert.ToString.
        /// </summary>
        private static string Text(object item)
        {
            if (item == null) return string.Empty;
            if (item is string s) return s;
            if (item is IEnumerable e && !(item is string))
            {
                var sb = new StringBuilder();
                foreach (object o in e) sb.Append(Text(o));
                return sb.ToString();
            }
            return Convert.ToString(item);
        }
    }
}
