/*
 * Keeps each component's Analyse back-reference in step with the list it is in. Add and Remove
 * hide the base methods, so they update Analyse only when called through this type. Insert,
 * AddRange or a List<AnalyseComponent> reference leave Analyse as it was.
 */
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
	public sealed class AnalyseComponentList : List<AnalyseComponent>
	{
		private readonly Analyse m_analyse;

		public AnalyseComponentList(Analyse analyse)
		{
			m_analyse = analyse;
		}

		public AnalyseComponentList(Analyse analyse, IEnumerable<AnalyseComponent> components)
			: base(components)
		{
			m_analyse = analyse;
			ForEach(delegate(AnalyseComponent c)
			{
				c.Analyse = m_analyse;
			});
		}

		public AnalyseComponent Find(Reference reference) => base.Find(c => c.Reference.Equals(reference));
		/// <summary>
		/// Name lookup uses Reference.NamesEquals, not plain string equality.
		/// </summary>
		public AnalyseComponent Find(string name) => base.Find(c => Reference.NamesEquals(name, c.Name));

		public new void Add(AnalyseComponent comp)
		{
			base.Add(comp);
			comp.Analyse = m_analyse;
		}

		public new bool Remove(AnalyseComponent comp)
		{
			comp.Analyse = null;
			return base.Remove(comp);
		}
	}
}
