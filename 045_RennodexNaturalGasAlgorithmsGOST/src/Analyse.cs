/*
 * Holds one analysis: its injection info and a component list that points each component back to
 * this analysis. Clone makes new component objects but reuses the same Injection reference, so
 * both copies see changes made to that object.
 */
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
	public sealed class Analyse
	{
		public InjectionInfo Injection { get; private set; }

		public AnalyseComponentList Components { get; private set; }

		public Analyse(InjectionInfo injection)
		{
			this.Injection = injection;
			Components = new AnalyseComponentList(this);
		}

		public Analyse(InjectionInfo injection, IEnumerable<AnalyseComponent> components)
		{
			this.Injection = injection;
			Components = new AnalyseComponentList(this, components);
		}

		public Analyse Clone()
		{
			return new Analyse(this.Injection, this.Components.ConvertAll(delegate(AnalyseComponent c) { return c.Clone(); }));
		}

		public override string ToString()
		{
			if (this.Injection != null)
			{
				return this.Injection.ToString();
			}
			return "Analyse";
		}
	}
}
