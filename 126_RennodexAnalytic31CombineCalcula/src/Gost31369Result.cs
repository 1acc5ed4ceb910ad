/*
 * Stores one set of results as public read-write auto-properties: one string identifier and a list
 * of doubles. The class does no computing and no checking, so the values are only as correct as
 * the code that fills them. An unset string stays null and an unset double stays 0, and a 0 looks
 * the same as a real zero result.
 */
namespace Rennodex.Analytic31.Combine.Calculations
{
	public class Gost31369Result
	{
		/// <summary>
		/// This is the only property that is not a number, so it is the only one that can be null.
		/// </summary>
		public string ChromId { get; set; }
		/// <summary>
		/// These four properties end in MainComponent and are kept apart from the block of sixteen
		/// that starts at MolarMass.
		/// </summary>
		public double MolarMassMainComponent { get; set; }
      	public double SumFactorMainComponent { get; set; }
      	public double HighCombustionHeatMolarMainComponent { get; set; }
      	public double LowCombustionHeatMolarMainComponent { get; set; }
      	public double MolarMass { get; set; }
      	public double CompressFactor { get; set; }
      	public double HighCombustionHeatMolar { get; set; }
      	public double LowCombustionHeatMolar { get; set; }
      	public double HighCombustionHeatMass { get; set; }
      	public double LowCombustionHeatMass { get; set; }
      	public double HighCombustionHeatVolumeIdeal { get; set; }
      	public double LowCombustionHeatVolumeIdeal { get; set; }
      	public double HighCombustionHeatVolumeReal { get; set; }
      	public double LowCombustionHeatVolumeReal { get; set; }
      	public double DensityAbsIdeal { get; set; }
     	public double DensityRelIdeal { get; set; }
      	public double DensityAbsReal { get; set; }
      	public double DensityRelReal { get; set; }
      	public double WobbeIdeal { get; set; }
     	public double WobbeReal { get; set; }
      	/// <summary>
      	/// Each name with the Un prefix matches one of the sixteen properties from MolarMass to
      	/// WobbeReal, in the same order. Nothing in the class ties a pair together, so changing one
      	/// side never updates the other.
      	/// </summary>
      	public double UnMolarMass { get; set; }
      	public double UnCompressFactor { get; set; }
      	public double UnHighCombustionHeatMolar { get; set; }
      	public double UnLowCombustionHeatMolar { get; set; }
      	public double UnHighCombustionHeatMass { get; set; }
      	public double UnLowCombustionHeatMass { get; set; }
      	public double UnHighCombustionHeatVolumeIdeal { get; set; }
      	public double UnLowCombustionHeatVolumeIdeal { get; set; }
      	public double UnHighCombustionHeatVolumeReal { get; set; }
      	public double UnLowCombustionHeatVolumeReal { get; set; }
      	public double UnDensityAbsIdeal { get; set; }
      	public double UnDensityRelIdeal { get; set; }
      	public double UnDensityAbsReal { get; set; }
      	public double UnDensityRelReal { get; set; }
      	public double UnWobbeIdeal { get; set; }
     	public double UnWobbeReal { get; set; }
      	/// <summary>
      	/// The Unr prefix covers only eight of those sixteen names. For example, there is no Unr
      	/// entry for MolarMass, CompressFactor, the mass-based heats, the relative densities or
      	/// either Wobbe value.
      	/// </summary>
      	public double UnrHighCombustionHeatMolar { get; set; }
      	public double UnrLowCombustionHeatMolar { get; set; }
      	public double UnrHighCombustionHeatVolumeIdeal { get; set; }
      	public double UnrLowCombustionHeatVolumeIdeal { get; set; }
      	public double UnrHighCombustionHeatVolumeReal { get; set; }
      	public double UnrLowCombustionHeatVolumeReal { get; set; }
      	public double UnrDensityAbsIdeal { get; set; }
      	public double UnrDensityAbsReal { get; set; }
	}
}
