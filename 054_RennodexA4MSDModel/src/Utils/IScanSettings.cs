/*
 * Read-only fast-scan flag and ionization code, implemented by A4MSDSettings.
 */
using Rennodex.A4MSD.Model.Classes;

namespace Rennodex.A4MSD.Model.Utils
{
   public interface IScanSettings
   {      
      bool IsFastScan { get; }
      int IonizationType { get; }
   }
}
