/*
 * Builds the component dictionary used by the MI calculations, registering each known component
 * under its name with its synonyms and setting its concentration range, SKO and uncertainty
 * coefficients through chained setters. Three group templates are not registered themselves; they
 * are keyed by 6, 7 and 8 and matched against BaseFunction.GetCountC of a formula. Update merges a
 * reference set into the dictionary, giving unknown components either a matching template's
 * settings or a plain non-MI entry. Lookups by an Injection.Component try the name, then the
 * group, and return the shared DefaultComponent instead of null.
 */
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Plugins.Base;
using CommonPlugin;
using System.Collections.Generic;

namespace MI_01.Calc
{
	public class MIDic : ComponentDictionary {		
		#region Свойства
		
		/// <summary>
		/// Air is static but is assigned in the instance constructor, so each new MIDic replaces
		/// it.
		/// </summary>
		public static MIDicComponent Air { get; private set; }

		#endregion

		/// <summary>
		/// Compares identity, not content, so two distinct objects with equal names give false;
		/// since failed lookups return DefaultComponent itself, identity also tells a miss from a
		/// hit.
		/// </summary>
		public static bool IsSameComponents( MIDicComponent component1, MIDicComponent component2 ) {
			return ReferenceEquals( component1, component2 );
		}
		public MIDic() {
			// Each setter returns the component, so one entry's whole setup is a single
			// expression; the numeric arguments are passed as they stand.
			AddComponent( "Этан", "C2H6" )
				.SetConcentrationRange( 0.01, 15 ).SetSKO( 0.01, 15, 2 ).SetAbsUndefinesCoeff( 4.75, 5.25, 0.02, 0.00008 ).SetRelUndefinesCoeff( 14.7, 15.3, 1.2 ).
				SetCalcUndefCoeff( 0.045 ).SetSpecialComponent( SpecialComponents.Ethane );
			AddComponent( "Пропан", "C3H8" )
				.SetConcentrationRange( 0.005, 15 ).SetSKO( 0.005, 15, 2 ).SetAbsUndefinesCoeff( 4.75, 5.25, 0.03, 0.00008 ).SetRelUndefinesCoeff( 14.7, 15.3, 1.2 ).
				SetCalcUndefCoeff( 0.045 ).SetSpecialComponent( SpecialComponents.Propane );
			AddComponent( "Изобутан", "и-C4H10" )
				.SetConcentrationRange( 0.005, 2 ).SetSKO( 0.005, 2, 2 ).SetAbsUndefinesCoeff( 0.8, 1.2, 0.03, 0.00008 ).SetRelUndefinesCoeff( 1.9, 2.1, 1.5 ).
				SetCalcUndefCoeff( 0.08 );
			AddComponent( "н-Бутан", "C4H10" ).
				SetConcentrationRange( 0.005, 2 ).SetSKO( 0.005, 2, 2 ).SetAbsUndefinesCoeff( 0.8, 1.2, 0.03, 0.00008 ).SetRelUndefinesCoeff( 1.9, 2.1, 1.5 ).
				SetCalcUndefCoeff( 0.08 );
			AddComponent( "Неопентан", "neo-C5Н12" )
				.SetConcentrationRange( 0.005, 0.03 ).SetSKO( 0.005, 0.03, 3 ).SetAbsUndefinesCoeff( 0.025, 0.075, 0.03, 0.00008 ).SetRelUndefinesCoeff( 0.085, 0.115, 7 ).
				SetCalcUndefCoeff( 0.1 );
			AddComponent( "Изопентан", "и-C5H12" )
				.SetConcentrationRange( 0.005, 0.6 ).SetSKO( 0.005, 0.6, 2 ).SetAbsUndefinesCoeff( 0.025, 0.075, 0.03, 0.00008 ).SetRelUndefinesCoeff( 0.093, 1.07, 2 ).
				SetCalcUndefCoeff( 0.08 );
			AddComponent( "н-Пентан", "C5H12" )
				.SetConcentrationRange( 0.005, 0.6 ).SetSKO( 0.005, 0.6, 2 ).SetAbsUndefinesCoeff( 0.025, 0.075, 0.03, 0.00008 ).SetRelUndefinesCoeff( 0.093, 1.07, 2 ).
				SetCalcUndefCoeff( 0.08 );
			// Гексаны, Гептаны and Октаны are created with new rather than AddComponent, so they
			// stay out of the dictionary and serve only as templates for the group table below.
			MIDicComponent gexanesCom = new MIDicComponent( "Гексаны" )
				.SetConcentrationRange( 0.005, 1 ).SetSKO( 0.005, 1, 2.5 ).SetAbsUndefinesCoeff( 0.025, 0.075, 0.03, 0.00008 ).SetRelUndefinesCoeff( 0.093, 1.07, 2 ).
				SetCalcUndefCoeff( 0.08 );
			AddComponent( "н-Гексан", "C6H14" ).
				SetConcentrationRange( 0.005, 1 ).SetSKO( 0.005, 1, 2.5 ).SetAbsUndefinesCoeff( 0.025, 0.075, 0.03, 0.00008 ).SetRelUndefinesCoeff( 0.093, 1.07, 2 ).
				SetCalcUndefCoeff( 0.08 );
			MIDicComponent heptanesCom = new MIDicComponent( "Гептаны" )
				.SetConcentrationRange( 0.005, 0.25 ).SetSKO( 0.005, 0.25, 2 ).SetAbsUndefinesCoeff( 0.025, 0.075, 0.03, 0.00008 ).SetRelUndefinesCoeff( 0.2325, 0.2675, 2 ).
				SetCalcUndefCoeff( 0.08 );
			AddComponent( "н-Гептан", "C7H16" ).
				SetConcentrationRange( 0.005, 0.25 ).SetSKO( 0.005, 0.25, 2 ).SetAbsUndefinesCoeff( 0.025, 0.075, 0.03, 0.00008 ).SetRelUndefinesCoeff( 0.2325, 0.2675, 2 ).
				SetCalcUndefCoeff( 0.08 );
			MIDicComponent octanesCom = new MIDicComponent( "Октаны" )
				.SetConcentrationRange( 0.005, 0.05 ).SetSKO( 0.005, 0.05, 2 ).SetAbsUndefinesCoeff( 0.0025, 0.01, 0.04, 0.00008 ).SetRelUndefinesCoeff( 0.0425, 0.0575, 2.5 ).
				SetCalcUndefCoeff( 0.09 );
			AddComponent( "н-Октан", "C8H18" )
				.SetConcentrationRange( 0.005, 0.05 ).SetSKO( 0.005, 0.05, 2 ).SetAbsUndefinesCoeff( 0.0025, 0.01, 0.04, 0.00008 ).SetRelUndefinesCoeff( 0.0425, 0.0575, 2.5 ).
				SetCalcUndefCoeff( 0.09 );
			AddComponent( "Бензол", "C6H6" ).
				SetConcentrationRange( 0.005, 0.2 ).SetSKO( 0.005, 0.2, 2.5 ).SetAbsUndefinesCoeff( 0.005, 0.02, 0.04, 0.00008 ).SetRelUndefinesCoeff( 0.186, 0.214, 2 ).
				SetCalcUndefCoeff( 0.1 );
			AddComponent( "Толуол", "C7H8" )
				.SetConcentrationRange( 0.005, 0.05 ).SetSKO( 0.005, 0.05, 2 ).SetAbsUndefinesCoeff( 0.0025, 0.01, 0.04, 0.00008 ).SetRelUndefinesCoeff( 0.2325, 0.2675, 2 ).
				SetCalcUndefCoeff( 0.09 );
			AddComponent( "Диоксид углерода", "CO2" )
				.SetConcentrationRange( 0.005, 7 ).SetSKO( 0.005, 7, 2.5 ).SetAbsUndefinesCoeff( 0.05, 0.15, 0.03, 0.0004 ).SetRelUndefinesCoeff( 6.65, 7.35, 1.5 ).
				SetCalcUndefCoeff( 0.09 );
			AddComponent( "Азот", "N2" )
				.SetConcentrationRange( 0.5, 6 ).SetSKO( 0.5, 6, 2 ).SetAbsUndefinesCoeff( 0.8, 1.2, 0.02, 0.0004 ).SetRelUndefinesCoeff( 5.7, 6.3, 1.5 ).
				SetCalcUndefCoeff( 0.05 );
			AddComponent( "Кислород", "O2" )
				.SetConcentrationRange( 0.005, 0.05 ).SetSKO( 0.005, 0.05, 8 ).SetAbsUndefinesCoeff( 0.0125, 0.0375, 0.03, 0.0004 ).SetRelUndefinesCoeff( 0.93, 1.07, 2 ).
				SetCalcUndefCoeff( 0.25 );
			AddComponent( "Гелий", "He" )
				.SetConcentrationRange( 0.001, 0.2 ).SetSKO( 0.001, 0.2, 3.5 ).SetAbsUndefinesCoeff( 0.0125, 0.0375, 0.03, 0.00008 ).SetRelUndefinesCoeff( 0.186, 0.214, 2 ).
				SetCalcUndefCoeff( 0.1 );
			AddComponent( "Водород", "H2" )
				.SetConcentrationRange( 0.001, 0.05 ).SetSKO( 0.001, 0.05, 5 ).SetAbsUndefinesCoeff( 0.0125, 0.0375, 0.03, 0.00008 ).SetRelUndefinesCoeff( 0.085, 0.115, 2.5 ).
				SetCalcUndefCoeff( 0.11 );
			// Methane and Air are registered but marked IsTrueMIComponent = false; Air has no
			// synonyms and gets its defaults from FillDefaultAir.
			MIDicComponent nameMethane = AddComponent( "Метан", "CH4" ).SetSpecialComponent( SpecialComponents.Methane );
			nameMethane.IsTrueMIComponent = false;
			Methane = nameMethane;
			Air = AddComponent("Воздух", new string[0]);
			Air.IsTrueMIComponent = false;
			FillDefaultAir( Air );

			// Dictionary.Add throws on a duplicate key, so each of the keys 6, 7 and 8 can be
			// added only once.
			_groupComponents = _groupComponents ?? new Dictionary<uint, MIDicComponent>();
			_groupComponents.Add( 6, gexanesCom );
			_groupComponents.Add( 7, heptanesCom );
			_groupComponents.Add( 8, octanesCom );
		}

