/*
 * Serializable direct-input isotherm step holding a value, a time and a speed.
 */
using System;

namespace Rennodex.A4MSD.Model.Classes
{
   [Serializable]
   public class Isoterm
   {
      public double Value { get; set; }

      public double Time { get; set; }

      public double Speed { get; set; }
   }
}
