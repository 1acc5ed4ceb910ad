using System;
using Rennodex.Auxiliary.Collections;
using Rennodex.Auxiliary.Mathematic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Calculations.GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
	/// <summary>
	/// Расчет характеристик сходимости
	/// </summary>
	public class GasConvergenceKosv
	{
		#region Fields

		/// <summary>
		/// Рассчитанные параметры расчета 31369
		/// </summary>
		private readonly Calculation31369 _calc31369;

        private readonly double[] _xStar;

        private readonly double[] _deltaXStar;

		#endregion


		#region Constructor

		/// <summary>
		/// Конструктор класса
		/// </summary>
		/// <param name="calc31369">Рассчитанные параметры расчета 31369</param>
		internal GasConvergenceKosv( Calculation31369 calc31369, double[] deltaXStar, double[] xStar )
		{
			_calc31369 = calc31369;
            _deltaXStar = deltaXStar; 
		    _xStar = xStar;
		}
		#endregion


		#region Methods

		/// <summary>
		/// Propagates the convergence of the component fractions into every derived property.
		/// Squared terms are summed across components, and each relative quantity combines its
		/// contributing relative errors in quadrature.
		/// </summary>
		internal void Calculate()
		{
			GasProperties result = _calc31369.GasProps;
			
			double cMolarMass = 0;
			double cQMolarInferior = 0;
			double cQMolarSuperior = 0;
			double cQMassInferior = 0;
			double cQMassSuperior = 0;
			double cQVolumeIdealInferior;
			double cQVolumeRealInferior;
			double cQVolumeIdealSuperior;
			double cQVolumeRealSuperior;
			double cRelativeDensityIdeal;
			double cRelativeDensityReal;
			double cAbsoluteDensityIdeal;
			double cAbsoluteDensityReal;
			double cWobbeIndexIdeal;
			double cWobbeIndexReal;

			double compressFactor = 0;
            
            double xStarAVG = 0;
            
            // sqrt(1 - Z). It is NaN when Z > 1, and that NaN then spreads to every value derived
            // from the compressibility factor.
            double sqrt2Z1 = Math.Sqrt(1 - _calc31369.GasProps.CompressFactor); 
			// Iterates the components of AmountsMiddle. _xStar and _deltaXStar must be in the same
			// order and at least as long.
			for( int i = 0; i < _calc31369.AmountsMiddle.Components.Count; i++ )
			{
                xStarAVG += _xStar[i];
				AnalyseComponent comp = _calc31369.AmountsMiddle.Components[ i ];

				double x = ( comp.Reference.MolarMass - result.MolarMass ) * _deltaXStar[ i ];
				cMolarMass += x * x;

                // Each component's sqrt(summation factor) is taken relative to sqrt(1 - Z).
                double x1z = ( Math.Sqrt( comp.Reference.SummationFactor ) - sqrt2Z1 ) * _deltaXStar[ i ];
                compressFactor += x1z * x1z;

				double x1 = ( comp.Reference.CalorificMolarInferior - result.CalorificMolarInferior ) * _deltaXStar[ i ];
				cQMolarInferior += x1 * x1;

				double x2 = ( comp.Reference.CalorificMolarSuperior - result.CalorificMolarSuperior ) * _deltaXStar[ i ];
				cQMolarSuperior += x2 * x2;
			}

			// Dividing by the sum of the unnormalised fractions turns the absolute spread into one
			// for normalised fractions. An empty list gives 0/0, which is NaN.
			cMolarMass = Math.Sqrt( cMolarMass ) / xStarAVG;
			// Since Z = 1 - (Σx·√b)², dZ = 2·√(1-Z)·d(Σx·√b), which gives the factor 2·sqrt(1-Z).
			compressFactor = 2 * sqrt2Z1 * Math.Sqrt( compressFactor ) / xStarAVG;
			cQMolarInferior = Math.Sqrt( cQMolarInferior ) / xStarAVG;
			cQMolarSuperior = Math.Sqrt( cQMolarSuperior ) / xStarAVG;

			// Mass heating value is molar heating value over molar mass, so their relative
			// deviations add in quadrature.
			cQMassInferior = result.CalorificMassInferior * Math.Sqrt( Math.Pow( cQMolarInferior / result.CalorificMolarInferior, 2 )
				+ Math.Pow( cMolarMass / result.MolarMass, 2 ) );
			cQMassSuperior = result.CalorificMassSuperior * Math.Sqrt( Math.Pow( cQMolarSuperior / result.CalorificMolarSuperior, 2 )
				+ Math.Pow( cMolarMass / result.MolarMass, 2 ) );
			cQVolumeIdealInferior = Reference.CalorificMolarToVolume( cQMolarInferior );
			cQVolumeIdealSuperior = Reference.CalorificMolarToVolume( cQMolarSuperior );

			// The squared relative deviation of Z is shared by every real-gas quantity below.
			double cz2 = Math.Pow( compressFactor / result.CompressFactor,2);
			cQVolumeRealInferior = result.CalorificVolumeRealInferior * Math.Sqrt( Math.Pow( cQVolumeIdealInferior / result.CalorificVolumeIdealInferior, 2 ) + cz2 );
			cQVolumeRealSuperior = result.CalorificVolumeRealSuperior * Math.Sqrt( Math.Pow( cQVolumeIdealSuperior / result.CalorificVolumeIdealSuperior, 2 ) + cz2 );
			cAbsoluteDensityIdeal = Reference.CalorificMolarToVolume( cMolarMass );

            cAbsoluteDensityReal = result.AbsoluteDensityReal * Math.Sqrt(Math.Pow(cAbsoluteDensityIdeal / result.AbsoluteDensityIdeal, 2) + cz2);
            // Relative density is molar mass divided by the molar mass of air.
            cRelativeDensityIdeal = cMolarMass / Reference.Ready.Air.MolarMass;
			cRelativeDensityReal = result.RelativeDensityReal * Math.Sqrt( Math.Pow( cRelativeDensityIdeal / result.RelativeDensityIdeal, 2 ) + cz2 );
			double deltaL = Math.Pow( cQVolumeIdealSuperior / result.CalorificVolumeIdealSuperior, 2 );
			// Wobbe index is heating value over sqrt(relative density), so the density term enters
			// halved. For example, a 1 % density deviation contributes 0.5 %.
			double deltaD1Division2 = Math.Pow( cRelativeDensityIdeal / ( 2 * result.RelativeDensityIdeal ), 2 );
			cWobbeIndexIdeal = result.WobbeIndexIdeal * Math.Sqrt( deltaL + deltaD1Division2 );
			double deltaRD = Math.Pow( cQVolumeRealSuperior / result.CalorificVolumeRealSuperior, 2 );
			double deltaD2Division2 = Math.Pow( cRelativeDensityReal / ( 2 * result.RelativeDensityReal ), 2 );

            cWobbeIndexReal = result.WobbeIndexReal * Math.Sqrt( deltaRD + deltaD2Division2 );

			CMolarMass = cMolarMass;
			CCompressFactor = compressFactor;
			CQMolarInferior = cQMolarInferior;
			CQMolarSuperior = cQMolarSuperior;
			CQMassInferior = cQMassInferior;
			CQMassSuperior = cQMassSuperior;
			CQVolumeIdealInferior = cQVolumeIdealInferior;
			CQVolumeRealInferior = cQVolumeRealInferior;
			CQVolumeIdealSuperior = cQVolumeIdealSuperior;
			CQVolumeRealSuperior = cQVolumeRealSuperior;
			CRelativeDensityIdeal = cRelativeDensityIdeal;
			CRelativeDensityReal = cRelativeDensityReal;
			CAbsoluteDensityIdeal = cAbsoluteDensityIdeal;
			CAbsoluteDensityReal = cAbsoluteDensityReal;
			CWobbeIndexIdeal = cWobbeIndexIdeal;
			CWobbeIndexReal = cWobbeIndexReal;
		}

		#endregion


		#region Properties
		/// <summary>
		/// Среднее квадратичное отклонение молярной массы при стандартных условиях
		/// </summary>
		public double CMolarMass { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение молярной низшей теплоты сгорания при стандартных условиях
		/// </summary>
		public double CQMolarInferior { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение молярной высшей теплоты сгорания при стандартных условиях
		/// </summary>
		public double CQMolarSuperior { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение массовой низшей теплоты сгорания при стандартных условиях
		/// </summary>
		public double CQMassInferior { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение массовой высшей теплоты сгорания при стандартных условиях
		/// </summary>
		public double CQMassSuperior { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение низшей объемной теплоты сгорания при стандартных условиях для идеального газа
		/// </summary>
		public double CQVolumeIdealInferior { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение низшей объемной теплоты сгорания при стандартных условиях для реального газа
		/// </summary>
		public double CQVolumeRealInferior { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение высшей объемной теплоты сгорания при стандартных условиях для идеального газа
		/// </summary>
		public double CQVolumeIdealSuperior { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение высшей объемной теплоты сгорания при стандартных условиях для реального газа
		/// </summary>
		public double CQVolumeRealSuperior { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение относительной плотности при стандартных условиях для идеального газа
		/// </summary>
		public double CRelativeDensityIdeal { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение относительной плотности при стандартных условиях для реального газа
		/// </summary>
		public double CRelativeDensityReal { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение абсолютной плотности при стандартных условиях для идеального газа
		/// </summary>
		public double CAbsoluteDensityIdeal { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение абсолютной плотности при стандартных условиях для реального газа
		/// </summary>
		public double CAbsoluteDensityReal { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение индекса Воббе при стандартных условиях для идеального газа
		/// </summary>
		public double CWobbeIndexIdeal { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение индекса Воббе при стандартных условиях для реального газа
		/// </summary>
		public double CWobbeIndexReal { get; private set; }

		/// <summary>
		/// Среднее квадратичное отклонение фактора сжимаемости
		/// </summary>
		public double CCompressFactor { get; private set; }
		#endregion
	}
}
