/*
 * Runs the molar-percent pipeline over a set of chromatogram analyses. The constructor clones the
 * input analyses and keeps the options and calibration. Calculate checks the units, sets
 * Reference's static temperature conditions, and cleans each cloned analysis; it then averages
 * them through a component matrix and builds the Correctness and Convergence results.
 * InjectionInfo is an immutable record of one injection, and its ToString fills a short label
 * pattern. AmountsProcessed, Correctness and Convergence stay null until Calculate has run.
 */
using System;
using System.Reflection;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    /// <summary>
    /// Immutable description of one injection; every value is set once, by the constructor.
    /// </summary>
    public sealed class InjectionInfo
    {
        public InjectionInfo( string identifier, DateTime injectionTime, int probeNumber, int analysisNumber, string analyst, string sample, string samplingPlace, DateTime samplingTime, double volume, bool isGraduation, string calibrationGroup )
        {
            Identifier = identifier;
            InjectionTime = injectionTime;
            ProbeNumber = probeNumber;
            AnalysisNumber = analysisNumber;
            Analyst = analyst;
            Sample = sample;
            SamplingPlace = samplingPlace;
            SamplingTime = samplingTime;
            Volume = volume;
            IsGraduation = isGraduation;
            CalibrationGroup = calibrationGroup;
        }

        public string Identifier
        {
            get;
            private set;
        }

        public DateTime InjectionTime
        {
            get;
            private set;
        }

        public int ProbeNumber
        {
            get;
            private set;
        }

        public int AnalysisNumber
        {
            get;
            private set;
        }

        public string Analyst
        {
            get;
            private set;
        }

        public string Sample
        {
            get;
            private set;
        }

        public string SamplingPlace
        {
            get;
            private set;
        }

        public DateTime SamplingTime
        {
            get;
            private set;
        }

        public double Volume
        {
            get;
            private set;
        }

        public bool IsGraduation
        {
            get;
            private set;
        }

        public string CalibrationGroup
        {
            get;
            private set;
        }

        public override string ToString()
        {
            return ToString( @"N.n" );
        }

        /// <summary>
        /// Replaces every "N" with AnalysisNumber and then every "n" with ProbeNumber. The default
        /// "N.n" with analysis 3 and probe 2 gives "3.2". Any other N or n letters in the pattern
        /// are replaced as well.
        /// </summary>
        public string ToString( string format )
        {
            return format.Replace( @"N", AnalysisNumber.ToString() ).Replace( @"n", ProbeNumber.ToString() );
        }
    }

    public sealed class Calculation31371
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

        public Correctness Correctness
        {
            get;
            private set;
        }

        public Convergence Convergence
        {
            get;
            private set;
        }

        /// <summary>
        /// Only the analyses are cloned. The calibration is kept as the caller's object, so the
        /// MergeComponentGroups call in Calculate is made on that same instance.
        /// </summary>
        public Calculation31371( CalculationOptions options , AnalyseList amounts, Calibration calibration )
        {
            Options = options;
            AmountsSource = amounts.Clone();
            Calibration = calibration;
        }

        public void Calculate()
        {
            // Only molar-percent input is accepted; any other setting throws before any state is
            // changed.
            if ( Options.AmountPartType != PartType.Molar || Options.AmountPartUnits != PartUnits.Percent )
            {
                throw new AlgorithmException( "Расчет ГОСТ 31371.7 требует исходных данных в мольных процентах." );
            }

            // Sets the static temperature conditions that every Reference property reads, so
            // component data read from here on follows these options.
            Reference.ChangeConditions( Options );
            // Processing works on a fresh clone of AmountsSource rather than on AmountsSource
            // itself.
            AmountsProcessed = AmountsSource.Clone();

            foreach ( Analyse calc in AmountsProcessed )
            {
                // This range check runs before EnsureMethanPresent, so it only applies to analyses
                // that already contain methane.
                CheckQuantityConformance( calc );

                AnalyseOperations.EnsureMethanPresent( calc, PartUnits.Percent );
                AnalyseOperations.DoAirCorrection( calc, Options.AirCorrectionMode );
                // The order matters: air correction changes the composition, and normalizing last
                // brings each analysis back to a total of 100.
                AnalyseOperations.Normalize( calc, 100 );
            }

            AnalyseComponentMatrix calcmatrix = new AnalyseComponentMatrix( AmountsProcessed );
            Analyse middleAnalyse = calcmatrix.ToMiddleAnalyse();

            // Correctness is built from the mean analysis before any group merging; when the
            // option is off, Correctness stays null.
            if ( Options.DoAccuracyControl )
            {
                Correctness = new Correctness( middleAnalyse );
            }

            if ( Options.DoGroupSummation )
            {
                // The source analyses, the processed analyses and the calibration are all merged
                // together. Afterwards the matrix and the mean are rebuilt from the merged
                // processed data.
                AmountsSource.MergeComponentGroups();
                AmountsProcessed.MergeComponentGroups();
                Calibration.MergeComponentGroups();

                calcmatrix = new AnalyseComponentMatrix( AmountsProcessed );

                middleAnalyse = calcmatrix.ToMiddleAnalyse();
            }

            // The round length is read by reflection from the runtime type of the options, so a
            // derived options class can supply a ReportRoundLength property. Without such a
            // property, 4 is used.
            PropertyInfo p = Options.GetType().GetProperty( "ReportRoundLength" );
            int r = p != null ? Convert.ToInt32( p.GetValue( Options, null ) ) : 4;

            Convergence = new Convergence( middleAnalyse, calcmatrix, Calibration, Options, r );
        }

        private void CheckQuantityConformance( Analyse calc )
        {
            // Reference.Ready.Methan throws if the reference set has no methane entry.
            AnalyseComponent met = calc.Components.Find( Reference.Ready.Methan );

            if ( met != null )
            {
                double concentr = AnalyseOperations.GetConcentration( calc );
                // The limits are inclusive, so a sum of exactly 98 or 102 passes.
                if ( concentr < 98 || concentr > 102 )
                {
                    throw new Exception( string.Format( "В хроматограмме {0} сумма молярных долей находится вне пределов диапазона 98-102%.", calc.Injection ) );
                }
            }
        }
    }
}
