/*
 * Setup scan extended with a list of original scan indexes.
 */
using System.Collections.Generic;

namespace Rennodex.A4MSD.Model.Classes.Modes
{
   public class SetupScanEx : SetupScan
   {
      public List<int> OriginalScanIndexes { get; set; }
   }
}