		/// <summary>
		/// Shared sentinel returned for every failed lookup; Find tests for it with
		/// ReferenceEquals.
		/// </summary>
		public static MIDicComponent DefaultComponent = new MIDicComponent( "Null" ) { IsTrueMIComponent = false, Formula = "Null" };

		public MIDicComponent Methane { get; private set; }

		private Dictionary<uint, MIDicComponent> _groupComponents;

		/// <summary>
		/// True when GetCountC of the formula gives 6, 7 or 8, the keys of the group table, whether
		/// or not the component is itself one of the templates.
		/// </summary>
		public bool IsSpecialGroup( MIDicComponent dicComponent ) {
			uint c_count = BaseFunction.GetCountC( dicComponent.Formula );
			return _groupComponents.ContainsKey( c_count );
		}

		protected MIDicComponent CreateComponent( string componentName, params string[] synonyms ) {
			MIDicComponent res = new MIDicComponent( componentName );
			res.AddSynonyms( synonyms );
			return res;
		}
			
		/// <summary>
		/// Creates the component, registers it with the base dictionary and returns it, so the
		/// constructor can chain setters onto it.
		/// </summary>
		protected MIDicComponent AddComponent(string componentName, params string[] synonyms) {
			MIDicComponent newComponent = CreateComponent(componentName, synonyms);
			AddElement(newComponent);
			return newComponent;
		}

