/*
 * Holds one component's name, formula and volume concentration, plus per-mixture coefficients and
 * shares. It is built either from a source peak or from explicit values.
 */
using Rennodex.Analytic31.Combine.Base;

namespace Rennodex.Analytic31.Gost34704_2020 {
	public class Gost34704PeakWrapper {
		public string Name { get; set; }
		public ChemFormulaInfo ChemFormula { get; set; }
		public double ConcVolume { get; set; }
		public double ConcVolumeStart { get; set; }
		public double ConcVolumeStartNorm { get; set; }
		public MixCoeff Coeff { get; set; }
		public int SumSimpMixCoeff { get; set; }
		public Gost34704PeakWrapper(PeakWrapper peak){
			// A null peak leaves every property at its default.
			if(peak==null) {
				return;
			}
			Name= peak.Name;
			ChemFormula= peak.ChemFormula;
			// Reads ConcVolume.Value, so the source peak's ConcVolume must be set.
			ConcVolume= peak.ConcVolume.Value;
		}
		public Gost34704PeakWrapper(string name, ChemFormulaInfo chemFormula, double concVolume){
			Name= name;	 ChemFormula= chemFormula; ConcVolume= concVolume;
		}
	}
}
