/*
 * Registration codes for profile or centroid data.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public static class RegistrationType
   {
      public const int Profile = 1;
      public const int Centroid = 2;
   }
}
