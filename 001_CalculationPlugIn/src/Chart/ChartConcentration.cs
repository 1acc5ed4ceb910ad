using System;
using System.Collections.ObjectModel;

namespace CalculationPlugIn.Chart
{
    /// <summary>
    /// Points of one chart: the gas (or ratio) index and its values over the analyses.
    /// </summary>
    public class ChartConcentration
    {
        public int IndexComponent { get; set; }
        public ObservableCollection<DateConcentrationPair> DateConcentrationPairs { get; set; }
    }

    /// <summary>
    /// One point: the analysis number and date, the value and the limit it is compared with.
    /// </summary>
    public class DateConcentrationPair
    {
        public int Index { get; set; }
        public DateTime AnalyseDate { get; set; }
        public double Concentration { get; set; }
        public double LimitValue { get; set; }
    }
}
