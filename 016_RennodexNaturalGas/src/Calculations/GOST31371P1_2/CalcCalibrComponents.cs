/*
 * Runs the calibration calculation over all components held in the list. Components are sorted
 * into groups by whether ComponentStandart is set and by IsSingleConcLevel, and the consistency
 * each group needs is asserted. Each component's calculation is then started, and the summed XStar
 * plus the undetected-sum term must fall within 98–102 % (or 0.98–1.02). X is then scaled to full
 * minus that term, air correction is applied, the shared static Factor is set and each component
 * finishes with the accumulated s0_. The order matters: X is assigned only after
 * StartCalcMethodA/B, and ContinueCalcMethod runs only after the final scaling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Auxiliary.Collections;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using System.Collections.Concurrent;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    /// <summary>
    /// Список компонентов, учавствующих в расчете, с которыми можно потом проводить определённые манипуляции
    /// </summary>
    public class CalcCalibrComponents : List<CalcCalibrComponent>
    {
        /// <summary>
        /// Selectors passed to the Summ extension; one totals XStar over the list before scaling,
        /// the other totals X when scaling again after air correction.
        /// </summary>
        private static Converter<CalcCalibrComponent, double> xStarSelector = cc => cc.XStar;
        private static Converter<CalcCalibrComponent, double> xSelector = cc => cc.X;

        /// <summary>
        /// Производит расчет компонентов с заданной колонки матрицы
        /// </summary>
        /// <param name="injectionsUsed">Используемые для расчета поправочных коеффициентов измерения</param>
        /// <param name="optimalGraduationInjection">Оптимальная ГХ</param>
        /// <param name="options">Параметры расчета</param>
        /// <param name="matrix12">Матрица компонентов</param>
        public void Calculate(
            InjectionList injectionsUsed,
            Injection optimalGraduationInjection,
            CalculationPreset71P1_2 options,
            AnalyseComponentMatrix12 matrix12,
            out int full
            )
        {

            // methodA and methodB split all components by whether ComponentStandart is set.
            // methodAk and methodBk split all of them by IsSingleConcLevel, so every component
            // lands in one list of each pair.
            List<CalcCalibrComponent> methodA = new List<CalcCalibrComponent>();
            List<CalcCalibrComponent> methodB = new List<CalcCalibrComponent>();
            List<CalcCalibrComponent> methodAk = new List<CalcCalibrComponent>();
            List<CalcCalibrComponent> methodBk = new List<CalcCalibrComponent>();
            foreach( CalcCalibrComponent calcCalibrComponent in this )
            {
                if( calcCalibrComponent.ComponentStandart == null )
                {
                    methodB.Add( calcCalibrComponent );
                    if( !calcCalibrComponent.IsSingleConcLevel )
                        methodBk.Add( calcCalibrComponent );
                    else
                        methodAk.Add( calcCalibrComponent );
                }
                else
                    methodA.Add( calcCalibrComponent );
            }
            // Components that have a standard are added to methodAk/methodBk after those without
            // one, so each of these lists holds both kinds.
            foreach( CalcCalibrComponent calcCalibrComponent in methodA )
                if( !calcCalibrComponent.IsSingleConcLevel )
                    methodBk.Add( calcCalibrComponent );
                else
                    methodAk.Add( calcCalibrComponent );
            if( methodBk.Count > 0 )
            {
                // Reads injectionsUsed[0], so this branch expects at least one injection.
                // SpecialForm chooses "компонента" for counts such as 1 or 21 and "компонентов"
                // for 11 or 5.
                AlgorithmException.Assert( optimalGraduationInjection.CalGroup == injectionsUsed[ 0 ].CalGroup, "Для {0} {1} должен проводиться расчет по методу A,\n а рассчитываемые хроматограммы и хроматограмма оптимальной градуировочной характеристики относятся к разным методам, расчёт невозможен.", methodBk.Count, SpecialForm( methodBk.Count ) ? "компонента" : "компонентов" );
                foreach( CalcCalibrComponent calcCalibrComponent in methodBk )
                    AlgorithmException.Assert( calcCalibrComponent.AllEqual,
                        "Для компонента {0} расчет должен проводиться по методу A, но оптимальная градуировочная зависимость, ГСО и пробы отличаются",
                        calcCalibrComponent.Name );
            }
            foreach( CalcCalibrComponent calcCalibrComponent in methodAk )
            {
                // The static EquallyPredef switch relaxes the GSO check to matching dependence
                // types only; otherwise the whole GSO dependences must match.
                if( CalcCalibrComponent.EquallyPredef )
                    AlgorithmException.Assert(
                        calcCalibrComponent.TypesEqualInGSO,
                        "Для компонента {0} расчет должен проводиться по методу B, но типы градуировочной зависимости ГСО отличаются",
                        calcCalibrComponent.Name );
                else
                    AlgorithmException.Assert(
                        calcCalibrComponent.AllEqualInGSO,
                        "Для компонента {0} расчет должен проводиться по методу B, но градуировочные зависимости ГСО отличаются",
                        calcCalibrComponent.Name );
                AlgorithmException.Assert( calcCalibrComponent.AllEqualInProbe,
                    "Для компонента {0} расчет должен проводиться по методу B, но градуировочные зависимости пробы отличаются",
                    calcCalibrComponent.Name );
                AlgorithmException.Assert( calcCalibrComponent.ProbeIsK1,
                    "Для компонента {0} расчет должен проводиться по методу B, но градуировочные зависимости пробы не вида k*x",
                    calcCalibrComponent.Name );
            }
            foreach( CalcCalibrComponent calcCalibrComponent in methodB )
            {
                // When EquallyPredef is set but EquallyFact is not, responses are corrected first,
                // and a nonzero return aborts the whole calculation. IsSingleLevelCalced then
                // decides whether StartCalcMethodB or StartCalcMethodA runs.
                if( CalcCalibrComponent.EquallyPredef && !CalcCalibrComponent.EquallyFact && calcCalibrComponent.NormalizeResponces() != 0 )
                    throw new Exception( "Ошибка при попытке корректировки откликов" );
                if( calcCalibrComponent.IsSingleLevelCalced )
                    calcCalibrComponent.StartCalcMethodB();
                else
                    calcCalibrComponent.StartCalcMethodA();
            }
            // Same steps as the loop above, applied to components that have a standard, after all
            // components without one.
            foreach( CalcCalibrComponent calcCalibrComponent in methodA )
            {
                if( CalcCalibrComponent.EquallyPredef && !CalcCalibrComponent.EquallyFact && calcCalibrComponent.NormalizeResponces() != 0 )
                    throw new Exception( "Ошибка при попытке корректировки откликов" );
                if( calcCalibrComponent.IsSingleLevelCalced )
                    calcCalibrComponent.StartCalcMethodB();
                else
                    calcCalibrComponent.StartCalcMethodA();
            }
            double xSAvg = this.Summ( xStarSelector );
            double unmatch = AnalyseOperations12.AverageUndetectSumForEqually( matrix12 );
            // Example in percent: XStar summing to 99.5 with unmatch 0.3 gives check 99.8, which
            // passes; a sum of 97.0 gives 97.3 and throws.
            double check = xSAvg + unmatch;
            double lowBound, highBound;
            // Only PartUnits.Percent uses the 98–102 bounds and full = 100; every other unit uses
            // fractions and full = 1, which callers receive through the out parameter.
            switch( options.AmountPartUnits )
            {
                case PartUnits.Percent:
                    lowBound = 98;
                    highBound = 102;
                    full = 100;
                    break;
                default:
                    lowBound = 0.98;
                    highBound = 1.02;
                    full = 1;
                    break;
            }
            if( lowBound > check || check > highBound )
                throw new Exception( "Сумма компонентов вне диапазона 0,98-1,02 (98-102%). Расчёт невозможен" );
            double s0_ = 0;

            foreach( CalcCalibrComponent component in this )
            {
                // Scales each XStar so the X values sum to full − unmatch; e.g. XStar 50, xSAvg
                // 99.5, unmatch 0.3 gives X = 50 / 99.5 × 99.7 ≈ 50.10. s0_ sums SXStarSquare over
                // all components for ContinueCalcMethod.
                component.X = component.XStar / xSAvg * ( full - unmatch );
                s0_ += component.SXStarSquare;
            }
            AnalyseOperations12.CorrectAir( this, options.AirCorrectionMode, options.AmountPartUnits );
            // Air correction can change the X values, so when it is active they are scaled again
            // to keep the total at full − unmatch.
            if( options.AirCorrectionMode != AirCorrectMode.None )
            {
                xSAvg = this.Summ( xSelector );
                foreach( CalcCalibrComponent component in this )
                {
                    component.X = component.X / xSAvg * ( full - unmatch );
                }
            }
            // Factor is static and shared by every CalcCalibrComponent, so it is set to 2√2 ≈ 2.83
            // before any ContinueCalcMethod call reads it.
            CalcCalibrComponent.Factor = 2d * Math.Sqrt( 2 );
            foreach( CalcCalibrComponent component in this )
            {
                component.ContinueCalcMethod( s0_, full );
                if( component.IsSingleLevelCalced ) component.CheckMethodResultBW();
            }
        }

        /// <summary>
        /// True when count ends in 1 but not in 11: 1, 21 and 101 give true; 11 and 111 give false.
        /// </summary>
        private static bool SpecialForm( int count )
        {
            return count % 10 == 1 && count % 100 != 11;
        }
    }
}
