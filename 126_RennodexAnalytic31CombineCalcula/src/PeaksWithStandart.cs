/*
 * Plain data holders with no logic: a named item carries a list of standard names, each paired
 * with a numeric coefficient.
 */
using System.Collections.Generic;

namespace Rennodex.Analytic31.Combine.Calculations
{
    public class PeaksWithStandart
    {
        public string Name { get; set; }
        /// <summary>
        /// Null until assigned, since nothing here creates the list.
        /// </summary>
        public List<PeaksWithStandartValues> Values { get; set; }
    }
    public class PeaksWithStandartValues
    {
        public string Standard { get; set; }
        public double Coefficient { get; set; }
    }
}
