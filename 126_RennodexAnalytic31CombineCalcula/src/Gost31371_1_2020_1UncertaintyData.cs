using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Reference;

namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>
    /// Данные о неопределенностях для ГОСТ 31371. 1-2020. 1 
    /// </summary>
    public class Gost31371_1_2020_1UncertaintyData : UncertaintyData
    {
        /// <summary>
        /// Шаблон описания диапазона содержаний
        /// </summary>
        public string RangeViewTemplate { get; set; }

        /// <summary>
        /// Визуальное представление меньшей границы
        /// </summary>
        public string MinView { get; set; }

        /// <summary>
        /// Визуальное представление большей границы
        /// </summary>
        public string MaxView { get; set; }
    }
}
