/*
 * Common scan setup: a name, a polarity code, the settings id passed to the converter, and
 * elementary scans.
 */
namespace Rennodex.A4MSD.Model.Classes.Modes
{
   public class BaseSetupScan
   {
      public string Name { get; set; }

      public int PolarityType { get; set; }

      public string SettingsId { get; set; }

      public ElementaryScan[] ElementaryScans { get; set; }
   }
}
