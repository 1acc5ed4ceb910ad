/*
 * Holds one numbered mixture: its own peak copies, an 8×7 polynomial coefficient table, an
 * exclusion flag, Wmix, Mn and a CH4 adjustment step.
 */
namespace Rennodex.Analytic31.Gost34704_2020 {
	public class Gost34704Mix {
		public int Number { get; set; }
		public Gost34704PeakWrapper[] Peaks { get; set; }
		public double[,] Matrix { get; set; }
		public bool IsNotCalc { get; set; }
		public double Wmix { get; set; }
		public double Mn { get; set; }
		public double CoeffCh4Change { get; set; }
	}
}
