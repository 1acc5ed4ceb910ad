/*
 * Loads a reference table of critical values once per calculation setup, keeps for each recognised
 * criterion a list of (measurement count, critical value, digits) for the chosen confidence level
 * in static properties, and answers lookups by sample size. Initialize must run before any outlier
 * check reads Grubs1Values or the other lists, because each property stays null until a table row
 * with the matching name has been read. The checks then pass one of these lists and their sample
 * size to GetKrit, which returns an exact or linearly interpolated critical value together with
 * the number of digits to round to.
 */
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Source;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7;
using System.Collections.Generic;
using System;
using System.Windows.Forms;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    /// <summary>
    /// Класс обеспечивает расчет критических значений выбросов в данных для заданной вероятности
    /// </summary>
    public static class KritValues
    {
        /// <summary>
        /// инициализировать значения таблицы критических значений для критериев с заданной в настройках 
        /// доверительной вероятностью
        /// </summary>
        /// <param name="options"></param>
        public static void Initialize(CalculationOptions options)
        {
            bool fromExcel;
            string pathKrit = options.ReferenceSetPath;
            KritTable kritTabl = KritTable.Load(pathKrit, out fromExcel); // если из справочника, то добавить стьюдента
            // When the table came from the Excel source, the criteria are written back into the
            // reference set file; the second Load call reuses fromExcel, and its new value only
            // decides whether the message also mentions critical parameters.
            if (fromExcel) 
            {
                try
                {
                    // A failed save is caught and only reported, so the calculation continues with
                    // the table already loaded in memory.
                    KritTable.Save(ReferenceTable.Load(pathKrit, out fromExcel), kritTabl, pathKrit);
                    MessageBox.Show($"В файл справочных данных были автоматически добавлены данные по критериям{(fromExcel ? " и критическим параметрам" : "")}");
                }
                catch (Exception) { MessageBox.Show("Ошибка при сохранении набора справочных данных при автоматическом обновлении"); }
            }
            // options must be a CalculationPreset71P1_2 or a CalculationPreset71P1R; any other
            // type makes the second cast throw. Alpha95 selects the Prob95/Digits95 columns, and
            // Alpha99 selects the 99% columns.
            var is95 = (options is CalculationPreset71P1_2 ? ((CalculationPreset71P1_2)options).AlphaSize : ((CalculationPreset71P1R)options).AlphaSize) == AlphaSize.Alpha95;
            foreach (var item in kritTabl)
            {
                string name = item.Name;
                // Rows without values are skipped, so their property keeps whatever an earlier
                // Initialize call stored, or stays null.
                if (item.Values != null)
                {
                    Dictionary<uint, MeasureValue> tempDict = new Dictionary<uint, MeasureValue>();
                    List<SingleMeasureValue> tempList = new List<SingleMeasureValue>();
                    foreach (MeasureValue value in item.Values)
                    {
                        // The dictionary only detects a measurement count repeated within one
                        // criterion. The list keeps the table's row order, and GetKrit relies on
                        // that order being ascending by count.
                        if (tempDict.ContainsKey(value.MeasureCount))
                        { throw new AlgorithmException("Дважды задано значение критерия {0} для числа измерений {1}", name, value.MeasureCount); }
                        tempDict.Add(value.MeasureCount, value);
                        tempList.Add(
                            is95 ? new SingleMeasureValue(value.MeasureCount, value.Prob95, value.Digits95)
                            : new SingleMeasureValue(value.MeasureCount, value.Prob99, value.Digits99));
                    }
                    // Names must match exactly, including the leading spaces of the multi-outlier
                    // rows; rows with any other name are read and checked but not stored.
                    switch (item.Name)
                    {
                        case "Стьюдента":
                            StudValues = tempList;
                            break;
                        case "Граббса 1":
                            Grubs1Values = tempList;
                            break;
                        case "   2 выброса":
                            Grubs22Values = tempList;
                            break;
                        case "   3 выброса":
                            Grubs23Values = tempList;
                            break;
                        case "   4 выброса":
                            Grubs24Values = tempList;
                            break;
                        case "Граббса 2 (1 высокий и 1 низкий)":
                            Grubs3Values = tempList;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// значения критерия граббса 1
        /// </summary>
        public static List<SingleMeasureValue> Grubs1Values
        { get; private set; }
        /// <summary>
        /// значения критерия граббса 2 для двух высоких выбросов
        /// </summary>
        public static List<SingleMeasureValue> Grubs22Values
        { get; private set; }
        /// <summary>
        /// значения критерия граббса 2 для трех высоких выбросов
        /// </summary>
        public static List<SingleMeasureValue> Grubs23Values
        { get; private set; }
        /// <summary>
        /// значения критерия граббса 2 для четырех высоких выбросов
        /// </summary>
        public static List<SingleMeasureValue> Grubs24Values
        { get; private set; }
        /// <summary>
        /// значения критерия граббса 3
        /// </summary>
        public static List<SingleMeasureValue> Grubs3Values
        { get; private set; }
        /// <summary>
        /// значения критерия стьюдента
        /// </summary>
        public static List<SingleMeasureValue> StudValues
        { get; private set; }

        //ищет критическое значение и количество знаков
        /// <summary>
        /// найти критическое значение и количество знаков в зависимости от объема измерительных данных
        /// </summary>
        /// <param name="kritValues"></param>
        /// <param name="n"></param>
        /// <param name="digits"></param>
        /// <param name="byNeighbs"></param>
        /// <returns></returns>
        public static double GetKrit(List<SingleMeasureValue> kritValues, int n, out int digits, out bool byNeighbs)
        {
            double retVal;
            // The list must be non-empty and sorted by ascending MeasureCount, because the last
            // entry is taken as the largest count and the first entry as the smallest.
            uint maxN = kritValues[kritValues.Count - 1].MeasureCount;
            int res;
            // A sample larger than the table's range uses the last entry unchanged, with byNeighbs
            // false; the value is not extrapolated.
            if (n > maxN)
            { res = kritValues.Count - 1; }
            else
            {
                uint minN = kritValues[0].MeasureCount;
                if (n < minN)
                { throw new AlgorithmException("Нет значения критерия для n = {0}, значения начинаются с {1}", n, minN); }
                else
                { res = kritValues.FindIndex(m => m.MeasureCount == n); }
            }
            // res is -1 only when n lies inside the table's range but has no row of its own.
            if (res != -1)
            {
                SingleMeasureValue m = kritValues[res];
                retVal = m.Prob;
                digits = m.Digits;
                byNeighbs = false;
            }
            else
            {
                // ind1 ends at the entry just below n; because n lies above the first count and
                // below some later one, ind1 + 1 always exists. Example: rows (10, 2.0, 3) and
                // (12, 2.4, 2) with n = 11 give 2.0 + 0.4·1/2 = 2.2, digits 2, byNeighbs true.
                int ind1 = 0;
                for (int i = 0; i < kritValues.Count; i++)
                { if (kritValues[i].MeasureCount > n) { ind1 = i - 1; break; } }
                SingleMeasureValue m1 = kritValues[ind1];
                double krital = m1.Prob;
                int dig1 = m1.Digits;
                SingleMeasureValue m2 = kritValues[ind1 + 1];
                double krital2 = m2.Prob;
                int dig2 = m2.Digits;
                // The interpolated value keeps only the smaller of its two neighbours' digit
                // counts.
                digits = dig1 < dig2 ? dig1 : dig2;
                retVal = krital + (krital2 - krital) * (n - m1.MeasureCount) / (m2.MeasureCount - m1.MeasureCount);
                byNeighbs = true;
            }
            return retVal;
        }
    }

    /// <summary>
    /// single measure value
    /// </summary>
    public class SingleMeasureValue
    { /// <summary>
        /// measure count
        /// </summary>
        public uint MeasureCount { get; set; }
        /// <summary>
        /// value
        /// </summary>
        public double Prob { get; set; }
        /// <summary>
        /// digits count
        /// </summary>
        public int Digits { get; set; }

        /// <summary>
        /// The parameterless constructor leaves the count, the value and the digits at zero.
        /// </summary>
        public SingleMeasureValue() { }

        public SingleMeasureValue(uint measureCount, double prob, int digits)
        { MeasureCount = measureCount; Prob = prob; Digits = digits; }
    }
}
