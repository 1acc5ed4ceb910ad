/*
 * Integer ionization codes, and MSConfig.GetSettings throws for any other value.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public static class IonizationType
   {
      public const int EI = 1;
      public const int CI = 2;
   }
}
