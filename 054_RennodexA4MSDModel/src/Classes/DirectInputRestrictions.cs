/*
 * Fixed allowed ranges for the direct-input isotherm value, time and speed, kept separately for
 * wire and cell. Each getter picks its pair by DirectInputType code and throws MSDException for
 * any other code.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public static class DirectInputRestrictions
   {
      // Проволока
      public const double WireMinValue = 50;
      public const double WireMaxValue = 1000;
      public const double WireMinTime = 0;
      public const double WireMaxTime = 120;
      public const double WireMinSpeed = 5;
      public const double WireMaxSpeed = 250;

      // Ячейка
      public const double CellMinValue = 50;
      public const double CellMaxValue = 450;
      public const double CellMinTime = 0;
      public const double CellMaxTime = 120;
      public const double CellMinSpeed = 5;
      public const double CellMaxSpeed = 250;

      /// <summary>
      /// The three getters share this, so an unknown type gives the same message in every case.
      /// </summary>
      internal static MSDException UnknownType(int directInputType)
      {
         return new MSDException($"Неизвестный тип прямого ввода {directInputType}");
      }

      /// <summary>
      /// Example: GetSpeed(DirectInputType.Cell) returns Min 5 and Max 250, while a code of 0 or 3
      /// throws.
      /// </summary>
      public static MinMax GetSpeed(int directInputType)
      {
         return directInputType switch
         {
            DirectInputType.Wire => new MinMax(WireMinSpeed, WireMaxSpeed),
            DirectInputType.Cell => new MinMax(CellMinSpeed, CellMaxSpeed),
            _ => throw UnknownType(directInputType)
         };
      }

      /// <summary>
      /// Wire allows 50 to 1000, but cell stops at 450. Each call builds a new MinMax, so a caller
      /// can change the result without affecting later calls.
      /// </summary>
      public static MinMax GetValue(int directInputType)
      {
         return directInputType switch
         {
            DirectInputType.Wire => new MinMax(WireMinValue, WireMaxValue),
            DirectInputType.Cell => new MinMax(CellMinValue, CellMaxValue),
            _ => throw UnknownType(directInputType)
         };
      }

      public static MinMax GetTime(int directInputType)
      {
         return directInputType switch
         {
            DirectInputType.Wire => new MinMax(WireMinTime, WireMaxTime),
            DirectInputType.Cell => new MinMax(CellMinTime, CellMaxTime),
            _ => throw UnknownType(directInputType)
         };
      }
   }
}
