/*
 * Carries the Minimum, Maximum and Hint values that InjectionSelector passes to its selection
 * dialog, read back from a property descriptor.
 */
using System;
using System.ComponentModel;


namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design
{
	public class InjectionSelectOptionsAttribute : Attribute
	{
		public int Minimum { get; set; }
		public int Maximum { get; set; }
		public int Hint { get; set; }
		
		public static InjectionSelectOptionsAttribute FromProperty(PropertyDescriptor pdesc)
		{
			// Yields null when the property lacks this attribute, which InjectionSelector handles
			// by passing 1, 1, 1 instead.
			return (InjectionSelectOptionsAttribute) pdesc.Attributes[typeof(InjectionSelectOptionsAttribute)];
		}
	}
}
