/*
 * Wraps rows of the loaded reference table as component objects and keeps static state shared by
 * all calculations. That state is a case-insensitive name-and-alias dictionary filled by
 * Initialize, plus the burn and measure temperature tokens set by ChangeConditions. Initialize
 * must run before any lookup, because Instance, IsKnownAlias, IsMethan and the Ready shortcuts all
 * read the dictionary. Temperature-dependent properties pick their column from the current tokens
 * on every read, so they follow the last ChangeConditions call. GasUncertainty holds
 * piecewise-linear formulas chosen by value ranges; Names and Ready give fixed component names and
 * their resolved entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Source;
using System.Windows.Forms;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
	/// <summary>
	/// Two instances are equal when their Token strings match by ordinal, case-sensitive
	/// comparison, and hashing uses the same Token. Initialize creates one instance per table row,
	/// so a token and its aliases resolve to the same object.
	/// </summary>
	public class Reference : IEquatable<Reference>, IComparable<Reference>
	{
		// каждый экземпляр соответствует строке соответствующей таблицы
		private ReferenceTableItem data;
		private static Dictionary<string, Reference> dictionary;

		public string Token
		{
			get
			{
				return data.Name;
			}
		}

		public double MolarMass
		{
			get
			{
				return data.MolarMass;
			}
		}

		public double CompressFactor
		{
			get
			{
				// Uses the measure-temperature column. Only C00, C15 and C20 are handled, so
				// reading this with C25 throws.
				return Switch( data.CompressFactor00, data.CompressFactor15, data.CompressFactor20 );
			}
		}

		public double SummationFactor
		{
			get
			{
				return Switch( data.SummationFactor00, data.SummationFactor15, data.SummationFactor20 );
			}
		}

		public double CalorificMolarSuperior
		{
			get
			{
				// Uses the burn-temperature column; all four tokens are handled.
				return Switch( data.QMolarSuperior00, data.QMolarSuperior15, data.QMolarSuperior20, data.QMolarSuperior25 );
			}
		}

		public double CalorificMolarInferior
		{
			get
			{
				return Switch( data.QMolarInferior00, data.QMolarInferior15, data.QMolarInferior20, data.QMolarInferior25 );
			}
		}

		public double CalorificMassSuperior
		{
			get
			{
				// Divided by molar mass on each read, so it follows the current burn token.
				return CalorificMolarSuperior / MolarMass;
			}
		}

		public double CalorificMassInferior
		{
			get
			{
				return CalorificMolarInferior / MolarMass;
			}
		}

		public double CalorificVolumeSuperior
		{
			get
			{
				return CalorificMolarToVolume( CalorificMolarSuperior );
			}
		}

		public double CalorificVolumeInferior
		{
			get
			{
				return CalorificMolarToVolume( CalorificMolarInferior );
			}
		}

		public double CriticalTemperature
		{
			get
			{
				return data.CritTemperature;
			}
		}

		public double CriticalPressure
		{
			get
			{
				return data.CritPressure;
			}
		}

		public double AcentricFactor
		{
			get
			{
				return data.AcentricFactor;
			}
		}

		private Reference( ReferenceTableItem reference )
		{
			data = reference;
		}

		/// <summary>
		/// Looks up methane in the dictionary on every call, so it needs Initialize to have run.
		/// </summary>
		public bool IsMethan
		{
			get
			{
				return Equals( Ready.Methan );
			}
		}

		public override bool Equals( object obj )
		{
			return obj is Reference && Equals( ( Reference )obj );
		}

		public bool Equals( Reference other )
		{
			return CompareTo( other ) == 0;
		}

		public int CompareTo( Reference other )
		{
			return string.Compare( Token, other.Token, StringComparison.Ordinal );
		}

		public override string ToString()
		{
			return Token;
		}

		public override int GetHashCode()
		{
			return Token.GetHashCode();
		}

		// данные, зависящие от режима вычислений
		public static UncertaintyCalculator Uncertainty
		{
			get;
			private set;
		}

		public static TemperatureToken TemperatureTokenBurn
		{
			get;
			private set;
		}

		public static TemperatureToken TemperatureTokenMeasure
		{
			get;
			private set;
		}

		public static double TemperatureBurn
		{
			get
			{
				return TemperatureTokenToValue( TemperatureTokenBurn );
			}
		}

		public static double TemperatureMeasure
		{
			get
			{
				return TemperatureTokenToValue( TemperatureTokenMeasure );
			}
		}

		public static double PressureMeasure
		{
			get
			{
				return 101.325;
			}
		}

		public static double UniversalGasConstant
		{
			get
			{
				return 8.31451;
			}
		}

		/// <summary>
		/// Loads the table from ReferenceSetPath. When the loader reports addkrit, the KritTable
		/// data is saved back to the same path and a message box reports it. A save failure only
		/// shows an error message and does not stop initialization.
		/// </summary>
		public static void Initialize( CalculationOptions options )
		{
			// загрузка набора справочных данных
			bool addkrit;
			string path = options.ReferenceSetPath;
			ReferenceTable rt = ReferenceTable.Load( path, out addkrit );
			if ( addkrit )
			{
				try
				{
					// addkrit is overwritten by this second load, so the message's extra clause
					// depends on KritTable.Load, not on the first load.
					KritTable.Save( rt, KritTable.Load( path, out addkrit ), path );
					MessageBox.Show( string.Format( "В файл справочных данных были автоматически добавлены данные по критическим параметрам{0}", addkrit ? " и критериям" : "" ) );
				}
				catch(Exception)
				{
					MessageBox.Show( "Ошибка при сохранении набора справочных данных при автоматическом обновлении" );
				}
			}

			// сохранение набора справочных данных в виде ассоциативного массива для учета синонимов (без учета регистра)
			Dictionary<string, Reference> dict = new Dictionary<string, Reference>( StringComparer.OrdinalIgnoreCase );

			// Tokens and aliases share one case-insensitive key space, so any repeated name, even
			// one differing only in case, throws. The previous dictionary stays in place in that
			// case, because it is replaced only after the loop.
			foreach ( ReferenceTableItem item in rt )
			{
				Reference newref = new Reference( item );

				if ( dict.ContainsKey( newref.Token ) )
				{
					throw new AlgorithmException( "Дублирование имен в наборе справочных данных" );
				}

				dict.Add( newref.Token, newref );

				foreach ( string alias in item.Aliases )
				{
					if ( dict.ContainsKey( alias ) )
					{
						throw new AlgorithmException( "Дублирование имен в наборе справочных данных" );
					}

					dict.Add( alias, newref );
				}
			}

			dictionary = dict;

			// Temperature conditions are set last, after the new dictionary is published.
			ChangeConditions( options );
		}

		public static void ChangeConditions( CalculationOptions options )
		{
			TemperatureTokenBurn = options.TemperatureTokenBurn;
			TemperatureTokenMeasure = options.TemperatureTokenMeasure;
			// A new UncertaintyCalculator is created on every call.
			Uncertainty = new UncertaintyCalculator();
		}

		public static Reference Instance( string alias )
		{
			return Instance( alias, string.Empty );
		}

		/// <summary>
		/// Tries the alias first and then the group name; if neither is known, it throws and names
		/// the alias.
		/// </summary>
		public static Reference Instance( string alias, string group )
		{
			if ( IsKnownAlias( alias ) )
			{
				return dictionary[alias];
			}

			if ( IsKnownAlias( group ) )
			{
				return dictionary[group];
			}

			throw new AlgorithmException( "Компонент {0} отсутствует в справочных данных", alias );
		}

		public static bool IsKnownAlias( string alias )
		{
			return dictionary.ContainsKey( alias );
		}

		public static double CalorificMolarToVolume( double molar )
		{
			// Multiplies by p/(R·T), with T being the measure temperature plus 273.15. At C20 the
			// factor is 101.325/(8.31451 × 293.15) ≈ 0.04157, so 1000 becomes about 41.57.
			return molar * PressureMeasure / ( UniversalGasConstant * ( 273.15 + TemperatureMeasure ) );
		}

		public static IEnumerable<string> GetAllComponentNames()
		{
			// Returns tokens and aliases alike, straight from the dictionary's key collection.
			return dictionary.Keys;
		}

		public static bool NamesEquals( string one, string two )
		{
			// Uses the dictionary's case-insensitive ordinal comparer, so "x" and "X" match.
			return dictionary.Comparer.Equals( one, two );
		}

		/// <summary>
		/// Any token outside the four cases throws rather than defaulting.
		/// </summary>
		public static int TemperatureTokenToValue( TemperatureToken token )
		{
			switch(token)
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
			throw new Exception("Неверный идентификатор температуры.");
		}

		/// <summary>
		/// Chooses by the measure token; C25 has no column here and throws.
		/// </summary>
		private static double Switch( double meas00, double meas15, double meas20 )
		{
			switch ( TemperatureTokenMeasure )
			{
				case TemperatureToken.C00:
					return meas00;

				case TemperatureToken.C15:
					return meas15;

				case TemperatureToken.C20:
					return meas20;
			}
			throw new Exception("Недопустимый идентификатор температуры измерений.");
		}

		/// <summary>
		/// Chooses by the burn token, with all four tokens handled.
		/// </summary>
		private static double Switch( double burn00, double burn15, double burn20, double burn25 )
		{
			switch ( TemperatureTokenBurn )
			{
				case TemperatureToken.C00:
					return burn00;

				case TemperatureToken.C15:
					return burn15;

				case TemperatureToken.C20:
					return burn20;

				case TemperatureToken.C25:
					return burn25;
			}
			throw new Exception("Недопустимый идентификатор температуры сгорания.");
		}

		public static class GasUncertainty
		{
			public enum Param
			{
				QMolarInf, QVolumeInf, QMolarSup, QVolumeSup, Density
			}

			/// <summary>
			/// Rows are indexed by Param. The code reads entries 0–2 as the narrow range's low,
			/// split and high bounds, and 3–5 as the same for the wide range. Entries 6–7 are slope
			/// and offset at or below the split, and 8–9 above it. For Density, entries 0–2 bound
			/// the density and 3–5 bound the calorific value.
			/// </summary>
			private static readonly double[][] factors = {
				new double[] {796, 803, 825, 765, 803, 1260, -0.017, +14.8, +0.0286, -21.8 }, // QMolarInf
				new double[] {33.1, 33.4, 34.3, 31.8, 33.4, 52.5, -0.0124, +0.46, +0.0285, -0.905}, // QVolumeInf
				new double[] {883, 891, 916, 840, 891, 1440, -0.0164, +15.9, +0.03, -25.5}, // QMolarSup
				new double[] {36.7, 37.1, 38.1, 35, 37.1, 57.7, -0.0121, +0.5, +0.03, -1.06}, // QVolumeSup
				new double[] {0.669, 0.692, 1.21, 765, 803, 1260, +0.0165, -0.0101, +0.0407, -0.0263}, // Density
			};

			/// <summary>
			/// The check is inclusive, and the bounds may be given in either order.
			/// </summary>
			public static bool ValueIn( double value, double min, double max )
			{
				double mi=Math.Min( min, max );
				double ma=Math.Max( min, max );
				return value >= mi && value <= ma;
			}

			/// <summary>
			/// The range that low (or lowV) falls in picks the formula. Ranges are checked in
			/// order, so a boundary value such as 803 takes the first branch. A density outside the
			/// chosen branch's range, or calorific values in neither range, give NaN.
			/// </summary>
			public static double DensityMulder( double value, double low, double lowV )
			{
				if ( ValueIn(low, 765, 803) || ValueIn(lowV, 31.8, 33.4) )
				{
					if ( ValueIn(value, 0.669, 0.692) )
					{
						return 0.0165 * value - 0.0101;
					}

					return double.NaN;
				}

				if ( ValueIn(low, 803, 1260) || ValueIn(lowV, 33.4, 52.5) )
				{
					if ( ValueIn(value, 0.669, 1.21) )
					{
						return 0.0407 * value - 0.0263;
					}

					return double.NaN;
				}

				return double.NaN;
			}

			/// <summary>
			/// The density must lie in [f0, f2]. At or below f1, calor must be in [f3, f4] for the
			/// first line; above f1, it must be in [f4, f5] for the second. Anything else gives
			/// NaN.
			/// </summary>
			public static double Density( double value, double calor )
			{
				double[] f = Factors( Reference.GasUncertainty.Param.Density );

				if ( !( f[0] > value ) && !( value > f[2] ) )
				{
					if ( !( value > f[1] ) )
					{
						if ( !( f[3] > calor ) && !( calor > f[4] ) )
						{
							return value * f[6] + f[7];
						}
					}
					else
					{
						if ( !( f[4] > calor ) && !( calor > f[5] ) )
						{
							return value * f[8] + f[9];
						}
					}
				}
				return double.NaN;
			}

			public static double CalorificMolarInferior( double value, bool wide )
			{
				return CalorificUnc( value, wide, Reference.GasUncertainty.Param.QMolarInf );
			}

			public static double CalorificVolumeInferior( double value, bool wide )
			{
				return CalorificUnc( value, wide, Reference.GasUncertainty.Param.QVolumeInf );
			}

			/// <summary>
			/// The ranges are scaled by 293.15 / measureTemperature, so they are unchanged at
			/// 293.15 and shrink at higher temperatures. isHigher3 selects the wider ranges, and at
			/// a shared bound the first matching range wins.
			/// </summary>
			public static double CalorificVolumeInferiorMulder( double idealValueLow, double valueLow, bool isHigher3, double measureTemperature )
			{
				double t = 293.15 / measureTemperature;

				if ( isHigher3 )
				{
					if ( ValueIn(idealValueLow, 31.8 * t, 33.4 * t) )
					{
						return -0.0124 * valueLow + 0.46;
					}

					if ( ValueIn(idealValueLow, 33.4 * t, 52.5 * t) )
					{
						return 0.0285 * valueLow - 0.905;
					}
				}
				else
				{
					if ( ValueIn(idealValueLow, 33.1 * t, 33.4 * t) )
					{
						return -0.0124 * valueLow + 0.46;
					}

					if ( ValueIn(idealValueLow, 33.4 * t, 34.3 * t) )
					{
						return 0.0285 * valueLow - 0.905;
					}
				}

				return double.NaN;
			}

			public static double CalorificMolarSuperior( double value, bool wide )
			{
				return CalorificUnc( value, wide, Reference.GasUncertainty.Param.QMolarSup );
			}

			public static double CalorificVolumeSuperior( double value, bool wide )
			{
				return CalorificUnc( value, wide, Reference.GasUncertainty.Param.QVolumeSup );
			}

			/// <summary>
			/// Same scheme as CalorificVolumeInferiorMulder, with its own ranges and lines.
			/// </summary>
			public static double CalorificVolumeSuperiorMulder( double idealValueHigh, double valueHigh, bool isHigher3, double measureTemperature )
			{
				double t = 293.15 / measureTemperature;

				if ( isHigher3 )
				{
					if ( ValueIn(idealValueHigh, 35 * t, 37.1 * t) )
					{
						return -0.0121 * valueHigh + 0.5;
					}

					if ( ValueIn(idealValueHigh, 37.1 * t, 57.7 * t) )
					{
						return 0.03 * valueHigh - 1.06;
					}
				}
				else
				{
					if ( ValueIn(idealValueHigh, 36.7 * t, 37.1 * t) )
					{
						return -0.0121 * valueHigh + 0.5;
					}

					if ( ValueIn(idealValueHigh, 37.1 * t, 38.1 * t) )
					{
						return 0.03 * valueHigh - 1.06;
					}
				}

				return double.NaN;
			}

			/// <summary>
			/// Copies only the outer array. The rows are the same arrays as in the table, so
			/// changing an element changes it for every caller.
			/// </summary>
			public static double[][] GetFactors()
			{
				double[][] f = new double[factors.Length][];
				Array.Copy( factors, f, factors.Length );
				return f;
			}



			/// <summary>
			/// Example: QMolarInf, narrow, value 800 lies in 796–825 and is at most 803, so the
			/// result is 800 × -0.017 + 14.8 = 1.2. With wide, 810 lies in 765–1260 and is above
			/// 803, giving 810 × 0.0286 − 21.8 ≈ 1.37.
			/// </summary>
			private static double CalorificUnc( double value, bool wide, Reference.GasUncertainty.Param param )
			{
				double[] f = Factors( param );

				int shift = wide ? 3 : 0;

				// A NaN value passes these negated comparisons, but the arithmetic then returns
				// NaN anyway.
				if ( !( f[shift] > value ) && !( value > f[shift + 2] ) )
				{
					if ( !( value > f[shift + 1] ) )
					{
						return value * f[6] + f[7];
					}
					else
					{
						return value * f[8] + f[9];
					}
				}

				return double.NaN;
			}

			private static double[] Factors( Reference.GasUncertainty.Param param )
			{
				return factors[( int )param];
			}
		}

		/// <summary>
		/// Fixed component names used as lookup keys in the reference dictionary.
		/// </summary>
		public static class Names
		{
			public static string Methan
			{
				get
				{
					return @"Метан";
				}
			}

			public static string Ethan
			{
				get
				{
					return @"Этан";
				}
			}

			public static string Propan
			{
				get
				{
					return @"Пропан";
				}
			}

			public static string Oxygen
			{
				get
				{
					return @"Кислород";
				}
			}

			public static string Nitrogen
			{
				get
				{
					return @"Азот";
				}
			}

			public static string Air
			{
				get
				{
					return @"Воздух";
				}
			}

			public static string CarbonDioxide
			{
				get
				{
					return @"Диоксид углерода";
				}
			}
		}

		/// <summary>
		/// Each property resolves its name through Instance on every read, so it needs Initialize
		/// and throws if the set lacks that name.
		/// </summary>
		public static class Ready
		{
			public static Reference Methan
			{
				get
				{
					return Reference.Instance( Names.Methan );
				}
			}

			public static Reference Ethan
			{
				get
				{
					return Reference.Instance( Names.Ethan );
				}
			}

			public static Reference Propan
			{
				get
				{
					return Reference.Instance( Names.Propan );
				}
			}

			public static Reference Oxygen
			{
				get
				{
					return Reference.Instance( Names.Oxygen );
				}
			}

			public static Reference Nitrogen
			{
				get
				{
					return Reference.Instance( Names.Nitrogen );
				}
			}

			public static Reference Air
			{
				get
				{
					return Reference.Instance( Names.Air );
				}
			}

			public static Reference CarbonDioxide
			{
				get
				{
					return Reference.Instance( Names.CarbonDioxide );
				}
			}
		}
	}
}
