/*
 * Single-outlier test on a series of responses. The first and last elements are the candidates,
 * and the one farther from the mean is chosen. The mean and sample deviation of the other values
 * give a critical value of Student coefficient × √(n/(n−1)) × std. The candidate is flagged when
 * its rounded distance from that mean reaches the rounded critical value. Return codes: 0 for no
 * outlier, 1 for fewer than three values, 2 for an outlier whose index is returned.
 */
using System;
using System.Collections.Concurrent;
using Rennodex.Auxiliary.Collections;
using Rennodex.Auxiliary.Mathematic;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2;

namespace Rennodex.NaturalGas.Ejection
{
    internal static class MathFuncs
    {
        /// <summary>
        /// Divides by n − 1, the sample variance; when square is false the root is returned
        /// instead. Example: [1, 2, 3] gives avg 2 and variance 1.
        /// </summary>
        internal static void CalcAvgAndStd( double[] ar, out double avg, out double std, bool square )
        {
            int _n = ar.Length;
            avg = ar.Summ() / _n;
            std = 0;
            for( int i = 0; i < ar.Length; i++ )
            {
                var d = ( ar[ i ] - avg );
                std += d * d;
            }
            std = std / ( _n - 1 );
            if( !square )
                std = Math.Sqrt( std );
        }
    }

    public sealed class NormalEjectionCheck : EjectionCheckBase, IEjectionCheck
    {
        /// <summary>
        /// Series shorter than this return code 1 with NaN results and no ejected indices.
        /// </summary>
        static int minN = 3;

        private int _digits;
        public int KritRound { get { return _digits; } }

        public int StartCalculation( double[] responces, out int[] ejectsNumbers, out double fact, out double krit )
        {
            ejectsNumbers = null;
            if( responces.Length < minN )
            {
                fact = double.NaN;
                krit = double.NaN;
                return 1;
            }
            int _len = responces.Length;
            double avg = responces.Summ() / _len;
            double firstResponce = responces[ 0 ];
            double lastResponce = responces[ _len - 1 ];
            double fact_value;
            int ejectNumber;
            double avg_std;
            Double std;
            double[] negleksh = new double[ _len - 1 ];
            // On a tie the first element becomes the candidate. Example: [10, 10.1, 10.2, 11] has
            // mean 10.325, so 11 at index 3 is tested against [10, 10.1, 10.2], whose mean is 10.1
            // and std 0.1, giving fact 0.9.
            if( lastResponce - avg > avg - firstResponce )
            {
                fact_value = lastResponce;
                ejectNumber = _len - 1;
                Array.Copy( responces, 0, negleksh, 0, _len - 1 );
            }
            else
            {
                fact_value = firstResponce;
                ejectNumber = 0;
                Array.Copy( responces, 1, negleksh, 0, _len - 1 );
            }
            MathFuncs.CalcAvgAndStd( negleksh, out avg_std, out std, false );
            // Degrees of freedom are the count of remaining values minus one.
            double stub = StudKoef( _len - 2 );
            krit = stub * Math.Sqrt( _len / ( _len - 1.0 ) ) * std;
            // _digits is kept for KritRound. Both values are rounded to their own significant
            // length before the comparison, so the outcome depends on the rounded figures.
            _digits = AuxMath.SDRoundLen( krit, EjectionSetupData.ReportRoundLength );
            krit = Math.Round( krit, _digits, MidpointRounding.AwayFromZero );
            fact = Math.Abs( avg_std - fact_value );
            int factDigits = AuxMath.SDRoundLen( fact, EjectionSetupData.ReportRoundLength );
            fact = Math.Round( fact, factDigits, MidpointRounding.AwayFromZero );
            if( fact >= krit )
            {
                ejectsNumbers = new int[] { ejectNumber };
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// Коеффициент Стьюдента с уровнем значимости 0,05 и степенью свободы 
        /// </summary>
        /// <param name="stepeneiSvobody">броски скоко всего минус один - для метода двойного расхождения</param>
        static double StudKoef( int stepeneiSvobody )
        {
            // Zero degrees of freedom with no table entry for them yields +∞, so the critical
            // value cannot be reached.
            if( stepeneiSvobody == 0
                && KritValues.StudValues.FindIndex( m => m.MeasureCount == 0 ) == -1
                )
                return double.PositiveInfinity;
            int j;
            bool uncalced;
            return KritValues.GetKrit( KritValues.StudValues, stepeneiSvobody, out j, out uncalced );
        }
    }
}
