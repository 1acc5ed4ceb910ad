/*
 * Converts between Frequencyes values and plain numbers by stripping the letter F from enum names,
 * e.g. F50 and 50.
 */
using System;
using System.Linq;

namespace Rennodex.Panel.MelsaNia.Model
{
    internal static class FrequencyConverter
    {
        public static uint GetFrequency(this Frequencyes freq) => uint.Parse(freq.ToString().Replace("F", ""));
        public static Frequencyes GetFrequency(uint freq) => Enum.GetValues(typeof(Frequencyes)).OfType<Frequencyes>().FirstOrDefault(value => value.ToString().Replace("F", "") == freq.ToString());
    }
}
