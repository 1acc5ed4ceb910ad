/*
 * Direct-input settings: a type code, a use flag and the isotherm steps.
 */
using System;

namespace Rennodex.A4MSD.Model.Classes
{
   public class DirectInput
   {
      public int Type { get; set; }

      public bool IsUse { get; set; }

      public Isoterm[] Isoterms { get; set; }
   }
}
