/*
 * Holds one component's calibration check. From a set of calibration points it fits a single
 * coefficient b through the origin, groups the points into concentration levels, and folds each
 * level's remarks into component-wide flags. The list constructor runs Init and then Calc straight
 * away. The haveGrad constructor runs only Init, so GradLevels stays null and b stays zero until
 * Calc is called. Init reads the shared dictionary MICommon.MIDic, so that dictionary must be
 * loaded before any instance is built.
 */
using Rennodex.IO.ProjectAccess;
using static Rennodex.IO.ProjectAccess.Injection;
using Rennodex.NaturalGas.Algorithms;
using Rennodex.NaturalGas.Plugins.Base;
using System.Collections.Generic;
using System;

namespace MI_01.Calc.GradCheck
{
	public class MI_GradCheck_Component
	{
		public Injection Injection { get { return BaseComponent.Injection; } }

		public bool IsGradOk { get; private set; }

		public string Name { get { return BaseComponent.Name; } }

		public MIGradLevels GradLevels { get; private set; }

		public MIDicComponent DicComponent { get; private set; }

		public List<Injection.Component> GradPoints { get; private set; }

		public double b { get; private set; }

		public Injection.Component BaseComponent { get; private set; }

		private bool _haveGrad = true;

		public MI_GradCheck_Component(Injection.Component component, List<Injection.Component> gradPoints)
		{
			Init(component, gradPoints);
			Calc();
		}
		public bool HaveGrad
		{
			get
			{
				return _haveGrad;
			}
		}

		/// <summary>
		/// Инициализирует компонент
		/// </summary>
		/// <param name="component">Базовый компонент, по которому будет определятся градуировачная кривая</param>
		/// <param name="haveGrad">Есть ли градуировочная кривая по данному компоненту</param>
		public MI_GradCheck_Component(Injection.Component component, bool haveGrad = true)
		{
			Init(component, null);
			_haveGrad = haveGrad;
			// With haveGrad true the point list stays empty; with false the base component becomes
			// its own only point.
			if (haveGrad) return;

			GradPoints.Add(component);
		}

		private void Init(Injection.Component component, List<Injection.Component> gradPoints)
		{
			BaseComponent = component;
			DicComponent = MICommon.MIDic[component];
			GradPoints = gradPoints ?? new List<Injection.Component>();
		}
		public int CountDifferent { get; private set; }
		public bool HaveStandartSamplesRemark { get; private set; }
		public bool HaveGradCheckRemark { get; private set; }
		public bool HaveKoeffRemark { get; private set; }
		public GOST31369GOST31371P7.IdentityMethod Identity { get { return BaseComponent.Detection; } }

		public void Calc()
		{
			GradLevels = new MIGradLevels(c => c.ConcentrationPredefined);

			// b is the least-squares slope of area against x = passport concentration × injection
			// volume, with no intercept: b = Σ(A·x) / Σx². For example, points x=2, A=4 and x=4,
			// A=8 give 40 / 20 = 2. With no points both sums are 0 and b becomes NaN.
			var sumn = 0d;
			var sumd = 0d;
			foreach (var chrom in GradPoints)
			{
				var value = chrom.ConcentrationPredefined*chrom.Injection.Volume;
				sumn += chrom.Area*value;
				sumd += value*value;

				GradLevels.Add(chrom);
			}

			b = sumn/sumd;

			CountDifferent = 0;
			HaveStandartSamplesRemark = false;
			HaveGradCheckRemark = false;
			HaveKoeffRemark = false;

			// IsGradOk drops to false at the first level whose Remark or RemarkKoeff carries the
			// MaybeHaveMistake bit. Later levels are still calculated and still feed the counter
			// and the remark flags.
			IsGradOk = true;
			foreach (var level in GradLevels)
			{
				level.Calc(DicComponent, b);

				CountDifferent += level.UndefinesLevels.Count;
				HaveStandartSamplesRemark |= level.HaveStandartSamplesRemark;
				HaveGradCheckRemark |= (level.Remark != GradCheckRemark.None);
				HaveKoeffRemark |= (level.RemarkKoeff != GradKoeffRemark.None);

				if (!IsGradOk) continue;
				if ((level.Remark & GradCheckRemark.MaybeHaveMistake) > 0 ||
					(level.RemarkKoeff & GradKoeffRemark.MaybeHaveMistake) > 0)
					IsGradOk = false;
			}
		}

		public override string ToString()
		{
			return Name;
		}


		public void RemoveEmptyGradPoints()
		{
			// Matches are collected first and removed afterwards, because removing from GradPoints
			// while enumerating it would throw. Points with a NaN or non-positive passport
			// concentration are dropped. If the base component was dropped, it moves to the first
			// remaining point, or stays as it is when none remain. b and GradLevels are not
			// recomputed here.
			var itemsForRemove = new List<Injection.Component>();

			foreach (var component in GradPoints)
				if (double.IsNaN(component.ConcentrationPredefined) || component.ConcentrationPredefined <= 0)
					itemsForRemove.Add(component);

			foreach (var injection in itemsForRemove)
				GradPoints.Remove(injection);

			if (GradPoints.Contains(BaseComponent)) return;
			if (GradPoints.Count > 0)
				BaseComponent = GradPoints.First();
		}

	}
}
