/*
 * Single elementary scan: a mass, a mass or SIM width, and a scan length.
 */
namespace Rennodex.A4MSD.Model.Classes.Modes
{
   public class ElementaryScan
   {
      public double Mass { get; set; }

      public double MassOrSimWidth { get; set; }

      public double ScanLength { get; set; }
   }
}
