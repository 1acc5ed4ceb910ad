/*
 * Integer codes for the calibration gas flow, including one for switched off.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public static class CalibrationGasType
   {
      public const int BigFlow = 1;
      public const int SmallFlow = 2;
      public const int Off = 3;
   }
}
