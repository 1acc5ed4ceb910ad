using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_TACH_FAN2_1615_Param" TwinCAT="VGH_TACH_FAN2" Id="1615"/>
internal class VGH_TACH_FAN2_1615_Param : CanNumberParam
{
    public VGH_TACH_FAN2_1615_Param()
    {
        this.Name = "VGH_TACH_FAN2_1615";
        this.Id = 1615;
        this.Formula = "X";
        this.DestFormula = "";
        this.Description = "Частота вращения вентилятора 2";
        this.TransferMode = TransferMode.Tx;
    }
}
