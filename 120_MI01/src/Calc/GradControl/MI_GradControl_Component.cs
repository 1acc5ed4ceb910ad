/*
 * Calculates the calibration control for one component across injections, working from the
 * grad-check results grouped under its name as Points.
 */
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;
using System;
using Rennodex.IO.ProjectAccess;
using static Rennodex.IO.ProjectAccess.Injection;

namespace MI_01.Calc.GradControl
{
	public class MI_GradControl_Component : BaseGroup<GradCheck.MI_GradCheck_Component>
	{
		public override void Init(GradCheck.MI_GradCheck_Component component, Converter<GradCheck.MI_GradCheck_Component, string> converter)
		{
			base.Init(component, converter);
			ConcentrationLevels = new BaseLevels<MI_GradControl_ConcentrationLevel, GradCheck.MI_GradCheck_Component>(c => c.BaseComponent.ConcentrationPredefined);
		}

		/// <summary>
		/// Контроль градуировочной характеристики
		/// </summary>
		public double Rj { get; private set; }
		public double RjNorm { get; private set; }

		public BaseLevels<MI_GradControl_ConcentrationLevel, GradCheck.MI_GradCheck_Component> ConcentrationLevels { get; private set; }

		public MIDicComponent DicComponent { get; private set; }

		public bool HaveRemarks { get; private set; }

		public bool IsGradControlOk { get; private set; }

		public void Calc()
		{
			// Calling Calc again adds the same points to ConcentrationLevels once more.
			var rj = new RangeClass();
			var acc = new RangeClass();

			DicComponent = null;
			var volume = double.NaN;

			foreach (var component in Points)
			{
				if (DicComponent == null)
					DicComponent = component.DicComponent;

				var c = component.BaseComponent;

				// All areas are scaled to the first point's injection volume. With a first volume
				// of 1 and a point of volume 2 and area 10, rj gets 5. acc gets each point's
				// concentration back-calculated from its own coefficient, area / (b × volume).
				if (double.IsNaN(volume))
					volume = c.Injection.Volume;

				ConcentrationLevels.Add(component);
				rj.AddValue(c.Area * volume / c.Injection.Volume);
				acc.AddValue(c.Area / (component.b * c.Injection.Volume));
			}

			Rj = rj.Rj;

			HaveRemarks = false;
			IsGradControlOk = true;

			// Only these two remarks fail the control. Other remarks, such as an out-of-range or
			// too-low concentration, only set HaveRemarks.
			var errorRemarks = new[] { MI_GradControl_Remarks.RjAboveNorm, MI_GradControl_Remarks.SkoAboveNorm, };
			foreach (var level in ConcentrationLevels)
			{
				level.Calc(Rj, rj.Xmid, acc.Xmid);

				var remarks = level.Remarks;

				HaveRemarks |= remarks != MI_GradControl_Remarks.None;
				IsGradControlOk &= !remarks.ContainsOneOf(errorRemarks);
			}
		}

	}
}
