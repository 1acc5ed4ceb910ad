/*
 * Input to MSConfig.ScanConverter: one scan's mass range and length, plus the fast-scan flag.
 */
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Model.Classes
{
   public class ScanConvertParam : IMinMaxMass
   {
      public bool FastScan { get; set; }

      public double MaxMass { get; set; }

      public double MinMass { get; set; }

      public double ScanLength { get; set; }
   }
}
