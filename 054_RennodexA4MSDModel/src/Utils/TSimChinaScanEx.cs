/*
 * Wraps a China-mode scan read-only for use in RangeSim and adds its position in the source scan
 * list. Masses, retention time and window width come from the wrapped scan, and the two setters
 * throw NotSupportedException.
 */
using Rennodex.A4MSD.Model.Classes.Modes;

namespace Rennodex.A4MSD.Model.Utils
{
    /// <summary>Скан TSim Китай.</summary>
    public class TSimChinaScanEx : ISimScan
    {
        readonly TSimChinaScan _scan;

        /// <summary>Конструктор.</summary>
        public TSimChinaScanEx(TSimChinaScan scan, int scanIndex)
        {
            _scan = scan;
            // ScanIndex is the index the China builder passes in, and it is later recorded in
            // OriginalScanIndexes.
            ScanIndex = scanIndex;
        }

        /// <summary>Индекс скана.</summary>
        public int ScanIndex { get; private set; }

        /// <summary>Массы.</summary>
        public double[] Masses { get { return _scan.Masses; } }

        /// <summary>Время удержания, мин.</summary>
        public double RetentionTime { get { return _scan.RetentionTime; } set { throw new System.NotSupportedException(); } }

        /// <summary>Время окна, мин.</summary>
        public double WindowWidth { get { return _scan.WindowWidth; } set { throw new System.NotSupportedException(); } }
    }
}
