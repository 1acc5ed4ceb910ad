/*
 * Same pipeline as Calculation31371: clone the input, check the units, set Reference conditions,
 * clean and normalize each analysis, average, and optionally merge groups. It has no
 * accuracy-control step and ends with a ConvergenceA built without a round length.
 * AmountsProcessed and Convergence are null until Calculate runs.
 */
using System;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    public sealed class Calculation31371A
    {
        public CalculationOptions Options
        {
            get;
            private set;
        }

        public AnalyseList AmountsSource
        {
            get;
            private set;
        }

        public AnalyseList AmountsProcessed
        {
            get;
            private set;
        }

        public Calibration Calibration
        {
            get;
            private set;
        }

        public ConvergenceA Convergence
        {
            get;
            private set;
        }

        /// <summary>
        /// The calibration is stored as the caller's object, not cloned, so group merging in
        /// Calculate runs on that instance.
        /// </summary>
        public Calculation31371A( CalculationOptions options, AnalyseList amounts, Calibration calibration )
        {
            Options = options;
            AmountsSource = amounts.Clone();
            Calibration = calibration;
        }

        public void Calculate()
        {
            if ( Options.AmountPartType != PartType.Molar || Options.AmountPartUnits != PartUnits.Percent )
            {
                throw new AlgorithmException( "Расчет ГОСТ 31371.7 требует исходных данных в мольных процентах." );
            }

            Reference.ChangeConditions( Options );
            AmountsProcessed = AmountsSource.Clone();

            // Each analysis is checked for a 98–102 sum (only when methane is present), given
            // methane, air-corrected and then normalized to 100, in that order.
            foreach ( Analyse calc in AmountsProcessed )
            {
                CheckQuantityConformance( calc );

                AnalyseOperations.EnsureMethanPresent( calc, PartUnits.Percent );
                AnalyseOperations.DoAirCorrection( calc, Options.AirCorrectionMode );
                AnalyseOperations.Normalize( calc, 100 );
            }

            AnalyseComponentMatrix calcmatrix = new AnalyseComponentMatrix( AmountsProcessed );
            Analyse middleAnalyse = calcmatrix.ToMiddleAnalyse();

            // Merging happens after the first mean is computed, so the matrix and the mean are
            // rebuilt from the merged analyses.
            if ( Options.DoGroupSummation )
            {
                AmountsSource.MergeComponentGroups();
                AmountsProcessed.MergeComponentGroups();
                Calibration.MergeComponentGroups();

                calcmatrix = new AnalyseComponentMatrix( AmountsProcessed );

                middleAnalyse = calcmatrix.ToMiddleAnalyse();
            }

            Convergence = new ConvergenceA( middleAnalyse, calcmatrix, Calibration, Options );
        }

        private void CheckQuantityConformance( Analyse calc )
        {
            AnalyseComponent met = calc.Components.Find( Reference.Ready.Methan );

            if ( met != null )
            {
                double concentr = AnalyseOperations.GetConcentration( calc );
                // The bounds are inclusive; the message names the injection whose sum failed.
                if ( concentr < 98 || concentr > 102 )
                {
                    throw new Exception( string.Format( "В хроматограмме {0} сумма молярных долей находится вне пределов диапазона 98-102%.", calc.Injection ) );
                }
            }
        }
    }
}
