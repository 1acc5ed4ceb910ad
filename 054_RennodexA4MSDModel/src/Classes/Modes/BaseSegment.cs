/*
 * Cathode, emission current and gain settings shared by Segment and the TIK modes, with each value
 * paired with an IsCustom flag.
 */
namespace Rennodex.A4MSD.Model.Classes.Modes
{
   public class BaseSegment
   {
      public bool IsCatodeOn { get; set; }

      public bool IsCustomEmissionCurrent { get; set; }

      public double EmissionCurrent { get; set; }

      public bool IsCustomGain { get; set; }

      public double Gain { get; set; }
   }
}
