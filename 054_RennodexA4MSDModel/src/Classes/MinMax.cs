/*
 * Mutable pair of bounds returned by the DirectInputRestrictions range getters.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public class MinMax
   {
      public MinMax(double min, double max)
      {
         Min = min;
         Max = max;
      }

      public double Min { get; set; }

      public double Max { get; set; }
   }
}
