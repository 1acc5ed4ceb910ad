//=====================================================================================================================

using System;
using System.Collections.Generic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Details;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Collections;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Mathematic;

//=====================================================================================================================

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    /// <summary>
    /// Builds one Item per component of the averaged analysis, keeping the order of
    /// middle.Components. For each component, the constructor finds its counterpart in the
    /// calibration mixture and the spread (maximum minus minimum concentration) across the repeated
    /// analyses in the matrix. Item then derives the allowed spread, the expanded uncertainty, a
    /// rounding length and the allowed concentration bounds. Its check methods read these stored
    /// values.
    /// </summary>
    public class Convergence :
        EnumerableBase<List<Convergence.Item>, Convergence.Item>
    {
        public class Item
        {
            public String Name { get; private set; }
            public String Group { get; private set; }

            public Double Concentration { get; private set; }
            public Double ConcentrationMinimum { get; private set; }
            public Double ConcentrationMaximum { get; private set; }
            public Double Divergence { get; private set; }
            public Double ExtAbsUncert { get; private set; }

            public Boolean IsConcentrationAllowUncert { get; private set; }
            public Boolean IsDeviationError { get; private set; }

            public Double DivergenceQuota { get; private set; }
            public Int32 RoundFactor { get; private set; }

            //=======================================================================================

            public Boolean IsUncertPresent()
            {
                return !Double.IsNaN(ExtAbsUncert);
            }
            /// <summary>
            /// Rounds to RoundFactor places when an uncertainty exists and RoundFactor is positive;
            /// otherwise it uses SDRound with the report length. Missing bounds become −1 and 101,
            /// so every value from 0 to 100 passes them.
            /// </summary>
            public Boolean IsConcentrationConform(int reportRoundLength)
            {
                Double concentration = IsUncertPresent() && RoundFactor > 0 ?
                    AuxMath.Round(Concentration, RoundFactor)
                    : AuxMath.SDRound(Concentration, reportRoundLength);
                return concentration >= AuxMath.SwapNaN(ConcentrationMinimum, -1) &&
                    concentration <= AuxMath.SwapNaN(ConcentrationMaximum, 101);
            }
            public Boolean IsDivergenceConform()
            {
                // If either the spread or the quota is NaN there is nothing to check, so the
                // result is true.
                return Double.IsNaN(Divergence) || Double.IsNaN(DivergenceQuota) ||
                              AuxMath.SDRound(Divergence, 2) <= AuxMath.SDRound(DivergenceQuota, 2);
            }

            public override String ToString()
            {
                // Falls back to Group when Name is null or empty.
                return !String.IsNullOrEmpty(Name) ? Name : Group;
            }

            //=======================================================================================

            public Item(AnalyseComponent middle, CalibrationComponent calcomp, Double maxdiv, int reportRoundLen)
            {
                Name = middle.Name;
                Group = middle.Group;

                Concentration = middle.Concentration;
                Divergence = maxdiv;

                Double[] lookup = ProtectedData.ConvergenceFactors;

                if (AnalyseUncertaintyHelper.IsBounded(middle))
                {
                    // For methane that is not determined directly, no quota applies.
                    if (middle.Reference.IsMethan && !AnalyseOperations.IsDetectedByAnalyse(middle))
                        DivergenceQuota = Double.NaN;
                    else
                        DivergenceQuota = calcomp != null && CalibrationUncertaintyHelper.IsAmountInbound(calcomp) ? CalibrationFactors.r(calcomp) : Double.NaN;

                    IsConcentrationAllowUncert = AnalyseUncertaintyHelper.IsAmountInbound(middle);

                    // The order matters: DivergenceQuota must already be set here, because
                    // IsDivergenceConform reads it. If the spread fails, ExtAbsUncert becomes NaN,
                    // and rounding then falls back to the report length.
                    if (IsDivergenceConform())
                        ExtAbsUncert = IsConcentrationAllowUncert ? AnalyseUncertaintyHelper.Uncertainty(middle) : middle.Uncertainty;
                    else
                        ExtAbsUncert = Double.NaN;
                }
                else
                {
                    // For unbounded components there is no quota. The component's own uncertainty
                    // is used, and the concentration counts as allowed.
                    DivergenceQuota = Double.NaN;
                    ExtAbsUncert = middle.Uncertainty;
                    IsConcentrationAllowUncert = true;
                }

                // −1 marks "no uncertainty", so the rounding rules below skip the
                // uncertainty-based rounding.
                RoundFactor = Double.IsNaN(ExtAbsUncert) ? -1 : AuxMath.Gost71RoundLenFint(ExtAbsUncert);

                if (calcomp != null)
                {
                    // Uses the same rounding rule as IsConcentrationConform, so the deviation
                    // check sees the value as it would be reported.
                    double currc = IsUncertPresent() && RoundFactor > 0
                        ? AuxMath.Round(middle.Concentration, RoundFactor)
                        : AuxMath.SDRound(middle.Concentration, reportRoundLen);
                    // DeviationInspector chooses the band from the rounded measured value, then
                    // checks the mixture's concentration against it.
                    IsDeviationError = !DeviationInspector.IsConform(currc, calcomp.Concentration);
                }
                else IsDeviationError = false;

                ConcentrationMinimum = middle.ConcentrationMinimum;
                ConcentrationMaximum = middle.ConcentrationMaximum;

                if (calcomp != null)
                {
                    // Narrows the range to the overlap of the component's own bounds and the range
                    // the deviation rules allow around the mixture's concentration. NaN own bounds
                    // are widened so they do not constrain. If no rule matches, the inspector
                    // returns NaN, Math.Max/Min passes it on, and IsConcentrationConform later
                    // replaces it with −1 or 101.
                    ConcentrationMinimum = Math.Max(ConcentrationMinimum.SwapNaN(Double.MinValue),
                        DeviationInspector.ConcentrationMinimum(calcomp.Concentration));
                    ConcentrationMaximum = Math.Min(ConcentrationMaximum.SwapNaN(Double.MaxValue),
                        DeviationInspector.ConcentrationMaximum(calcomp.Concentration));

                }
            }
        }

        //=======================================================================================

        public Convergence(Analyse middle, AnalyseComponentMatrix matrix, Calibration calmix, CalculationOptions options, int reportRoundLength)
        {
            impl = new List<Item>();
            CalibrationComponent calcomp;
            AnalyseComponent[] values;
            double maxdiv;

            foreach (AnalyseComponent item in middle.Components)
            {
                // May return null, and Item treats null as "no mixture counterpart". The grouping
                // flag decides how the component is matched.
                calcomp = calmix.Components.Find(item, options.DoGroupSummation);
                values = matrix[item.Name];

                // A single value gives a NaN spread, which turns the divergence check off. For
                // 90.10, 90.14 and 90.12 the spread is 0.04.
                maxdiv = values.Length > 1 ? AuxCont.Maximum(values, c => c.Concentration) - AuxCont.Minimum(values, c => c.Concentration) : Double.NaN;

                impl.Add(new Item(item, calcomp, maxdiv, reportRoundLength));
            }
        }
    }
}

//=====================================================================================================================
