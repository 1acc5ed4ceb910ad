/*
 * Serializable segment of a device method: start time, cathode state, optional emission current
 * and gain, and its scans.
 */
using System;

namespace Rennodex.A4MSD.Model.Classes
{
   [Serializable]
   public class DeviceSegment
   {
      public double BeginTime { get; set; }

      public bool IsCatodeOn { get; set; }

      public double? EmissionCurrent { get; set; }

      public double? Gain { get; set; }

      public DeviceScan[] Scans { get; set; }
   }
}
