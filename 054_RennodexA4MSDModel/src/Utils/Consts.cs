/*
 * Shared numeric limits and defaults for masses, scan length, SIM width, scan speed and analysis
 * length.
 */
namespace Rennodex.A4MSD.Model.Utils
{
   public static class Consts
   {
      public const double SapmlesPerMass = 15;
      public const double MinMass = 1;
      public const double MaxMass = 1200;
      public const double DefMinMass = 50;
      public const double DefMaxMass = 300;
      public const double MaxScanRate = 20000;
      public const double MaxScanLength = 300;

      /// <summary>
      /// 1.25E-3 equals 0.00125, which is eighty times smaller than DefScanLength.
      /// </summary>
      public const double FastScanMaxLength = 1.25E-3;
      
      public const double MinScanLength = 0;
      public const double DefScanLength = 0.1;
      public const double MaxSimWidth = 10;
      public const double MaxFastSimWidth = 1;
      public const double MinSimWidth = 0.1;
      public const double DefSimWidth = 1;
      public const double MaxScanSpeed = 20000;
      public const double MaxAnalysLength = 10080;
   }
}
