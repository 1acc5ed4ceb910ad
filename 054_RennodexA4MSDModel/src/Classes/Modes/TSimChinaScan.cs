/*
 * SIM window at a retention time, holding the masses it covers.
 */
namespace Rennodex.A4MSD.Model.Classes.Modes
{
   public class TSimChinaScan : ISimScan
   {
      public string Name { get; set; }

      public double RetentionTime { get; set; }

      public double WindowWidth { get; set; }

      public double[] Masses { get; set; }
   }
}
