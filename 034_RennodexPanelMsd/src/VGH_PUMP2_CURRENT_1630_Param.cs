using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_PUMP2_CURRENT_1630_Param" TwinCAT="VGH_PUMP2_CURRENT" Id="1630"/>
internal class VGH_PUMP2_CURRENT_1630_Param : CanNumberParam
{
    public VGH_PUMP2_CURRENT_1630_Param()
    {
        this.Name = "VGH_PUMP2_CURRENT_1630";
        this.Id = 1630;
        this.Formula = "X/100";
        this.DestFormula = "";
        this.Description = "ток насоса";
        this.TransferMode = TransferMode.Tx;
    }
}
