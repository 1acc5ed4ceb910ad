//=====================================================================================================================

using System;

//=====================================================================================================================

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    /// <summary>
    /// Computes acceptance limits for the calibration factors of one calibration-mixture component.
    /// Each limit combines two uncertainties. The first comes from Reference.Uncertainty for direct
    /// (ByAnalyse) detection. The second is the component's passport uncertainty. Zk and Rk use the
    /// relative forms, where each uncertainty is divided by the concentration and multiplied by
    /// 100. Both compute sqrt(a² − 2b²), scaled by 0.25 for Zk and 0.8 for Rk. r applies the same
    /// formula to absolute values with a factor of 1.4. If 2b² exceeds a², Math.Sqrt returns NaN,
    /// and that NaN is passed on to the caller as the limit.
    /// </summary>
    public static class CalibrationFactors
    {
        private static double AssignedUncert(CalibrationComponent cmp)
        {
            return Reference.Uncertainty.Uncertainty(
                cmp, DetectionWay.ByAnalyse);
        }

        private static double RelAssignedUncert(CalibrationComponent c)
        {
            double concentration = c.Concentration;
            // Gives a percent of the concentration. For example, 0.02 at concentration 2 gives 1%.
            // A zero concentration yields infinity or NaN.
            return AssignedUncert(c) / concentration * 100.0;
        }

        private static double RelSpecifiedUncert(CalibrationComponent c)
        {
            return c.PassportUncertainty / c.Concentration * 100.0;
        }

        public static double AbsCalculatedUncert(CalibrationComponent cmp)
        {
            return Reference.Uncertainty.Uncertainty(
                cmp, DetectionWay.ByAnalyse);
        }

        //=======================================================================================

        /// <summary>
        /// Вычислить предельные значения относительной случайной погрешности градуировочных коэффициентов Kj
        /// </summary>
        /// <param name="c">Градуируемый компонент</param>
        /// <returns>Предельные значение относительной случайной погрешности</returns>
        public static Double Zk(CalibrationComponent c)
        {
            Double a = RelAssignedUncert(c), b = RelSpecifiedUncert(c);
            // With a = 2% and b = 1%: sqrt(4 − 2) = 1.414, so Zk ≈ 0.354.
            return 0.25 * Math.Sqrt(Math.Pow(a, 2.0) - 2.0 * Math.Pow(b, 2.0));
        }

        /// <summary>
        /// Вычислить допустимое расхождение n градуировочных коэффициентов Kj
        /// </summary>
        /// <param name="c">Градуируемый компонент</param>
        /// <returns>Допустимое расхождение</returns>
        public static Double Rk(CalibrationComponent c)
        {
            Double a = RelAssignedUncert(c), b = RelSpecifiedUncert(c);
            // With a = 2% and b = 1%: 0.8 × 1.414 ≈ 1.131 percent. ComponentGraduation uses this
            // as its DivergenceLimit.
            return 0.8 * Math.Sqrt(Math.Pow(a, 2.0) - 2.0 * Math.Pow(b, 2.0));
        }

        /// <summary>
        /// Вычислить допустимое расхождение двух градуировочных коэффициентов Kj при n = 2
        /// </summary>
        /// <param name="c">Компонент смеси для градуировки</param>
        /// <returns>Допустимое расхождение</returns>
        public static Double r(CalibrationComponent c)
        {
            Double a = AbsCalculatedUncert(c), b = c.PassportUncertainty;
            // Works in concentration units, not percent. With a = 0.05 and b = 0.02: 0.0025 −
            // 0.0008 = 0.0017, sqrt ≈ 0.0412, × 1.4 ≈ 0.0577.
            return 1.4 * Math.Sqrt(Math.Pow(a, 2.0) - 2.0 * Math.Pow(b, 2.0));
        }
    }
}

//=====================================================================================================================
