using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_TACH_FAN4_1617_Param" TwinCAT="VGH_TACH_FAN4" Id="1617"/>
internal class VGH_TACH_FAN4_1617_Param : CanNumberParam
{
    public VGH_TACH_FAN4_1617_Param()
    {
        this.Name = "VGH_TACH_FAN4_1617";
        this.Id = 1617;
        this.Formula = "X";
        this.DestFormula = "";
        this.Description = "Частота вращения вентилятора 4";
        this.TransferMode = TransferMode.Tx;
    }
}
