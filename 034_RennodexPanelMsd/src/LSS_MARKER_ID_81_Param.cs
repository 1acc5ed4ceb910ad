/*
 * Sets up a Tx number parameter for the sample index during the slow lens test; Id 0x51 equals 81.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class LSS_MARKER_ID_81_Param : CanNumberParam
{
    public LSS_MARKER_ID_81_Param()
    {
        Name = "LSS_MARKER_ID_81";
        Id = 0x51;
        Formula = "";
        DestFormula = "";
        Description = "Номер отсчета во время теста Медленных линз";
        TransferMode = TransferMode.Tx; 
    }
}
