/*
 * Integer codes selecting which source supplies the analysis duration.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public static class AnalysisLengthType
   {
      public const int Chrom = 1;
      public const int DirectInput = 2;
      public const int Custom = 3;
   }
}
