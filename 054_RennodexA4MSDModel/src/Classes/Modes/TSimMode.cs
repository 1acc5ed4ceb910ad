/*
 * TIK mode holding a wished scan length and its TSim scans.
 */
namespace Rennodex.A4MSD.Model.Classes.Modes
{
   public class TSimMode : BaseTikMode
   {
      public double WishScanLength { get; set; }

      public TSimScan[] Scans { get; set; }
   }
}
