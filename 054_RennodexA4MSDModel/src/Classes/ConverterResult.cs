/*
 * Carries the default gain, emission current and multiplier voltage returned by a converter, and
 * Default() sets all three to NaN as a placeholder.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public struct ConverterResult
   {
      private const double cDefGain             = double.NaN;
      private const double cDefEmissionCurrent  = double.NaN;

      public double DefGain;
      public double DefEmmissionCurrent;

      public double DefMultiplierVoltage;

      public static ConverterResult Default() => new()
      {
         DefGain            = cDefGain,
         DefEmmissionCurrent = cDefEmissionCurrent,
         DefMultiplierVoltage            = double.NaN
      };

      /// <summary>
      /// Only gain and emission current are checked, so a NaN multiplier voltage alone does not
      /// mark a result as fake.
      /// </summary>
      public bool IsFake() => double.IsNaN(DefGain) && double.IsNaN(DefEmmissionCurrent);
   }
}
