/*
 * Averages the signal-to-noise ratio of one component name over the runs it appears in, keeping a
 * running sum and count.
 */
namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
	public class SignalNoiseComponent
	{
		public string Name
		{
			get { return BaseComponent.Name; }
		}
		public double SignalNoise
		{
			get { return SumSignalNoise / Count; }
		}

		private double SumSignalNoise { get; set; }
		private double Count { get; set; }


		public RFentaNixCalculationComponent BaseComponent { get; private set; }

		public SignalNoiseComponent(RFentaNixCalculationComponent component)
		{
			BaseComponent = component;
			Count = 0;
			AddComponent(component);
		}

		public bool AddComponent(RFentaNixCalculationComponent component)
		{
			// Only same-named components are accepted. The constructor feeds in the first one, so
			// Count starts at 1.
			if (!BaseComponent.IsSameComponent(component.ParentComponent))
				return false;

			SumSignalNoise += component.SignalNoise;
			Count += 1;

			return true;
		}
	}
}
