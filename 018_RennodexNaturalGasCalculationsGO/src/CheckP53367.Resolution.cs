using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
	public partial class CheckP53367
		{
		/// <summary>
		/// The resolution of the named components over the chromatograms, as the check builds it:
		/// each run adds to the check of the same component while its peak pair stays the same.
		/// </summary>
		public static List<ResolutionCheck> CalcResolution(InjectionList chroms, List<string> componentNames)
			{
			var list = new List<ResolutionCheck>();
			foreach (Injection chrom in chroms)
				foreach (string name in componentNames)
					{
					ResolutionCheck resolutionCheck = FindPeak12(name, chrom, list);
					if (!object.ReferenceEquals(resolutionCheck, null))
						CalcResolution(resolutionCheck);
					}
			return list;
			}
		}
}
