/*
 * Base for the per-run component wrappers. Most properties pass straight through to BaseComponent,
 * so writing them changes the wrapped Injection.Component. RefComponent is looked up in
 * RFentaNix.RFentaNixDictionary from the wrapped component, and again whenever Name is set.
 * Components holds the calibration-run components of the same name, which CalcKMid averages into
 * the factor Kmid.
 */
using Rennodex.IO.ProjectAccess;
using System;
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
	public abstract class RFentaNixCommonComponent : Injection.IComponent
	{
		/// <summary>
		/// Stays NaN until CalcKMid finds at least one component; derived code treats NaN as having
		/// no factor.
		/// </summary>
		public double Kmid { get; protected set; }

		public string Name
		{
			get { return BaseComponent.Name; }
			set
			{
				BaseComponent.Name = value;
				// Renaming through this property re-resolves RefComponent for the new name.
				RefComponent = RFentaNix.RFentaNixDictionary[BaseComponent];
			}
		}
		public string Group
		{
			get { return BaseComponent.Group; }
		}
		public string Id
		{
			get { return BaseComponent.Id; }
			set { BaseComponent.Id = value; }
		}
		public int Function
		{
			get { return BaseComponent.Function; }
			set { BaseComponent.Function = value; }
		}
		public double[] FunctionFactors
		{
			get { return BaseComponent.FunctionFactors; }
			set { BaseComponent.FunctionFactors = value; }
		}
		public Injection.ResponseType ResponseType
		{
			get { return BaseComponent.ResponseType; }
			set { BaseComponent.ResponseType = value; }
		}
		public string SensorId
		{
			get { return BaseComponent.SensorId; }
			set { BaseComponent.SensorId = value; }
		}
		public string[] Graduation
		{
			get { return BaseComponent.Graduation; }
			set { BaseComponent.Graduation = value; }
		}
		public double Concentration
		{
			get { return BaseComponent.Concentration; }
			set { BaseComponent.Concentration = value; }
		}
		public double ConcentrationPredefined
		{
			get { return BaseComponent.ConcentrationPredefined; }
			set { BaseComponent.ConcentrationPredefined = value; }
		}
		public double Height
		{
			get { return BaseComponent.Height; }
			set { BaseComponent.Height = value; }
		}
		public double Area
		{
			get { return BaseComponent.Area; }
			set { BaseComponent.Area = value; }
		}
		public double Response
		{
			get { return BaseComponent.Response; }
			set { BaseComponent.Response = value; }
		}
		public double Uncertainty
		{
			get { return BaseComponent.Uncertainty; }
			set { BaseComponent.Uncertainty = value; }
		}
		public Injection.DetectorInfo DetectorInfo { get { return BaseComponent.DetectorInfo; } }

		public RFentaNixComponent RefComponent { get; private set; }
		public List<Injection.Component> Components { get; private set; }
		public int Count
		{
			get { return Components.Count; }
		}
		public Injection.Component BaseComponent { get; private set; }
		public Injection Injection
		{
			get { return BaseComponent.Injection; }
			set { BaseComponent.Injection = value; }
		}

		private void Init()
		{
			Kmid = Double.NaN;

			Components = new List<Injection.Component>();
		}

		/// <summary>
		/// RefComponent is not looked up here, so it stays null until Name is set.
		/// </summary>
		protected RFentaNixCommonComponent()
		{
			BaseComponent = new Injection.Component();
			Init();
		}

		protected RFentaNixCommonComponent(Injection.Component component)
		{
			BaseComponent = component;
			// The dictionary must already be loaded when any wrapper is constructed, since the
			// lookup happens here.
			RefComponent = RFentaNix.RFentaNixDictionary[component];
			Init();
		}

		/// <summary>
		/// Kmid is the mean of ConcentrationPredefined * volume / area over the calibration
		/// components, and kmin and kmax report the extremes. Example: 2*1/4 = 0.5 and 2*1/5 = 0.4
		/// give Kmid 0.45, kmin 0.4 and kmax 0.5. With no components the method returns false and
		/// Kmid keeps its previous value.
		/// </summary>
		protected bool CalcKMid(out double kmin, out double kmax)
		{
			kmin = Double.NaN;
			kmax = Double.NaN;

			if (Components.Count == 0)
				return false;

			// Reset before accumulating, so a second call does not add to the previous result.
			Kmid = 0;

			kmax = double.MinValue;
			kmin = double.MaxValue;
			double kmidCur;
			foreach (Injection.Component component in Components)
			{
				kmidCur = component.ConcentrationPredefined * component.Injection.Volume / component.Area;
				
				Kmid += kmidCur;

				kmax = Math.Max(kmidCur, kmax);
				kmin = Math.Min(kmidCur, kmin);
			}

			Kmid /= Components.Count;
			return true;
		}

		protected bool CalcKMid()
		{
			double kmin;
			double kmax;
			return CalcKMid(out kmin, out kmax);
		}

		/// <summary>
		/// Matches by name only.
		/// </summary>
		public bool IsSameComponent(Injection.Component component)
		{
			return component.Name == Name;
		}
	}
}
