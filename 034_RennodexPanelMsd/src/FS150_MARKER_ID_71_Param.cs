/*
 * Sets up a Tx number parameter for the sample index during the fast lens test; Id 0x47 equals 71.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class FS150_MARKER_ID_71_Param : CanNumberParam
{
    public FS150_MARKER_ID_71_Param()
    {
        Name = "FS150_MARKER_ID_71";
        Id = 0x47;
        Formula = "";
        DestFormula = "";
        Description = "Номер отсчета во время теста Быстрых линз";
        TransferMode = TransferMode.Tx; 
    }
}
