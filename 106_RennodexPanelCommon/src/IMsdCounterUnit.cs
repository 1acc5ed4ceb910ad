using System;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Converts a counter's time into its display unit.
    /// </summary>
    public interface IMsdCounterUnit
    {
        string Name { get; }
        int Convert(TimeSpan source); // конвертация TimeSpan в единицу измерения счетчика
    }
}
