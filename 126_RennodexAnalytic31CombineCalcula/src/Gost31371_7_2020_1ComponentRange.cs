using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Reference;

namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>
    /// диапазон компонентов для ГОСТ 31371. 7 - 2020.1
    /// </summary>
    public class Gost31371_7_2020_1ComponentRange
    {
        /// <summary>
        /// Наименование группы компонентов
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Минимальное значение
        /// </summary>
        public double Min { get; set; }
        /// <summary>
        /// Максимальное значение
        /// </summary>
        public double Max { get; set; }
    }
}
