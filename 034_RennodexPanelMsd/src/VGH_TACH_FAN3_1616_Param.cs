using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_TACH_FAN3_1616_Param" TwinCAT="VGH_TACH_FAN3" Id="1616"/>
internal class VGH_TACH_FAN3_1616_Param : CanNumberParam
{
    public VGH_TACH_FAN3_1616_Param()
    {
        this.Name = "VGH_TACH_FAN3_1616";
        this.Id = 1616;
        this.Formula = "X";
        this.DestFormula = "";
        this.Description = "Частота вращения вентилятора 3";
        this.TransferMode = TransferMode.Tx;
    }
}
