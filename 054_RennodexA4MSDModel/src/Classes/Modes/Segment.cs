/*
 * Named segment starting at BeginTime, whose first scan drives the MSConfig default lookups.
 */
namespace Rennodex.A4MSD.Model.Classes.Modes
{
   public class Segment : BaseSegment
   {
      public string Name { get; set; }

      public double BeginTime { get; set; }

      public SetupScan[] Scans { get; set; }
   }
}
