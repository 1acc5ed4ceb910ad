/*
 * Calculation of gas component composition under ISO 6974. The constructor registers its
 * description, its preset type and its presenter type. The private helpers copy finished
 * CalcCalibrComponent results into an Analyse and compare calibration function codes and factor
 * arrays.
 */
using System.Collections.Generic;
using Rennodex.Auxiliary.Collections;
using Rennodex.Auxiliary.Mathematic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2.Properties;
using Rennodex.IO.ProjectAccess;
using System.ComponentModel;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
	/// <summary>
	/// Расчет компонентного состава по ИСО 6974
	/// </summary>
	public sealed class DynamicCalculation71P1_2: DynamicCalculationBase, IDynamicCalculation
	{
		/// <summary>
		/// Создание объекта расчета
		/// </summary>
		public DynamicCalculation71P1_2()
		{
			base.Description = new CalculationDescription71P7(
				"Расчёт компонентного состава ГГП по ИСО 6974",
				"Состав ГГП по ИСО 6974",
				"31371.1,31371.2",
				Resources.Icon31371P1_2,
				0,
				2,
				null,
				typeof( CalculationPreset71P1_2 ),
                typeof(Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Presenters.CalculationPresetPresenter71P1_2),
                1,
				int.MaxValue,
				false
				);
		}


		/// <summary>
		/// Pairs each analysis component with a calculated one by Reference.NamesEquals. A match
		/// gets X and Uabs, multiplied by 100 when full is 1 so fractions become percent. An
		/// unmatched component is removed, and i is stepped back so the item that shifts into its
		/// slot is not skipped.
		/// </summary>
		private void CorrectAmountByCalcCalibrList(
			Analyse amount,
			CalcCalibrComponents calcCalibrComponents,
			int full
			)
		{
			for( int i = 0; i < amount.Components.Count; i++ )
			{
				AnalyseComponent component = amount.Components[ i ];
				CalcCalibrComponent calcCalibrComponent = calcCalibrComponents.Find( c => Reference.NamesEquals( component.Name, c.Name ) );
				if( calcCalibrComponent != null )
				{
					component.Concentration = calcCalibrComponent.X * ( full == 1 ? 100 : 1 );
					component.Uncertainty = calcCalibrComponent.Uabs * ( full == 1 ? 100 : 1 );
				}
				else
				{
					amount.Components.Remove( component );
					i--;
				}
			}
		}

		private static bool NaNorZero( double d )
		{
			return double.IsNaN( d ) || d == 0;
		}

		private static bool FunctionEqual( int function1, int function2 )
		{
			// Codes 0 and 9 count as the same function; any other code matches only itself.
			if( function1 == 0 ) return function2 == 0 || function2 == 9;
			if( function1 == 9 ) return function2 == 0 || function2 == 9;
			return function1 == function2;
		}

		private static bool FactorsEqual( double[] ar1, double[] ar2 )
		{
			// Runs over ar1's length, and a NaN on either side counts as a match: [1, NaN] and [1,
			// 5] are equal.
			for( int i = 0; i < ar1.Length; i++ )
				if( ar1[ i ] != ar2[ i ] && !double.IsNaN( ar1[ i ] ) && !double.IsNaN( ar2[ i ] ) ) return false;
			return true;
		}
	}
}
