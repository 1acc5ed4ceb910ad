/*
 * Tests a sorted sample for a pair of outliers, its lowest and highest values together. It
 * compares the spread of the whole sample with the spread after both ends are removed, against a
 * critical value from KritValues.Grubs3Values. SetupCalculation must have supplied
 * EjectionSetupData, and KritValues.Initialize must have filled the table, before StartCalculation
 * runs. It returns 1 for fewer than five values, 2 when both ends are flagged, and 0 otherwise.
 */
using Rennodex.Auxiliary.Mathematic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2;

namespace Rennodex.NaturalGas.Ejection
{
    /// <summary>
    /// Проверяет ГОСТа на наличие выбросов при помощи Grubs2
    /// </summary>
    public sealed class Grubs2DifferentEjectionCheck : EjectionCheckBase, IEjectionCheck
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
                fact = double.NaN; krit = double.NaN; ejectsNumbers = null;
                return 1;
            }
            double Mean, Stdev;
            MathFuncs.CalcAvgAndStd(responces, out Mean, out Stdev, true);
            var n = responces.Length;
            double Mean2, Stdev2;
            // respWE holds elements 1 to n-2, so the input must be sorted ascending for this to be
            // the sample without its minimum and maximum.
            var respWE = new double[n - 2];
            System.Array.Copy(responces, 1, respWE, 0, n - 2);
            MathFuncs.CalcAvgAndStd(respWE, out Mean2, out Stdev2, true);
            // Example with n = 6: fact = 5·Stdev / (3·Stdev2).
            fact = (n - 1) * Stdev / ((n - 3) * Stdev2);
            var digitsD = AuxMath.SDRoundLen(fact, EjectionSetupData.ReportRoundLength);
            int digitsK; bool neighbs;
            krit = KritValues.GetKrit(KritValues.Grubs3Values, n, out digitsK, out neighbs);
            int round;
            // An exact table value is rounded only when the statistic has fewer digits than the
            // table; an interpolated value is always rounded to the smaller digit count. fact is
            // then rounded to the same digits, so the two compared numbers are rounded alike.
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
            // When the sample is too small, _digits keeps the value from the previous call.
            _digits = round;
            fact = System.Math.Round(fact, round, System.MidpointRounding.AwayFromZero);
            if (fact > krit) { ejectsNumbers = new int[] { 0, n - 1 }; return 2; }
            return 0;
        }
    }
}
