/*
 * Integer reagent gas codes, where 0 means none and no code 3 exists.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public static class GasReagentType
   {
      public const int Not = 0;
      public const int Methan = 1;
      public const int IsoButan = 2;
      public const int CO2 = 4;
   }
}
