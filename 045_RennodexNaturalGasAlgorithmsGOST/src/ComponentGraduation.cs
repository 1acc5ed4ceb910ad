//=====================================================================================================================

using System;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Collections;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Mathematic;

//=====================================================================================================================

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    /// <summary>
    /// Evaluates one component's calibration from its entries in the calibration chromatograms. The
    /// constructor takes one of two paths. If there is no usable calibration, it sets Unguided and
    /// returns early. Otherwise it checks that the three entries agree, derives one factor per
    /// chromatogram, averages the factors when the function is linear, and computes their percent
    /// spread together with the Rk limit. IsAcceptable combines the flags with the spread check.
    /// Several flags have public setters, so callers can change the verdict after construction.
    /// </summary>
    public sealed class ComponentGraduation
    {
        public String Name { get; private set; }

        public Boolean Unguided { get; set; }
        public Boolean UncertOutbound { get; set; }
        public Boolean AmountUnequal { get; set; }
        public Boolean FunctionUnconform { get; private set; }
        public Boolean KoeffIsDifferent { get; set; }

        public CalibrationComponent Calibration { get; set; }

        public Double[] Factors { get; private set; }
        public Double FactorMiddle { get; private set; }
        public Double Divergence { get; private set; }
        public Double DivergenceLimit { get; private set; }

        //=======================================================================================

        public ComponentGraduation(String name, AnalyseComponent[] line, CalibrationComponent calcomp, IdentityMethod method)
        {
            Name = name;

            // On this early return, Calibration, Factors and the divergence values keep their
            // defaults. IsAcceptable then throws for this object.
            if (method == IdentityMethod.Undetected || method == IdentityMethod.Basic || calcomp == null ||
                !CalibrationUncertaintyHelper.IsBounded(calcomp) || line == null || line.Length == 0)
            { Unguided = true; return; }

            Calibration = calcomp;

            // Null and empty arrays are already handled above, so only a non-empty array of the
            // wrong length throws here.
            if (line.Length != 3)
            { // cтранно, но так установлено методикой
                throw new AlgorithmException("Количество градуировочных хроматограмм не равно трем для компонента {0}.",
                    name);
            }

            if (!Array.TrueForAll(line, c => c != null)) // или так, или не будут обрабатываться результаты
            {
                throw new AlgorithmException("В одной из градуировочных хроматограмм отсутствует компонент {0}.",
                    name);
            }

            // Every entry is compared with the first one. The same applies to the identity check
            // below.
            if (!Array.TrueForAll(line, c => c.Function.Equals(line[0].Function)))
            {
                throw new AlgorithmException("Не совпадают виды градуировочных функций для компонента {0}.",
                    name);
            }
            if (!Array.TrueForAll(line, c => c.Identity == line[0].Identity))
            {
                throw new AlgorithmException("Не совпадают методы идентификации для компонента {0}.",
                    name);
            }

            UncertOutbound = CalibrationUncertaintyHelper.IsBoundedWithUncertOutbound(calcomp);
            // The tolerance is an absolute 1E-8 difference between each predefined concentration
            // and the mixture's concentration.
            AmountUnequal = !Array.TrueForAll(line, c => Math.Abs(c.ConcentrationPredefined - calcomp.Concentration) < 1E-8);

            // Factor = predefined concentration × injection volume / response. For example, 2.0 ×
            // 1.0 / 4000 = 0.0005. A zero response gives infinity.
            Factors = Array.ConvertAll(line,
                c => (c.ConcentrationPredefined * c.Analyse.Injection.Volume) / c.Response);
            // The mean stays NaN for non-linear functions, which also makes Divergence NaN.
            FactorMiddle = Double.NaN;

            if (line[0].Function == GraduationFunction.Linear)
                FactorMiddle = AuxCont.Summ(Factors) / line.Length;
            else
                FunctionUnconform = true;

            // Percent spread relative to the mean. For factors 1.00, 1.02 and 0.99: mean ≈
            // 1.00333, spread 0.03 / 1.00333 × 100 ≈ 2.99%.
            Divergence = (AuxCont.Maximum(Factors) - AuxCont.Minimum(Factors)) / FactorMiddle * 100.0;
            // A NaN limit switches the divergence check off in IsDivergenceAcceptable.
            DivergenceLimit = calcomp != null && CalibrationUncertaintyHelper.IsBoundedAndInbound(calcomp) ? CalibrationFactors.Rk(calcomp) : Double.NaN;
        }

        //=======================================================================================

        /// <summary>
        /// Проверить градуировку на предмет её возможности определения компонента
        /// </summary>
        /// <returns>Истина, если градуировка соответствует методу</returns>
        public Boolean IsAcceptable()
        {
            // Throws rather than returning false, because an uncontrolled component has no
            // calibration to judge.
            if (Unguided) throw new AlgorithmException("Попытка проверить приемлемость градуировки у неконтролируемого компонента {0}.", Name);
            if (AmountUnequal || UncertOutbound || FunctionUnconform || KoeffIsDifferent)
                return false;
            return IsDivergenceAcceptable();
        }

        //=======================================================================================

        /// <summary>
        /// Проверить расхождение граировочных коэффициентов на предмет приемлемости
        /// </summary>
        /// <returns>Истина, если расхождение соответствует допустимому</returns>
        public Boolean IsDivergenceAcceptable()
        {
            // A NaN limit always passes. Otherwise the spread passes when AuxMath.SDRoundedCompare
            // with precision argument 2 returns zero or less.
            return Double.IsNaN(DivergenceLimit) || AuxMath.SDRoundedCompare(Divergence, DivergenceLimit, 2) <= 0;
        }
    }
}

//=====================================================================================================================