		/// <summary>
		/// Works like the other overload, except that it first copies the component info from
		/// element.
		/// </summary>
		protected MIDicComponent AddComponent( string componentName, IComponentElement element, params string[] synonyms) {
			MIDicComponent newComponent = CreateComponent(componentName, synonyms);
			newComponent.UpdateComponentInfo(element);
			AddElement(newComponent);
			return newComponent;
		}

		/// <summary>
		/// Loads a reference table from the path, converts it into a plain ComponentDictionary and
		/// merges that through the overload below.
		/// </summary>
		public void Update( string referenceSetPath ) {
			bool is_cas;
			ReferenceTable reference = ReferenceTable.Load( referenceSetPath, out is_cas );

			ComponentDictionary dic = new ComponentDictionary();
			dic.Load( reference );

			Update( dic );
		}

		/// <summary>
		/// Entries for which Update(value) returns false are added here. Example: an entry whose
		/// formula gives GetCountC 7 becomes a new component carrying the Гептаны template
		/// settings, while one with a count outside 6–8 is registered under its own name and
		/// synonyms with IsTrueMIComponent false.
		/// </summary>
		public void Update( ComponentDictionary dic ) {
			foreach ( IComponentElement value in dic.Values ) {
				if ( !Update( value ) ) {
					uint c_count = BaseFunction.GetCountC( value.Formula );
					if ( _groupComponents.ContainsKey( c_count ) ) {
						AddElement( Combine( _groupComponents[c_count], value ) );

					}
					else {
						AddComponent( value.Name, value, value.Synonyms as string[] ).IsTrueMIComponent = false;
					}
				}
			}
		}

		/// <summary>
		/// The result takes its name and component info from value and its calculation settings
		/// from the group template.
		/// </summary>
		private MIDicComponent Combine( MIDicComponent groupComponent, IComponentElement value ) {
			MIDicComponent res = new MIDicComponent( value.Name );

			res.UpdateComponentInfo( value );
			res.CopyCalcInfo( groupComponent );

			return res;
		}

		public MIDicComponent FindByName( Injection.Component component ) {
			return FindByString( component, component.Name );
		}

		public MIDicComponent FindByGroup( Injection.Component component ) {
			return FindByString( component, component.Group );
		}

		/// <summary>
		/// Find(string) is the base lookup; a null result, or one that is not an MIDicComponent,
		/// becomes DefaultComponent.
		/// </summary>
		private MIDicComponent FindByString( Injection.Component component, string value ) {
			MIDicComponent dicComponent = Find( value ) as MIDicComponent;

			return dicComponent ?? DefaultComponent;
		}

		/// <summary>
		/// A name match wins; the group is tried only when the name lookup gave DefaultComponent,
		/// and FindByGroup also returns DefaultComponent when both lookups miss.
		/// </summary>
		protected MIDicComponent Find( Injection.Component component ) {
			MIDicComponent dicComponent = FindByName( component );
			if ( !ReferenceEquals( dicComponent, DefaultComponent ) ) {
				return dicComponent;
			}
			return FindByGroup( component );
		}

		public MIDicComponent this[Injection.Component component] {
			get {
				return Find( component );
			}
		}

		/// <summary>
		/// Plain-string lookup with the same DefaultComponent fallback as FindByString.
		/// </summary>
		public MIDicComponent this[string component] {
			get {
				MIDicComponent dicComponent = Find( component ) as MIDicComponent;
				return dicComponent ?? DefaultComponent;
			}
		}
	}
}
