/*
 * TIK mode with its own settings id and polarity, which MSConfig.GetDefValues uses directly, plus
 * its scans.
 */
namespace Rennodex.A4MSD.Model.Classes.Modes
{
   public class TSimChinaMode : BaseTikMode
   {
      public double MinSegmentLength { get; set; }

      public double SimLength { get; set; }

      public string SettingsId { get; set; }

      public int PolarityType { get; set; }

      public TSimChinaScan[] Scans { get; set; }
   }
}
