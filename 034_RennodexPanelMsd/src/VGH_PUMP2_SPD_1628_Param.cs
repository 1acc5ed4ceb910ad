using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_PUMP2_SPD_1628_Param" TwinCAT="VGH_PUMP2_SPD" Id="1628"/>
internal class VGH_PUMP2_SPD_1628_Param : CanNumberParam
{
    public VGH_PUMP2_SPD_1628_Param()
    {
        this.Name = "VGH_PUMP2_SPD_1628";
        this.Id = 1628;
        this.Formula = "X";
        this.DestFormula = "";
        this.Description = "скорость вращения насоса";
        this.TransferMode = TransferMode.Tx;
    }
}
