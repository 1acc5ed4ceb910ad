/*
 * Displays an injection selection, stored as semicolon-separated identifiers, as comma-separated
 * text in a property grid. Each identifier found in the setup data's InjectionsFull is replaced by
 * that injection's ToString text, and the rest are kept as they are. A null or empty value shows
 * "< Не выбрана >". The override reads setup data from a context whose Instance is an
 * ICalculationPresetPresenter, while the second overload takes the setup data directly and needs
 * no context.
 */
using System;
using System.ComponentModel;
using Rennodex.Auxiliary.Text;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.UI.Design;


namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design
{
	/// <summary>
	/// Реализация преобразования отображения имён в PropertyGrid
	/// </summary>
	public class InjectionConverter : TypeConverter
	{
		/// <summary>
		/// Использовать только стандартные значения
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// Returning false lets values outside any standard-values list be entered.
			return false;
		}
		
		public override bool CanConvertTo(ITypeDescriptorContext context, Type type)
		{
			// Only conversion to string is offered.
			return type.Equals(typeof(string));
		}
		
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type type)
		{
			var idents = value as string;
			if(!string.IsNullOrEmpty(idents))
			{
				// The context must be non-null and its Instance must implement
				// ICalculationPresetPresenter, or this cast throws.
				var csdata = ((ICalculationPresetPresenter)context.Instance).GetSetupData();
				if (csdata.SetupResult != null && csdata.SetupResult.InjectionsFull != null)
				{
					InjectionList injcts = csdata.SetupResult.InjectionsFull;
					// For "A;B" where only A is found, the result is A's ToString text, a comma,
					// then "B". Find runs twice for each identifier that is found.
					return Strings.ToString(Strings.ToElements(idents, ";"), 
						x => injcts.Find(x) == null ? x : injcts.Find(x).ToString(), ",");
				}
				
				// With no setup result or injection list, no lookup is possible, so the split
				// identifiers are joined with a null selector.
				return Strings.ToString(Strings.ToElements(idents, ";"), null, ",");
			}
			
			return "< Не выбрана >";
		}

		/// <summary>
		/// Same mapping as the override, but csdata is passed in and must be non-null.
		/// </summary>
		public object ConvertTo(CalculationSetupData csdata, object value, Type type)
		{
			var idents = value as string;
			if (!string.IsNullOrEmpty(idents))
			{
				if (csdata.SetupResult != null && csdata.SetupResult.InjectionsFull != null)
				{
					InjectionList injcts = csdata.SetupResult.InjectionsFull;
					return Strings.ToString(Strings.ToElements(idents, ";"),
					                        x => injcts.Find(x) == null ? x : injcts.Find(x).ToString(), ",");
				}

				return Strings.ToString(Strings.ToElements(idents, ";"), null, ",");
			}

			return "< Не выбрана >";
		}
	}
}
