/*
 * Per-component mixture weight: SimpMixCoeff 0 excludes the component, and Rmax and Rsum scale its
 * Wmix term.
 */
namespace Rennodex.Analytic31.Gost34704_2020 {
	public class MixCoeff {
		public int SimpMixCoeff { get; set; }
		public int Rmax { get; set; }
		public int Rsum { get; set; }
	}
}
