using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_TACH_FAN6_1619_Param" TwinCAT="VGH_TACH_FAN6" Id="1619"/>
internal class VGH_TACH_FAN6_1619_Param : CanNumberParam
{
    public VGH_TACH_FAN6_1619_Param()
    {
        this.Name = "VGH_TACH_FAN6_1619";
        this.Id = 1619;
        this.Formula = "X";
        this.DestFormula = "";
        this.Description = "Частота вращения вентилятора 6";
        this.TransferMode = TransferMode.Tx;
    }
}
