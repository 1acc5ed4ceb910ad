/*
 * Holds one component of one run with its own working Area and Concentration. These hide the
 * inherited properties, which read and write the underlying Injection.Component, so corrections
 * leave the original peak data in place for RestoreDefaultArea. The constructor also collects
 * same-named components from the calibration runs into Components. From these, RecalcConcentration
 * derives Kmid, and concentration becomes Kmid * Area / volume. Air correction, normalisation and
 * signal-to-noise then operate on the working values.
 */
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST_P_53367_2009;
using Rennodex.NaturalGas.Plugins.Utils;
using System;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
	public class RFentaNixCalculationComponent : RFentaNixCommonComponent, Injection.IComponent
	{
		public double SignalNoise { get; private set; }
		public Injection.Component ParentComponent { get; private set; }
		public new double Concentration { get; set; }
		public new double Area { get; set; }
		public bool IsUndetected { get; private set; }

		public bool IsSera { get; private set; }

		public RFentaNixCalculationComponent(Injection.Component component, InjectionList allChrom)
			: base(component)
		{
			SignalNoise = Double.NaN;
			ParentComponent = component;
			Concentration = ParentComponent.Concentration;
			Area = ParentComponent.Area;
			IsUndetected = component.Detection == IdentityMethod.Undetected;
			// IsSera is true for any component whose reference function is not
			// MoleFractionImpurity. Such components are skipped by recalculation and
			// normalisation.
			IsSera = RefComponent.TypeFunction != TypeFunction.MoleFractionImpurity;
			//ищем компоненты в других градуировках
			var hasGrads = Helper.GetGradChroms(component, allChrom);

			Injection.Component search;
			foreach (Injection injection in hasGrads)
			{
				search = injection.Components.Find(ParentComponent.Name);
				if (!ReferenceEquals(search, null))
					Components.Add(search);
			}
		}

		/// <summary>
		/// Leaves ParentComponent null and RefComponent unset until Name is assigned, and
		/// SignalNoise at 0 rather than NaN.
		/// </summary>
		public RFentaNixCalculationComponent()
		{
			
		}

		public void CopyInfoFromBase()
		{
			// Overwrites both working values with those currently held by the underlying
			// component.
			Concentration = base.Concentration;
			Area = base.Area;
		}

		public void RestoreDefaultArea()
		{
			Area = ParentComponent.Area;
			CalcConcentration();
		}

		public void RecalcConcentration()
		{
			// Only components whose reference marks them as true components with a
			// MoleFractionImpurity function get a Kmid. For the rest, Kmid stays NaN and
			// CalcConcentration keeps the parent's concentration.
			if (!RefComponent.IsTrueRFentaNixComponent)
				return;

			if (RefComponent.TypeFunction != TypeFunction.MoleFractionImpurity)
				return;

			CalcKMid(); 
			CalcConcentration();
		}

		public void CalcSignalNoise(Injection zeroChrom)
		{
			var search = zeroChrom.Channels.Find(a => a.SensorId == ParentComponent.SensorId);
			if (ReferenceEquals(search, null))
				return;

			double noiseSkoValue = ComponentCheck.CalcChannel(
				search,
				search.TimeToIndex(ParentComponent.BeginTime),
				search.TimeToIndex(ParentComponent.EndTime));
			// Example: a height of 500 over a noise value of 2 gives 250. If the zero run has no
			// channel on this sensor, SignalNoise keeps its earlier value.
			SignalNoise = ParentComponent.Height / noiseSkoValue;
		}

		private void CalcConcentration()
		{
			// Uses the local Area, so a corrected N2 area is reflected in this value.
			Concentration = !Double.IsNaN(Kmid) ? Kmid * Area / ParentComponent.Injection.Volume : ParentComponent.Concentration;
		}

		public bool CorrectN2Area(double o2Area)
		{
			// Example: an N2 area of 100 with an O2 area of 10 leaves 100 - 37.3 = 62.7. With an
			// O2 area of 30 the result is negative, so the method returns false and changes
			// nothing.
			double n2Area = Area - o2Area * 3.73;
			if (n2Area < 0)
				return false;

			Area = n2Area;
			CalcConcentration();
			return true;
		}

		public void CorrectO2Area()
		{
			Area = 0;
			Concentration = 0;
		}

		public void Normalize(double sumNorm, double sumAthers)
		{
			if (IsSera || IsUndetected)
				return;
			// Example: if the normal components sum to 95 and the others to 3, a value of 47.5
			// becomes 47.5 / 95 * 97 = 48.5, so the normal components sum to 97.
			Concentration = Concentration / sumNorm * (100 - sumAthers);
		}
	}
}
