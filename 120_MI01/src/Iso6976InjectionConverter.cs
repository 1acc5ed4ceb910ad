/*
 * Adapts an MI_Calc result to the IProjectAccessProvider interface, so other code can read the
 * calculated components as injection component data. Only GetComponents and ToComponent carry
 * data: each non-fake calc component becomes one Injection.Component. Every other member returns
 * an empty or fixed value.
 */
using System.Linq;
using Rennodex.IO.ProjectAccess;

namespace MI_01
{
	public class Iso6976InjectionConverter : IProjectAccessProvider
	{
		private readonly MI_Calc _calc;

		public Iso6976InjectionConverter(MI_Calc calc)
		{
			_calc = calc;
		}

		public void Dispose() { }

		public InjectionList GetInjections()
		{
			return new InjectionList();
		}

		public Injection.AdvancedData GetAdvancedData(Injection injection)
		{
			return new Injection.AdvancedData { IsDoneCorrectly = true };
		}

		public Injection.ComponentList GetComponents(Injection injection)
		{
			var components = new Injection.ComponentList(injection);
			
			// Components flagged IsFake are left out, so the list holds only real components in
			// _calc order.
			foreach (var component in _calc.Components)
			{
				if (component.IsFake)
					continue;
				
				components.Add(ToComponent(component));
			}

			return components;
		}

		public void LoadChannels(InjectionList injectionsUsed)
		{ }

		/// <summary>
		/// Double0 carries the display order. Concentration takes the normalized XNorm rather than
		/// the raw mean. Group, predefined concentration and uncertainty are read from the
		/// underlying base component.
		/// </summary>
		public static Injection.Component ToComponent(MI_CalcComponent component)
		{
			return new Injection.Component
			{
				Name = component.Name,
				Double0 = component.Order,
				Group = component.BaseElement.BaseComponent.BaseComponent.Group,
				Concentration = component.XNorm,
				ConcentrationPredefined = component.BaseElement.BaseComponent.BaseComponent.ConcentrationPredefined,
				Uncertainty = component.BaseElement.BaseComponent.BaseComponent.Uncertainty,
				Detection = component.Identity
			};
		}
	}
}
