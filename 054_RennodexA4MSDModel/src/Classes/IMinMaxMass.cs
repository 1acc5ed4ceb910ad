/*
 * Mass range contract shared by device scans and scan-conversion parameters.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public interface IMinMaxMass
   {
      double MinMass { get; set; }

      double MaxMass { get; set; }
   }
}
