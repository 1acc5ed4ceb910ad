/*
 * Defines how measurement code talks to the progress page and builds what it shows. Callers reach
 * an IEvent, for example through IApp.WebEvent, set up a grid and the graphs and tables inside it,
 * then push GraphSeq series and TableCell rows to them by layout index. Render turns scans,
 * centroids and plain text into GraphSeq series, and Color supplies 0xRRGGBB values for series and
 * cells.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;

namespace Rennodex.Msd.Communication.Web
{
    /// <summary>
    /// The page that shows the progress of tunes and tests: a grid of graphs and tables, each addressed by its
    /// layout index.
    /// </summary>
    public interface IEvent
    {
        void InitLayout(uint col, params uint[] indexes);
        void InitGraph(uint layoutIndex, string labelX, string labelY, string header);
        void UpdateGraph(uint layoutIndex, bool append, params GraphSeq[] seqs);
        void InitTable(uint layoutIndex, params string[] headers);
        void UpdateTable(uint layoutIndex, bool append, params TableCell[] cells);
        void ReportGenerated(string path, string serial, string timestamp);
    }

    /// <summary>
    /// The program that shows the page.
    /// </summary>
    public interface IApp
    {
        IEvent WebEvent { get; }
    }

    public enum GraphSeqStyle : byte
    {
        Line,
        Spot,
        Text,
    }

    public class GraphSeq
    {
        public double[] Xs { get; set; }
        public double[] Ys { get; set; }
        /// <summary>
        /// Centroids gives one label per point, the mass with two decimals, and Info gives a single
        /// label with no points; Intensities leaves this null.
        /// </summary>
        public string[] Labels { get; set; }
        public GraphSeqStyle Style { get; set; }
        public bool MarkPoints { get; set; }
        public uint Color { get; set; }
    }

    public class TableCell
    {
        public string Value { get; set; }
        public string Info { get; set; }
        public uint Color { get; set; }
    }

    /// <summary>
    /// Colours as 0xRRGGBB.
    /// </summary>
    public static class Color
    {
        public const uint Black = 0x000000;
        public const uint Green = 0x00A000;
        public const uint Red = 0xE00000;

        private static readonly uint[] Palette = { 0x1F77B4, 0xFF7F0E, 0x2CA02C, 0xD62728, 0x9467BD, 0x8C564B, 0xE377C2, 0x7F7F7F, 0xBCBD22, 0x17BECF };

        public static uint FromIndex(int index)
        {
            // The double modulo keeps negative indexes in range: for index -1, -1 % 10 is -1, plus
            // 10 is 9, and 9 % 10 is 9, so the last palette entry is used; index 12 wraps to entry
            // 2.
            return Palette[((index % Palette.Length) + Palette.Length) % Palette.Length];
        }

        public static uint FromBool(bool value)
        {
            return value ? Green : Red;
        }
    }

    /// <summary>
    /// Graph series of scans.
    /// </summary>
    public static class Render
    {
        public static GraphSeq Intensities(ScanBuilded scan, uint color)
        {
            // The scan's index-to-mass function is called once per value, so Xs and Ys always have
            // the same length, Values.Count.
            var toMass = scan.ValuesIndexToMass;
            return new GraphSeq
            {
                Xs = Enumerable.Range(0, scan.Values.Count).Select(i => toMass(i)).ToArray(),
                Ys = scan.Values.ToArray(),
                Style = GraphSeqStyle.Line,
                Color = color,
            };
        }

        /// <summary>
        /// Delegates to the overload without a colour and then sets Color; that overload leaves
        /// Color at 0, which is Color.Black.
        /// </summary>
        public static GraphSeq Centroids(IEnumerable<Centroid> centroids, uint color)
        {
            var result = Centroids(centroids);
            result.Color = color;
            return result;
        }

        public static GraphSeq Centroids(IEnumerable<Centroid> centroids)
        {
            // The sequence is read into an array once so the three projections below do not
            // enumerate the source three times, and the points, values and labels stay aligned.
            var items = centroids.ToArray();
            return new GraphSeq
            {
                Xs = items.Select(c => (double)c.Mass).ToArray(),
                Ys = items.Select(c => (double)c.Value).ToArray(),
                Labels = items.Select(c => c.Mass.ToString("f2")).ToArray(),
                Style = GraphSeqStyle.Spot,
            };
        }

        /// <summary>
        /// A series with empty coordinate arrays and one label carries only text. Color.Black can
        /// be the default value because it is a const.
        /// </summary>
        public static GraphSeq Info(string text, uint color = Color.Black)
        {
            return new GraphSeq
            {
                Xs = new double[0],
                Ys = new double[0],
                Labels = new[] { text },
                Style = GraphSeqStyle.Text,
                Color = color,
            };
        }
    }
}
