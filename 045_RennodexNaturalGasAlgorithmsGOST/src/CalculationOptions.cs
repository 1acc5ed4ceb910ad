/*
 * Holds the settings a calculation reads: reference data path, burn and measure temperature
 * tokens, AirCorrectionMode, group summation, input units and accuracy control. The default
 * constructor fills in defaults, and the copy constructor copies each property declared here. The
 * values are read by the calculation classes and by Reference.ChangeConditions.
 */
using System;


namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
	public class CalculationOptions
	{
		// набор справочных данных
		public string ReferenceSetPath
		{
			get;
			set;
		}

		public TemperatureToken TemperatureTokenBurn
		{
			get;
			set;
		}

		// температура измерений
		public TemperatureToken TemperatureTokenMeasure
		{
			get;
			set;
		}

		/// <summary>
		/// Measure temperature plus 273.15; C20 gives 20 + 273.15 = 293.15.
		/// </summary>
		public double GetMeasureTemperature()
		{
			return TemperatureTokenToDouble( TemperatureTokenMeasure ) + 273.15;
		}

		/// <summary>
		/// Parses the enum name after its first letter: C15 gives "15" and so 15. A name that
		/// doesn't parse yields 0 from TryParse without throwing. The switch below is therefore
		/// reached only if taking the substring throws.
		/// </summary>
		public static double TemperatureTokenToDouble( TemperatureToken value )
		{
			try {
				string substring = value.ToString().Substring( 1 );
				double result;
				double.TryParse( substring, out result );
				return result;
			}
			catch ( Exception ) {
				switch( value )
				{
					case TemperatureToken.C00:
						return 0;

					case TemperatureToken.C15:
						return 15;

					case TemperatureToken.C20:
						return 20;

					case TemperatureToken.C25:
						return 25;
				}
				return double.NaN;
			}
		}

		// способ учета влажности
		public AirCorrectMode AirCorrectionMode
		{
			get;
			set;
		}

		// проводить ли групповое суммирование
		public bool DoGroupSummation
		{
			get;
			set;
		}

		// вид представления объемной доли компонентов хроматограммы
		public PartType AmountPartType
		{
			get;
			set;
		}

		// принять десятичную дробь или безразмерную долю за единицу при расчете
		public PartUnits AmountPartUnits
		{
			get;
			set;
		}


		public string ControlMixturePath
		{
			get;
			set;
		}

		public bool DoAccuracyControl
		{
			get;
			set;
		}

		#region NOT_USED
		
		public double RelUncertAmbientTemperature
		{
			get;
			set;
		}

		public double RelUncertAmbientPressure
		{
			get;
			set;
		}

		public double RelUncertDetectorNonlinearity
		{
			get;
			set;
		}

		public double RelUncertOther
		{
			get;
			set;
		}

		#endregion



		/// <summary>
		/// Defaults: burn at C25, measure at C20, no air correction, no group summation,
		/// molar-percent input, and accuracy control on.
		/// </summary>
		public CalculationOptions()
		{
			ReferenceSetPath = null;

			TemperatureTokenBurn = TemperatureToken.C25;
			
			TemperatureTokenMeasure = TemperatureToken.C20;
			AirCorrectionMode = AirCorrectMode.None;
			DoGroupSummation = false;

			AmountPartType = PartType.Molar;
			AmountPartUnits = PartUnits.Percent;

			ControlMixturePath = null;
			DoAccuracyControl = true;

			RelUncertAmbientTemperature = 0;
			RelUncertAmbientPressure = 0;
			RelUncertDetectorNonlinearity = 2;
			RelUncertOther = 0;
		}

		/// <summary>
		/// A property-by-property copy of the values declared in this class; properties added by a
		/// derived class are not copied.
		/// </summary>
		public CalculationOptions( CalculationOptions other )
		{
			ReferenceSetPath = other.ReferenceSetPath;

			TemperatureTokenBurn = other.TemperatureTokenBurn;
			
			TemperatureTokenMeasure = other.TemperatureTokenMeasure;
			AirCorrectionMode = other.AirCorrectionMode;
			DoGroupSummation = other.DoGroupSummation;

			AmountPartType = other.AmountPartType;
			AmountPartUnits = other.AmountPartUnits;

			ControlMixturePath = other.ControlMixturePath;
			DoAccuracyControl = other.DoAccuracyControl;

			RelUncertAmbientTemperature = other.RelUncertAmbientTemperature;
			RelUncertAmbientPressure = other.RelUncertAmbientPressure;
			RelUncertDetectorNonlinearity = other.RelUncertDetectorNonlinearity;
			RelUncertOther = other.RelUncertOther;
		}
	}
}
