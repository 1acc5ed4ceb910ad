/*
 * Tests a sorted sample for one to four outliers on the same side. With one candidate it uses the
 * Grubs1 statistic; with more it uses a sum-based statistic and the 2-, 3- or 4-outlier table. A
 * sample under five values is handed to DopCheck when one is attached; otherwise the method
 * reports too few values. It returns 0 for no outlier, 1 for too few values, 2 for several
 * outliers, and 3 for a single flagged value or for outliers that DopCheck found in a short
 * sample. ejectsNumbers holds positions in the sorted input.
 */
using Rennodex.Auxiliary.Mathematic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2;
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Ejection
{
    /// <summary>
    /// Проверяет ГОСТа на наличие выбросов при помощи Grubs2
    /// </summary>
    public sealed class Grubs2OrManySimilarEjectionCheck : EjectionCheckBase, IEjectionCheck
    {
        private static int minN = 5;
        private int _digits;
        /// <summary>
        /// Округление, использованное для вычисления критического значения
        /// в методе StartCalculation
        /// </summary>
        public int KritRound { get { return _digits; } }

        /// <summary>
        /// Проверить на наличие выбросов
        /// </summary>
        /// <param name="responces">массив проверяемых значений</param>
        /// <param name="ejectsNumbers"></param>
        /// <param name="fact"></param>
        /// <param name="krit"></param>
        public int StartCalculation(double[] responces, out int[] ejectsNumbers, out double fact, out double krit)
        {
            ejectsNumbers = null;
            if (responces.Length < minN)
            {
                // DopCheck's fact, krit, indices and rounding are passed through unchanged; only
                // its code 2 becomes 3, while 0 and 1 are returned as they are.
                if (DopCheck != null)
                {
                    var ret = DopCheck.StartCalculation(responces, out ejectsNumbers, out fact, out krit);
                    _digits = DopCheck.KritRound;
                    if (ret != 2) return ret;
                    else return 3; //не хватает минималки и они подозрительно одинаковые
                }
                fact = double.NaN;
                krit = double.NaN;
                return 1;
            }
            double Mean, Stdev;
            MathFuncs.CalcAvgAndStd(responces, out Mean, out Stdev, false);

            // responces must be sorted ascending, because index 0 is taken as the minimum and the
            // last index as the maximum.
            double minValue = responces[0];
            int n = responces.Length;
            double maxValue = responces[n - 1];

            var xhmax = new List<double>();

            // The side farther from the mean is chosen. Further neighbours from that end are added
            // while each is still farther from the mean than the opposite extreme, up to four in
            // all. Example: 1, 5, 5, 5, 9.5 has mean 5.1; 9.5 lies 4.4 above and 1 lies 4.1 below,
            // so 9.5 is taken, and the next value, 5, stops the search, giving num = 1.
            if (maxValue - Mean > Mean - minValue)
            {
                xhmax.Add(maxValue);
                maxValue = responces[n - 2];
                if (maxValue - Mean > Mean - minValue)
                {
                    xhmax.Add(maxValue);
                    maxValue = responces[n - 3];
                    if (maxValue - Mean > Mean - minValue)
                    {
                        xhmax.Add(maxValue);
                        maxValue = responces[n - 4];
                        if (maxValue - Mean > Mean - minValue) { xhmax.Add(maxValue); }
                    }
                }
            }
            else
            {
                // On the low side the opposite extreme stays responces[n-1]. When both distances
                // are equal, this side is chosen.
                xhmax.Add(minValue);
                minValue = responces[1];
                if (!(maxValue - Mean > Mean - minValue))
                {
                    xhmax.Add(minValue);
                    minValue = responces[2];
                    if (!(maxValue - Mean > Mean - minValue))
                    {
                        xhmax.Add(minValue);
                        minValue = responces[3];
                        if (!(maxValue - Mean > Mean - minValue))
                            xhmax.Add(minValue);
                    }
                }
            }
            var num = xhmax.Count;
            // A single candidate uses the same statistic, table and rounding rule as
            // Grubs1EjectionCheck.
            if (num == 1) // старый Grubs1
            {
                //расчетное значение параметра
                fact = System.Math.Abs(xhmax[0] - Mean) / Stdev;
                var digitsD = AuxMath.SDRoundLen(fact, EjectionSetupData.ReportRoundLength);
                int digitsK; bool neighbs;
                krit = KritValues.GetKrit(KritValues.Grubs1Values, n, out digitsK, out neighbs);
                int round;
                if (!neighbs)
                {
                    if (digitsD < digitsK)
                    {
                        round = digitsD;
                        krit = System.Math.Round(krit, round, System.MidpointRounding.AwayFromZero);
                    }
                    else { round = digitsK; }
                }
                else
                {
                    round = digitsD < digitsK ? digitsD : digitsK;
                    krit = System.Math.Round(krit, round, System.MidpointRounding.AwayFromZero);
                }
                _digits = round;
                //округление и оконечный нуль
                fact = System.Math.Round(fact, round, System.MidpointRounding.AwayFromZero);
            }
            else
            {
                double xh = 0;
                foreach (var it in xhmax)
                { var val = (double)it; xh = xh + val; }
                // Example: candidates 9 and 10 with Mean 6 and Stdev 2 give |19 − 12| / 2 = 3.5.
                fact = System.Math.Abs(xh - num * Mean) / Stdev;
                var digitsD = AuxMath.SDRoundLen(fact, EjectionSetupData.ReportRoundLength);
                int digitsK; bool neighbs;
                // The critical-value table is chosen by the number of candidates collected.
                var prov = num == 2 ? KritValues.Grubs22Values
                    : (num == 3 ? KritValues.Grubs23Values
                    : (num == 4 ? KritValues.Grubs24Values : throw new Algorithms.GOST31369GOST31371P7.AlgorithmException($"нет значений критерия Граббса для {num} выбросов")));
                krit = KritValues.GetKrit(prov, n, out digitsK, out neighbs);
                int round;
                if (!neighbs)
                {
                    if (digitsD < digitsK)
                    {
                        round = digitsD;
                        krit = System.Math.Round(krit, round, System.MidpointRounding.AwayFromZero);
                    }
                    else { round = digitsK; }
                }
                else
                {
                    round = digitsD < digitsK ? digitsD : digitsK;
                    krit = System.Math.Round(krit, round, System.MidpointRounding.AwayFromZero);
                }
                _digits = round;
                fact = System.Math.Round(fact, round, System.MidpointRounding.AwayFromZero);
            }
            if (fact > krit)
            {
                ejectsNumbers = new int[xhmax.Count];
                // A low-side set starts with responces[0], so its indices run 0, 1, and so on; a
                // high-side set runs n-1, n-2, and so on, in the order the candidates were
                // collected.
                if (xhmax[0] == responces[0])
                {
                    for (int i = 0; i < ejectsNumbers.Length; i++)
                    { ejectsNumbers[i] = i; }
                }
                else
                {
                    for (int i = 0; i < ejectsNumbers.Length; i++)
                    { ejectsNumbers[i] = n - 1 - i; }
                }
                // Callers can tell a single-value result, 3, from a result with several values, 2,
                // by the return code alone.
                if (num == 1) return 3; //подходит старый по Граббсу но выбросы подозрительно одинаковые
                return 2;
            }
            return 0;
        }
    }
}
