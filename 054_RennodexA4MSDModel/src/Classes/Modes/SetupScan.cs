/*
 * Setup scan with an added integer Type code.
 */
using System;

namespace Rennodex.A4MSD.Model.Classes.Modes
{
   public class SetupScan : BaseSetupScan
   {
      public int Type { get; set; }
   }
}
