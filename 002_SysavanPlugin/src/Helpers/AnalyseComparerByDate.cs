using System;
using System.Collections;
using System.Globalization;
using PlugIn;

namespace SysavanPlugin.Helpers
{
    /// <summary>
    /// Orders analyses by analysis date (text in ru-RU form, day first).
    /// </summary>
    public class AnalyseComparerByDate : IComparer
    {
        private readonly IFormatProvider _culture = new CultureInfo("ru-RU", true);

        public int Compare(object x, object y)
        {
            return DateTime.Parse(((Analyse)x).AnalyseDate, _culture).CompareTo(DateTime.Parse(((Analyse)y).AnalyseDate, _culture));
        }
    }

    /// <summary>
    /// Operating state of equipment.
    /// </summary>
    public enum OsmState
    {
        Working,
        InSpare,
        OutOfService
    }
}
