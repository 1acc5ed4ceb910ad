using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_PUMP1_SPD_1621_Param" TwinCAT="VGH_PUMP1_SPD" Id="1621"/>
internal class VGH_PUMP1_SPD_1621_Param : CanNumberParam
{
    public VGH_PUMP1_SPD_1621_Param()
    {
        this.Name = "VGH_PUMP1_SPD_1621";
        this.Id = 1621;
        this.Formula = "X";
        this.DestFormula = "";
        this.Description = "скорость вращения насоса";
        this.TransferMode = TransferMode.Tx;
    }
}
