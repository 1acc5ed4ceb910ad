/*
 * Retention time and window width shared by TSim and TSimChina scans.
 */
using Rennodex.A4MSD.Model.Classes.Modes;

namespace Rennodex.A4MSD.Model.Classes.Modes
{
   public interface ISimScan
   {
      double RetentionTime { get; set; }

      double WindowWidth { get; set; }
   }
}
