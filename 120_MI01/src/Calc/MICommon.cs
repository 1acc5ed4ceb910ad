/*
 * Holds one shared MIDic, created by the static constructor, and runs the ISO 6976 property
 * calculation for a set of chromatograms. ExecuteISO6976 turns the plugin settings into
 * CalculationOptions and initialises Reference with them. It then converts the injections into an
 * AnalyseList and returns the Calculation31369 after Calculate has run.
 */
using Rennodex.IO.ProjectAccess;
using CommonPlugin;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7;
using Rennodex.NaturalGas.Plugins.Base;
using MI_01.Calc.Calculation;
using CompUniElement = Rennodex.NaturalGas.Plugins.Base.IComponentElement<string, System.Xml.XmlElement>;

namespace MI_01.Calc
{
	static class MICommon {
		static MICommon()
		{
			MIDic = new MIDic();
		}
				
		public static MIDic MIDic { get; private set; }

		/// <summary>
		/// Выполняется расчет по алоритму ISO 6976
		/// </summary>
		public static Calculation31369 ExecuteISO6976( MI_Settings settings, InjectionList chroms, bool groupComponents = false ) {
			// The options fix amounts as molar percent; the temperatures, the reference set path
			// and the group summation flag come from the caller.
			CalculationOptions options = ConvertTo31369( settings, groupComponents );
			
			// Reference is initialised with the same options before the calculation object is
			// built and run.
			Reference.Initialize( options );

			Calculation31369 calculationISO = new Calculation31369( true, options, ConvertTo31369( chroms ) );
			
			calculationISO.Calculate();
			
			return calculationISO;
		}

		static CalculationOptions ConvertTo31369( MI_Settings settings, bool groupComponents ) {
			return 
				new CalculationOptions {
					AmountPartType = PartType.Molar,
					AmountPartUnits = PartUnits.Percent,
					TemperatureTokenBurn = settings.TemperatureTokenBurn,
					TemperatureTokenMeasure = settings.TemperatureTokenMeasure,
					ReferenceSetPath = settings.ReferenceSetPath,
					DoGroupSummation = groupComponents
				};
		}
				
		static AnalyseList ConvertTo31369( InjectionList list ) {
			return AnalyseConverter.ToAnalyseList( list );
		}
	}
}
