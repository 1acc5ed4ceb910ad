/*
 * Polarity codes, where MSConfig.GetSettings treats any value other than Positive as negative.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public static class PolarityType
   {
      public const int Positive = 1;
      public const int Negative = 2;
   }
}
