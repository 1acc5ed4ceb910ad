/*
 * Scan kind codes for SIM and mass-range scans.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public static class ScanType
   {
      public const int Sim = 1;
      public const int Range = 2;
   }
}
