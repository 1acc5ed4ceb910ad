/*
 * Averages several chromatogram runs of the same sample into one chromatogram. The constructor
 * builds a table with one row per component name, and each row has one slot per run. It fails when
 * any run lacks a component that another run has. ToMiddleAnalyse then folds each row into a
 * single component. Components found by successive detection get an arithmetic mean and a
 * root-mean-square uncertainty. Undetected components with a predefined value get an
 * inverse-variance weighted mean, or a plain mean when they have no uncertainty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Auxiliary.Mathematic;
using Rennodex.Auxiliary.Collections;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    /// <summary>
    /// Матрица компонентов хроматограмм.
    /// </summary>
    public sealed class AnalyseComponentMatrix12 :
        Dictionary<string, AnalyseComponent12[]>
    {
        /// <summary>
        /// Rows are keyed by component name, case-insensitive; each row has one slot per analysis,
        /// indexed by position in the list. An analysis that lacks a component the others have
        /// is reported as an AlgorithmException.
        /// </summary>
        public AnalyseComponentMatrix12(AnalyseList12 analyses)
            : base(StringComparer.InvariantCultureIgnoreCase)
        {
            foreach (Analyse12 analyse in analyses)
            {
                // The column is the analysis's position in the list, so slot k of every row
                // belongs to the same run.
                int colNum = analyses.IndexOf(analyse);
                foreach (AnalyseComponent12 comp in analyse.Components)
                    this.Provide(comp.Name, name => new AnalyseComponent12[analyses.Count])[colNum] = comp;
            }

            // A null slot means some run had no component of that name.
            foreach (KeyValuePair<string, AnalyseComponent12[]> row in this)
                if (row.Value.Contains(null))
                    throw new AlgorithmException("В одной из хроматограмм отсутствует компонент {0}.", row.Key);
        }

        public Analyse12 ToMiddleAnalyse()
        {
            // The averaged chromatogram has no injection information, so its ToString falls back
            // to the plain label.
            Analyse12 middleAnalyse = new Analyse12(null);

            #region Свод матриц в хроматограмму

            // Every slot in a row is dereferenced; the constructor has made sure none is null.
            foreach (AnalyseComponent12[] compArray in Values)
            {
                AnalyseComponent12 middleComp = null;
                foreach (AnalyseComponent12 comp in compArray)
                {
                    #region Настройка среднего компонента
                    if (middleComp == null)
                    {
                        // The first run's component is cloned to carry the name, group, function
                        // and identity. Its numeric fields are then reset to act as accumulators.
                        middleComp = comp.Clone();
                        if (middleComp.Identity == IdentityMethod.Undetected)
                        {
                            // An Undetected component without a predefined value is not averaged at
                            // all; its concentration and uncertainty remain NaN.
                            if (Double.IsNaN(middleComp.ConcentrationPredefined))
                                middleComp.Concentration = middleComp.Uncertainty = Double.NaN;
                            else
                            {
                                // ConcentrationPredefined is zeroed here because the Undetected
                                // branch below sums it just like the concentration.
                                middleComp.Concentration = middleComp.ConcentrationPredefined = 0;
                                middleComp.Uncertainty = AuxMath.SwapNoNaN(middleComp.Uncertainty, 0);
                            }
                        }
                        else
                        {
						    middleComp.Uncertainty = AuxMath.SwapNoNaN(middleComp.Uncertainty, 0);
                            middleComp.Concentration = 0;
                        }
                        // Response is averaged for every identity, so it always starts from zero.
                        middleComp.Response = 0;
                    }
                    #endregion

                    #region Проверки настроек на совпадение
                    // Every run must agree on identity method, and on whether uncertainty and
                    // predefined concentration are given at all. Otherwise the averaging branch
                    // chosen from the first run would not suit the others.
                    if (middleComp.Identity != comp.Identity)
                        throw new AlgorithmException("Различный метод идентификации в разных хроматограммах у компонента {0}.", middleComp);
                    if (Double.IsNaN(compArray[0].Uncertainty) != Double.IsNaN(comp.Uncertainty))
                        throw new AlgorithmException("Значения неопределенности заданы в одних и не заданы в других хроматограммах для компонета {0}.", middleComp);
                    if (Double.IsNaN(middleComp.ConcentrationPredefined) != Double.IsNaN(comp.ConcentrationPredefined))
                        throw new AlgorithmException("Значения заданной концентрации заданы в одних и не заданы в других хроматограммах для компонета {0}.", middleComp);
                    #endregion

                    #region Вычисление концентраций, неопределенностей и ответа
                    // Undetected components with uncertainty are weighted by 1/u². Example: u = 1
                    // and u = 2 give weights 1 and 0.25, so concentrations 10 and 20 average to
                    // (10 + 5) / 1.25 = 12.
                    if (middleComp.Identity == IdentityMethod.Undetected)
                    {
                        #region Для детектируемых встроенным методом
                        if (!Double.IsNaN(middleComp.ConcentrationPredefined))
                        {
                            if (Double.IsNaN(middleComp.Uncertainty))
                            {
                                // When there is no uncertainty, a plain mean is used. For example,
                                // 10 and 20 over two runs give 5 + 10 = 15.
                                middleComp.Concentration += comp.Concentration / compArray.Length;
                                middleComp.ConcentrationPredefined += comp.ConcentrationPredefined / compArray.Length;
                            }
                            else
                            {
                                // In this branch the Uncertainty field holds the running sum of
                                // weights 1/u², not an uncertainty.
                                double unc2 = Math.Pow(comp.Uncertainty, 2);
                                middleComp.Concentration += comp.Concentration / unc2;
                                middleComp.ConcentrationPredefined += comp.ConcentrationPredefined / unc2;
                                middleComp.Uncertainty += 1 / unc2;
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region Для детектируемых методом последовательных детекций
                        // Detected components are always averaged plainly. Their predefined
                        // concentration must be identical in every run.
                        middleComp.Concentration += comp.Concentration / compArray.Length;
                        if (!Double.IsNaN(middleComp.ConcentrationPredefined)
                            && middleComp.ConcentrationPredefined != comp.ConcentrationPredefined)
                            throw new AlgorithmException("Заданные концентрации не совпадают в разных хроматограммах у детектируемого компонента {0}.", middleComp);
                        // The squares are summed here, divided by the run count. For example, u =
                        // 1 and u = 3 give (1 + 9) / 2 = 5 before the square root is taken.
                        if (!Double.IsNaN(middleComp.Uncertainty))
                            middleComp.Uncertainty += Math.Pow(comp.Uncertainty, 2) / compArray.Length;
                        #endregion
                    }
                    middleComp.Response += comp.Response / compArray.Length;
                    // The result range is the intersection of the run ranges: the largest minimum
                    // and the smallest maximum.
                    middleComp.ConcentrationMinimum = Math.Max(middleComp.ConcentrationMinimum, comp.ConcentrationMinimum);
                    middleComp.ConcentrationMaximum = Math.Min(middleComp.ConcentrationMaximum, comp.ConcentrationMaximum);
                    #endregion
                }

                #region Корректировка концентрации и погрешности для компонентов детектированных встроенным методом
                // The weighted sums become results only once every run has been added.
                if (middleComp.Identity == IdentityMethod.Undetected)
                {
                    if (!Double.IsNaN(middleComp.Uncertainty))
                    {
                        // Dividing by the sum of weights finishes the weighted mean. With u = 1
                        // and 2, that is 15 / 1.25 = 12.
                        middleComp.Concentration = middleComp.Concentration / middleComp.Uncertainty;
                        middleComp.ConcentrationPredefined = middleComp.ConcentrationPredefined / middleComp.Uncertainty;
                        // Uncertainty is the square root of the run count over the weight sum. For
                        // u = 1 and 2 this gives √(2 / 1.25) ≈ 1.26.
                        middleComp.Uncertainty = Math.Sqrt(compArray.Length / middleComp.Uncertainty);
                    }
                }
                else if (!Double.IsNaN(middleComp.Uncertainty))
                    middleComp.Uncertainty = Math.Sqrt(middleComp.Uncertainty);
                #endregion

                // Add sets middleComp.Analyse to the new chromatogram.
                middleAnalyse.Components.Add(middleComp);
            }

            #endregion

            return middleAnalyse;
        }
    }
}
