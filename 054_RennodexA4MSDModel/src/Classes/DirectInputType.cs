/*
 * Integer codes for the direct-input type, read by the DirectInputRestrictions getters.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public static class DirectInputType
   {
      public const int Wire = 1;
      public const int Cell = 2;
   }
}
