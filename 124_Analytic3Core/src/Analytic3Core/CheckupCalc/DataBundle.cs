using Analytic3Core.CheckupCalc.Helpers;
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc
{
    /// <summary>
    /// Класс - связка данных.
    /// </summary>
    public class DataBundle
    {
        /// <summary>
        /// Шум канала.
        /// </summary>
        public double Noise { get; set; }

        /// <summary>
        /// Величина нуля.
        /// </summary>
        public double Gauge { get; set; }

        /// <summary>
        /// Начало интервала.
        /// </summary>
        public double BeginInterval { get; set; }

        /// <summary>
        /// Конец интервала.
        /// </summary>
        public double EndInterval { get; set; }

        /// <summary>
        /// Дрейф нуля.
        /// </summary>
        public double Drift { get; set; }

        /// <summary>
        /// Норма дрейфа.
        /// </summary>
        public bool IsDriftInNorm { get; set; }
    }
}
