using System.Collections.Generic;

namespace Rennodex.ReportHelper
{
    /// <summary>One cell of a report table: its text and the format of the cell.</summary>
    public class Cell
    {
        public Cell(string text, string format)
        {
            Text = text;
            Format = format;
        }

        public string Text { get; set; }
        /// <summary>Cell format code of the report ("R" right-aligned...).</summary>
        public string Format { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>A row of report cells.</summary>
    public class Cells : List<Cell>
    {
        public void AddCell(string text, string format)
        {
            Add(new Cell(text, format));
        }
    }
}
