/*
 * List of analyses with a deep Clone and per-analysis group merging. ToMiddleAnalyse builds an
 * AnalyseComponentMatrix and averages it.
 */
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
	public sealed class AnalyseList : List<Analyse>
	{
		public AnalyseList()
		{
		}

		public AnalyseList(IEnumerable<Analyse> analyses)
			: base(analyses)
		{
		}

		public AnalyseList Clone()
		{
			return new AnalyseList(this.ConvertAll(delegate(Analyse a) { return a.Clone(); }));
		}

		public void MergeComponentGroups()
		{
			this.ForEach(delegate (Analyse a) { AnalyseOperations.MergeComponentGroups(a); });
		}

		public Analyse ToMiddleAnalyse()
		{
			// Throws if any component name is missing from any analysis.
			var matrix = new AnalyseComponentMatrix(this);
			return matrix.ToMiddleAnalyse();
		}
	}
}
