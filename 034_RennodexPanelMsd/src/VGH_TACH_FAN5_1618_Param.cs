using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_TACH_FAN5_1618_Param" TwinCAT="VGH_TACH_FAN5" Id="1618"/>
internal class VGH_TACH_FAN5_1618_Param : CanNumberParam
{
    public VGH_TACH_FAN5_1618_Param()
    {
        this.Name = "VGH_TACH_FAN5_1618";
        this.Id = 1618;
        this.Formula = "X";
        this.DestFormula = "";
        this.Description = "Частота вращения вентилятора 5";
        this.TransferMode = TransferMode.Tx;
    }
}
