/*
 * Reduces a chromatographic gas composition to methane, ethane, propane and a butane equivalent.
 * It then splits that composition into numbered mixtures, each with an 8×7 coefficient table read
 * from the reference package, and evaluates a two-variable polynomial for each mixture. The steps
 * depend on data order: SimplifyComposition sets the static Psi that GetMix5 reads, and GetMix
 * builds the mixtures that CalcWmix and FindMixWithWmin need. CalcConcVolumeStart shares each
 * component across the mixtures that are not excluded, CalcMnStart and Approximation compute and
 * adjust each mixture's Mn, and CalcFinalMn weights those values by their shares. The static
 * fields MixNumber and Psi keep results between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Reference;
using Rennodex.Reference.Helpers;

namespace Rennodex.Analytic31.Gost34704_2020 {
	public class Gost34704_2020ext{
		public const string Id = "Gost34704_2020";
		/// <summary>
		/// One-based position of the first mixture flagged as excluded by FindMixWithWmin; it is 0
		/// when none is flagged, because FindIndex returns -1.
		/// </summary>
		public static int MixNumber;
		/// <summary>
		/// Sum of the simplified hydrocarbon concentrations from the latest SimplifyComposition
		/// call; GetMix5 uses it as the methane value.
		/// </summary>
		public static double Psi { get; set; }
		/// <summary>
		/// Keeps CO2 and hydrocarbon peaks, then rescales each chromatogram's peaks so their
		/// concentrations sum to 100, writing into the source peaks' own ConcVolume objects.
		/// </summary>
		public static List<PeakWrapper> SimplifyCompositionWithC02(List<PeakWrapper> allPeaks) {
			List<PeakWrapper> newPeaks= allPeaks.Where(p=> p.ChemFormula!=null&&
				(p.ChemFormula.Formula=="CO2"||p.ChemFormula.IsHydrocarbon)).ToList();

			var ug= newPeaks.GroupBy(p=>p.ChromId);
			foreach(var group in ug){
				// Peaks with a null ConcVolume stay in the returned list but are left out of both
				// the sum and the rescaling.
				var uv= newPeaks.Where(p=> p.ChromId==group.Key && p.ConcVolume!=null);
				var s1= uv.Sum(p=> p.ConcVolume.Value);
				foreach(PeakWrapper pw in uv) pw.ConcVolume.Value=pw.ConcVolume.Value*100d/s1;
			}

			return newPeaks;
		}
		/// <summary>
		/// Collapses the composition into at most four wrappers, in the order CH4, C2, C3, butane
		/// equivalent; CO2 passes the filter but is not added to the result.
		/// </summary>
		public static List<Gost34704PeakWrapper> SimplifyComposition(List<PeakWrapper> allPeaks, string buthane) {

			var res= new List<Gost34704PeakWrapper>();

			var newPeaks= allPeaks.Where(p=> p.ChemFormula!=null&&
				(p.ChemFormula.Formula=="CO2"||p.ChemFormula.IsHydrocarbon)).ToList();

			// Only the first one-carbon hydrocarbon is taken, and any further ones are ignored.
			var _CH4= newPeaks.FirstOrDefault(p=> p.ChemFormula.IsHydrocarbon && p.ChemFormula.AtomCount("C")==1 && p.ConcVolume!=null);
			Gost34704PeakWrapper ch4= _CH4==null ? null : new Gost34704PeakWrapper(_CH4);
			
			PeakWrapper[] c2= newPeaks.Where(p=> p.ChemFormula.IsHydrocarbon && p.ChemFormula.AtomCount("C")==2 && p.ConcVolume!=null).ToArray();
			Gost34704PeakWrapper c2Simp= null;
			if(c2.Length>0){
				double c2Conc= c2.Sum(p=> p.ConcVolume.Value);
				// The merged C2 wrapper takes the name and formula of the first C2 peak; C3 is
				// merged the same way.
				c2Simp= new Gost34704PeakWrapper(c2[0].Name, c2[0].ChemFormula, c2Conc);
			}

			PeakWrapper[] c3= newPeaks.Where(p=> p.ChemFormula.IsHydrocarbon && p.ChemFormula.AtomCount("C")==3 && p.ConcVolume!=null).ToArray();
			Gost34704PeakWrapper c3Simp= null;
			if(c3.Length>0){
				double c3Conc= c3.Sum(p=> p.ConcVolume.Value);
				c3Simp= new Gost34704PeakWrapper(c3[0].Name, c3[0].ChemFormula, c3Conc);
			}

			PeakWrapper[] butans= newPeaks.Where(p=> p.ChemFormula.IsHydrocarbon && p.ChemFormula.AtomCount("C")==4 && p.ConcVolume!=null).ToArray();
			PeakWrapper[] pentans= newPeaks.Where(p=> p.ChemFormula.IsHydrocarbon && p.ChemFormula.AtomCount("C")==5 && p.ConcVolume!=null).ToArray();
			PeakWrapper[] highbutans= newPeaks.Where(p=> p.ChemFormula.IsHydrocarbon && p.ChemFormula.AtomCount("C")>=6 && p.ConcVolume!=null).ToArray();

			double butansCount= butans.Length>0 ? butans.Sum(p=> p.ConcVolume.Value) : 0;
			double pentansCount= pentans.Length>0 ? pentans.Sum(p=> p.ConcVolume.Value) : 0;
			double highbutansCount= highbutans.Length>0 ? highbutans.Sum(p=> p.ConcVolume.Value) : 0;

			// Heavier fractions are folded into butane: C4 1.0, C5 0.5 and C6+ 0.2 give 1.0 + 1.15
			// + 1.06 = 3.21.
			butansCount= butansCount + 2.3 * pentansCount + 5.3 * highbutansCount;

			Gost34704PeakWrapper butan= null;
			// The butane equivalent gets the caller's name and a C4H10 formula, so GetMix matches
			// it in its C4H10 case.
			if(butansCount>0) butan= new Gost34704PeakWrapper(buthane, new ChemFormulaInfo("C4H10"), butansCount);

			if(ch4!=null) res.Add(ch4);
			if(c2Simp!=null) res.Add(c2Simp);
			if(c3Simp!=null) res.Add(c3Simp);
			if(butan!=null) res.Add(butan);

			Psi= res.Sum(p=> p.ConcVolume);

			return res;
		}
		/// <summary>
		/// With num 0, builds one mixture per peak, numbered from 1 and reading tables Mix1, Mix2
		/// and so on; otherwise builds a single mixture numbered num. Each mixture gets its own
		/// copies of the peaks, so coefficients and shares can differ between mixtures.
		/// </summary>
		public static Gost34704Mix[] GetMix(ReferencePackage reference, List<Gost34704PeakWrapper> allPeaks, int num=0){

			int count= num==0 ? allPeaks.Count : 1;
			Gost34704Mix[] mixes= new Gost34704Mix[count];

			for(int k=0; k<count; k++){

				int mixNum= num==0 ? k+1 : num;
				string mixKey= string.Format("Mix{0}", num==0 ? k+1 : num);
				var rmix= reference.GetTable(mixKey, null);

				double[,] matrix= new double[8, 7];

				// Rows 0–7 and table columns 1–7 fill the matrix; column 0 is skipped, so table
				// column j lands in matrix column j-1.
				for(int i=0; i<8; i++){
					for(int j=0; j<8; j++){
						if(j==0) continue;
						var row= rmix[i];
						string sval= row[j];
						double val= sval.ToDoubleSafe(0);
						matrix[i,j-1]= val;
					}
				}

				Gost34704PeakWrapper[] peaks= allPeaks.Select(peak=> new Gost34704PeakWrapper(peak.Name, peak.ChemFormula, peak.ConcVolume)).ToArray();

				foreach(Gost34704PeakWrapper peak0 in peaks){
					// SimpMixCoeff 0 drops a component from one mixture: CH4 from mix 1, C4H10
					// from mix 2, C2H6 from mix 3 and C3H8 from mix 4. Formulas outside these
					// cases keep a null Coeff.
					switch(peak0.ChemFormula.Formula){
						case "CH4" :
							peak0.Coeff = new MixCoeff{
								SimpMixCoeff= mixNum==1 ? 0 : 1,
								Rmax = 100,
								Rsum = 1000
							};
							break;
						case "C2H6" :
							peak0.Coeff = new MixCoeff{
								SimpMixCoeff= mixNum==3 ? 0 : 1,
								Rmax = 100,
								Rsum = 640
							};
							break;
						case "C3H8" :
							peak0.Coeff = new MixCoeff{
								SimpMixCoeff=  mixNum==4 ? 0 : 1,
								Rmax = 100,
								Rsum = 600
							};
							break;
						case "C4H10" :
							peak0.Coeff = new MixCoeff{
								SimpMixCoeff= mixNum==2 ? 0 : 1,
								Rmax = 100,
								Rsum = 480
							};
							break;
					}
				}

				mixes[k]= new Gost34704Mix{
					Number = mixNum,
					Peaks = peaks,
					Matrix = matrix
				};

			}

			return mixes;
		}
		/// <summary>
		/// Wmix is the sum of concentration × SimpMixCoeff × Rmax / Rsum; for example, CH4 at 90 in
		/// mix 2 adds 90 × 1 × 100 / 1000 = 9, and a component with coefficient 0 adds nothing.
		/// </summary>
		public static void CalcWmix(Gost34704Mix[] mixes){
			foreach(Gost34704Mix mix in mixes){
				double w=0;
				foreach(Gost34704PeakWrapper peak in mix.Peaks){
					w+= peak.ConcVolume * peak.Coeff.SimpMixCoeff * peak.Coeff.Rmax / peak.Coeff.Rsum;
				}
				mix.Wmix= w;
			}
		}
		/// <summary>
		/// Flags the first mixture with the smallest Wmix as excluded; an empty array makes Min
		/// throw.
		/// </summary>
		public static void FindMixWithWmin(Gost34704Mix[] mixes){
			double minWmix= mixes.Min(m=> m.Wmix);
			Gost34704Mix mix= mixes.FirstOrDefault(m=> m.Wmix.IsEqual(minWmix));
			if(mix!=null) mix.IsNotCalc= true;

			MixNumber= Array.FindIndex(mixes, m=> m.IsNotCalc)+1;
		}
		/// <summary>
		/// Splits each component's concentration evenly over the mixtures that are not excluded and
		/// include it, writes that share into every mixture, then normalizes each mixture to 100.
		/// </summary>
		public static void CalcConcVolumeStart(Gost34704Mix[] mixes, List<Gost34704PeakWrapper> peaks){

			foreach(Gost34704PeakWrapper peak in peaks){
				int l=0;
				foreach(Gost34704Mix mix in mixes){
					if(mix.IsNotCalc) continue;
					Gost34704PeakWrapper peak0= mix.Peaks.FirstOrDefault(p=> p.Name==peak.Name);
					if(peak0==null) continue;
					l+=peak0.Coeff.SimpMixCoeff;
				}
				// If mix 1 is excluded, CH4 at 90 has coefficient 1 in mixes 2, 3 and 4, so l = 3
				// and the share is 30; with l = 0 the division gives infinity or NaN.
				peak.ConcVolumeStart= peak.ConcVolume / l;
				peak.SumSimpMixCoeff=l;
				// This loop also writes into the excluded mixture, where each component gets the
				// share times its own coefficient there.
				foreach(Gost34704Mix mix in mixes){
					Gost34704PeakWrapper peak0= mix.Peaks.FirstOrDefault(p=> p.Name==peak.Name);
					if(peak0==null) continue;
					peak0.ConcVolumeStart= peak.ConcVolumeStart * peak0.Coeff.SimpMixCoeff;
				}
				
			}
			foreach(Gost34704Mix mix in mixes){
				double s= mix.Peaks.Sum(p=> p.ConcVolumeStart);
				foreach(Gost34704PeakWrapper p in mix.Peaks) p.ConcVolumeStartNorm= p.ConcVolumeStart * 100 / s;
			}
		}

		/// <summary>
		/// Returns NaN for null input; otherwise returns the spread between the largest and
		/// smallest Mn of the mixtures that are not excluded.
		/// </summary>
		public static double CalcMnStart(Gost34704Mix[] mixes) {
			double min,max;
			if(mixes==null) return double.NaN;
			foreach(Gost34704Mix mix in mixes.Where(m=> !m.IsNotCalc)){
				// Holds only the included peaks, in list order; at least two are needed for the
				// indexing below.
				Gost34704PeakWrapper[] peakx= mix.Peaks.Where(p=> p.Coeff.SimpMixCoeff>0).ToArray();
				double pik_1_norm= 0;
				double pik_2_norm= 0;
				// peakx holds the same objects, so the values read below are the ones after
				// renormalization.
				MixRenorm(mix);
				// In mix 1 the first two included peaks swap roles as polynomial variables; in the
				// other mixtures the first included peak is x and the second is y.
				if(mix.Number==1){
					pik_1_norm= peakx[1].ConcVolumeStartNorm;
					pik_2_norm= peakx[0].ConcVolumeStartNorm;
				}else {
					pik_1_norm= peakx[0].ConcVolumeStartNorm;
					pik_2_norm= peakx[1].ConcVolumeStartNorm;
				}

				double mn= 0;
				// Mn = Σ a[i,j] · x^i · y^j for i from 0 to 7 and j from 0 to 6, with x and y the
				// normalized shares chosen above.
				for(int i=0; i<=7; i++){
					double peakx0=0;
					for(int j=0; j<=6; j++){
						double aijk= mix.Matrix[i,j];
						double peak0= aijk*Math.Pow(pik_1_norm,i)* Math.Pow(pik_2_norm, j);
						peakx0+= peak0;
					}
					mn+=peakx0;
				}
				mix.Mn= mn;
			}
			max= mixes.Where(m=>!m.IsNotCalc).Max(m=> m.Mn);
			min= mixes.Where(m=>!m.IsNotCalc).Min(m=> m.Mn);
			return Math.Abs(max-min);
		}
		/// <summary>
		/// Adds the mixture's CH4 step to its CH4 share and renormalizes to 100; the step is added
		/// again on every call, so repeated calls accumulate it.
		/// </summary>
		static void MixRenorm(Gost34704Mix mix){
			Gost34704PeakWrapper ch4= mix.Peaks.FirstOrDefault(c=> c.ChemFormula.Formula=="CH4");
			if(ch4==null) return;
			ch4.ConcVolumeStart+= mix.CoeffCh4Change;
			double s= mix.Peaks.Sum(p=> p.ConcVolumeStart);
			foreach(Gost34704PeakWrapper p in mix.Peaks) p.ConcVolumeStartNorm= p.ConcVolumeStart *100/s;
		}

		/// <summary>
		/// Nudges only the first non-excluded mixture whose Mn lies farthest from mnAvg: its CH4
		/// share drops by 0.0001 when its Mn is above mnAvg and rises otherwise, then Mn and the
		/// spread are recomputed.
		/// </summary>
		public static double Approximation(Gost34704Mix[] mixes, double mnAvg) {
			
			double mnDelta= mixes.Where(m=> !m.IsNotCalc).Max(m=> Math.Abs(m.Mn - mnAvg));
			Gost34704Mix mix= mixes.Where(m=> !m.IsNotCalc).FirstOrDefault(m=> Math.Abs(m.Mn - mnAvg).IsEqual(mnDelta));

			foreach(Gost34704Mix m in mixes.Where(m=> !m.IsNotCalc)){
				// The other mixtures get a zero step, so CalcMnStart leaves their CH4 share
				// unchanged.
				if(m!=mix) m.CoeffCh4Change=0;
				else m.CoeffCh4Change= m.Mn>mnAvg ? -0.0001 : 0.0001;
			}
			return CalcMnStart(mixes);
		}
		/// <summary>
		/// Builds mix 5 from table Mix5, with CH4 set to Psi and CO2 kept, both rescaled to sum to
		/// 100: Psi 97 and CO2 1.5 give 98.48 and 1.52. Returns null if either peak is missing.
		/// </summary>
		public static Gost34704Mix[] GetMix5(ReferencePackage reference, PeakWrapper ch4, PeakWrapper co2){
			if(ch4==null || co2==null) return null;


			var _ch4= new Gost34704PeakWrapper(ch4);
			var _co2= new Gost34704PeakWrapper(co2);
			_ch4.ConcVolume= Psi;

			List<Gost34704PeakWrapper> peaks= new List<Gost34704PeakWrapper> {_ch4, _co2};

			double prc= peaks.Sum(p=> p.ConcVolume);
			foreach(Gost34704PeakWrapper peak in peaks) peak.ConcVolume= 100*peak.ConcVolume/prc;

			var mix= GetMix(reference, peaks, 5);

			foreach(Gost34704PeakWrapper peak in mix[0].Peaks){
				// Replaces the coefficients set by GetMix so both peaks count as included, and
				// sets both start shares equal to the rescaled concentrations.
				peak.Coeff= new MixCoeff{SimpMixCoeff=1};
				peak.ConcVolumeStart=(peak.ConcVolume);
				peak.ConcVolumeStartNorm=(peak.ConcVolume);
			}

			return mix;
		}
		/// <summary>
		/// Weights each non-excluded mixture's Mn by the sum of its start shares divided by 100;
		/// shares summing to 33 give a weight of 0.33.
		/// </summary>
		public static double CalcFinalMn(Gost34704Mix[] mixes) {
			double mnfinal=0;
			foreach(Gost34704Mix mix in mixes.Where(m=>!m.IsNotCalc)){
				double koeffConc= mix.Peaks.Sum(p=> p.ConcVolumeStart)/100;

				mnfinal+= koeffConc*mix.Mn;
			}
			return mnfinal;
		}
	}
}
