/*
 * Serializable chemical-ionization part of a device method: reagent gas code, its inlet and its
 * flow.
 */
using System;

namespace Rennodex.A4MSD.Model.Classes
{
   [Serializable]
   public class DeviceChemicalIonization
   {
      public int GasReagent { get; set; }

      public int GasReagentInlet { get; set; }

      /// <summary>
      ///    Для FastChemicalIonization
      /// </summary>
      public double GasReagentFlow { get; set; }
   }
}
