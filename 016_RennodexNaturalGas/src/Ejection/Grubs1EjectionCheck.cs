using Rennodex.Auxiliary.Mathematic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2;
using System;

namespace Rennodex.NaturalGas.Ejection
{
    /// <summary>
    /// Проверява ГОСТа на наличие выбросов при помощи Grubs1
    /// </summary>
    public sealed class Grubs1EjectionCheck : EjectionCheckBase, IEjectionCheck
    {
        /// <summary>
        /// With fewer than 3 values the check returns 1, and fact and krit are NaN.
        /// </summary>
        private static int minN = 3;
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
            // Return codes: 0 means no outlier, 1 means too few values, 2 means one outlier, whose
            // index is in ejectsNumbers.
            ejectsNumbers = null;
            //если значений меньше минимального числа, то проверка невозможна
            if (responces.Length < minN)
            {
                fact = double.NaN;
                krit = double.NaN;
                return 1;
            }
            double Mean, Stdev;
            MathFuncs.CalcAvgAndStd(responces, out Mean, out Stdev, false);

            // responces must be sorted in ascending order, because the first and last items are
            // taken as the minimum and maximum.
            double minValue = responces[0];
            int n = responces.Length;
            double maxValue = responces[n - 1];
            // The extreme farther from the mean is tested. On a tie, the minimum is chosen.
            double resValue = maxValue - Mean > Mean - minValue ? maxValue : minValue;
            //расчетное значение параметра
            fact = Math.Abs(resValue - Mean) / Stdev;
            // When Stdev is 0, fact is Infinity or NaN.
            var digitsD = AuxMath.SDRoundLen(fact, EjectionSetupData.ReportRoundLength);
            int digitsK; bool neighbs;
            krit = KritValues.GetKrit(KritValues.Grubs1Values, n, out digitsK, out neighbs);
            int round;
            // For an exact table entry, krit is rounded only when the data gives fewer digits. For
            // an interpolated value, krit is always rounded to the smaller count.
            if (!neighbs)
            {
                if (digitsD < digitsK)
                {
                    round = digitsD;
                    krit = Math.Round(krit, round, MidpointRounding.AwayFromZero);
                }
                else { round = digitsK; }
            }
            else
            {
                round = digitsD < digitsK ? digitsD : digitsK;
                krit = Math.Round(krit, round, MidpointRounding.AwayFromZero);
            }
            _digits = round;
            //округление и оконечный нуль
            fact = Math.Round(fact, round, MidpointRounding.AwayFromZero);
            if (fact > krit)
            { //если отклонение превышает критическое значение, тогда присутствует 1 высокий выброс
                // The index refers to the sorted array: 0 for the minimum, or n-1 for the maximum.
                ejectsNumbers = new int[] { resValue == minValue ? 0 : n - 1 };
                return 2;
            }
            return 0;
        }
    }
}
